/*
 * Plays a lightning shot from the gun and reports the IDs of the non-boss fish its colliders
 * touch. Init orients the object, resets the bolt widths to 150 and switches the colliders off.
 * The StartEffect coroutine then shows the line, enables the colliders wired to AddFish and calls
 * the hit callback. After that it tweens the bolt widths from 150 to 0, calls the completion
 * callback and returns the object to the skill pool under its own name.
 */
using Studio.BC;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Studio.BC
{
    public class TripleLightningSkillController : MonoBehaviour
    {
        public GameObject Line;
        public GameObject[] ColliderGos;
        public RectTransform[] LightningGoTrans;
        public float DurationEffect = 2f;
        public float LightningAppearTime = .25f;
        public float LightningCatchFishTime = .15f;
        public float LightningDisappearTime = .15f;
        public float LightningCompleteTime = .25f;

        public int LineLength = 1300;
        private List<int> _catchFishList;
        private System.Action<List<int>> _onLaserHitAction;
        private System.Action _onCompleteAction;

      
        public void Init(Vector3 gunPos, Vector3 desPos, float angle, System.Action<List<int>> onLaserHitAction = null, System.Action onCompleteAction = null)
        {
            Line.transform.localEulerAngles = Vector3.zero;
            transform.rotation = Quaternion.Euler(0, 0, angle - 90);
            transform.position = gunPos;
            foreach (RectTransform item in LightningGoTrans)
            {
                item.sizeDelta = new Vector2(150, item.sizeDelta.y);
            }

            // The coroutine never switches the colliders off, so this reset matters when a pooled
            // object is reused. It keeps colliders from an earlier shot from catching fish before
            // the line shows.
            foreach (GameObject col in ColliderGos)
            {
                col.SetActive(false);
            }
            _catchFishList = new List<int>();
            _onLaserHitAction = onLaserHitAction;
            _onCompleteAction = onCompleteAction;
            StartCoroutine(StartEffect());

        }

        /// <summary>
        /// Ignores null, already-listed and boss fish, so each fish ID appears once no matter how
        /// many colliders touch it.
        /// </summary>
        public void AddFish(BCFish bcFish)
        {
            if (bcFish != null && !_catchFishList.Contains(bcFish.FishId) && !bcFish.IsBoss)
            {
                _catchFishList.Add(bcFish.FishId);
            }
        }
        IEnumerator StartEffect()
        {
            // With the defaults the line shows at 0.25 s and the hit callback fires at 0.4 s. The
            // bolts start shrinking at 0.55 s, and completion and pooling happen at 0.8 s.
            yield return new WaitForSeconds(LightningAppearTime);
            Line.SetActive(true);
            foreach (GameObject col in ColliderGos)
            {
                col.SetActive(true);
                col.GetComponent<TripleLightningColliderController>().InitCollider(AddFish);
            }
            yield return new WaitForSeconds(LightningCatchFishTime);
            if (_onLaserHitAction != null)
            {
                // The callback gets the live list, so fish touched after this point are still
                // appended to it.
                _onLaserHitAction(_catchFishList);
            }


            yield return new WaitForSeconds(LightningDisappearTime);
            // The tween lasts as long as the final wait, so the bolts reach zero width just as the
            // line is hidden.
            LeanTween.value(150, 0, LightningCompleteTime).setOnUpdate(value =>
            {
                if (LightningGoTrans.Length > 0)
                {
                    foreach (RectTransform item in LightningGoTrans)
                    {
                        if (item == null)
                            return;
                        item.sizeDelta = new Vector2(value, item.sizeDelta.y);
                    }
                }
               
            });
            yield return new WaitForSeconds(LightningCompleteTime);
            Line.SetActive(false);
            if (_onCompleteAction != null)
            {
                _onCompleteAction();
            }
            BCObjectPool.Api.PushSkill(gameObject.name, gameObject);
        }
    }
}
