/*
 * Scroller cell for one selectable chat entry. InitChat sets the text, clears and asynchronously
 * reloads the emotion prefab, and wires the button, and a click hands this cell to OnClickAction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
	public class ChatItem : DynamicScrollerCellView
	{
		public Button ChatButton;
		public int ChatID;
		public Text ChatText;
        public GameObject EmotionGo;

        public Action<ChatItem> OnClickAction;
		public ChatView ChatViewClass;

		public void InitChat(ChatInfo chatData)
		{
			ChatID = chatData.ID;
			ChatText.text = LanguageManager.api.GetKey(chatData.LocID);
            Utils.ClearAllChild(EmotionGo.transform);
            BCCache.Api.GetEmotionPrefabAsync(chatData.Asset2D, delegate (GameObject prefab)
            {
                // The scroller reuses cells, so a prefab that finishes loading after the cell has
                // moved on to another chat ID is dropped instead of being shown on the wrong
                // entry.
                if (ChatID != chatData.ID)
                {
                    return;
                }
                GameObject Go = Instantiate(prefab);
                Go.transform.SetParent(EmotionGo.transform, true);
                Go.transform.localPosition = Vector3.zero;
                Go.transform.localScale = Vector3.one;
                Go.SetActive(true);
            });

			ChatButton = GetComponent<Button>();
			ChatButton.name = "Icon_"+chatData.ID;
			BCUtils.AddClickListener(ChatButton, GetType().Name, OnItemClick);
		}

		public void OnItemClick()
		{
			if (OnClickAction != null)
			{
				OnClickAction(this);
			}
		}
	}
}
