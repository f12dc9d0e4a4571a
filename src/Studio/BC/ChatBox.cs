/*
 * Shows a chat line and its emotion prefab, then hides itself three seconds after each activation.
 * ChangeText looks up the entry by a one-based chat ID, removes the old emotion children and loads
 * the new emotion prefab asynchronously under ChatEmotion.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class ChatBox : MonoBehaviour
    {
        public Text ChatText;
        public GameObject ChatEmotion;

        public void ChangeText(int chatID)
        {
            // Chat IDs are one-based: ID 1 reads ChatInfos[0], so an ID of 0 is out of range.
            ChatText.text = LanguageManager.api.GetKey(BCCache.Api.DataConfig.ChatInfos[chatID - 1].LocID);

            foreach (Transform item in ChatEmotion.transform)
            {
                if(item.gameObject != ChatEmotion)
                {
                    Destroy(item.gameObject);
                }
            }

            BCCache.Api.GetEmotionPrefabAsync(BCCache.Api.DataConfig.ChatInfos[chatID - 1].Asset2D, delegate (GameObject prefab)
            {
                GameObject Go = Instantiate(prefab);
                Go.transform.SetParent(ChatEmotion.transform);
                Go.transform.localPosition = Vector3.zero;
                Go.transform.localScale = Vector3.one;
                Go.SetActive(true);
            });
        }

        private void OnEnable()
        {
            StartCoroutine(HideChatBox());
        }

        private IEnumerator HideChatBox()
        {
            // Deactivating the object stops this coroutine, so each later OnEnable starts a fresh
            // three-second timer.
            yield return new WaitForSeconds(3f);
            gameObject.SetActive(false);
        }
    }   
}
