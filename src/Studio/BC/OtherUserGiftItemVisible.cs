/*
 * Animates a gift from one seat to another and then removes it. InitItem stores the stations and
 * positions, places the object at the start seat, shows the consumable's view and starts
 * StartSendingGift. That coroutine waits AppearTime, moves locally to the target seat, waits
 * again, moves in world space to TargetPos, shows the received effect and destroys the object
 * after DestroyTime.
 */
using System.Collections;
using UnityEngine;

namespace Studio.BC
{
    public class OtherUserGiftItemVisible : MonoBehaviour
    {

        public float AppearTime;
        public float MoveTime;
        public float DelaySendingItem;
        public float DelayWating;
        public float DestroyTime;

        private int StartStationID;
        private int TargetStationID;
        private Vector3 StartPos;
        private Vector3 TargetPos;
        public BCItemView itemView;

        public void InitItem(int shopID, int startStationID, int targetStationID, Vector3 startPos, Vector3 targetPos)
        {
            StartStationID = startStationID;
            TargetStationID = targetStationID;
            StartPos = startPos;
            TargetPos = targetPos;

            itemView = transform.Find("BCItemView").GetComponent<BCItemView>();
            // shopID is a key into ListConsumable, and both station IDs index UserPositions.
            ConsumableItemData data = BCCache.Api.DataConfig.ListConsumable[shopID];
            gameObject.transform.localPosition = BCConfig.Api.M_UserGiftPosition.UserPositions[startStationID];
            itemView.SetData(true, data, true);

            
            StartCoroutine(StartSendingGift());
        }

        private IEnumerator StartSendingGift()
        {
            yield return new WaitForSeconds(AppearTime);
            LeanTween.moveLocal(gameObject, BCConfig.Api.M_UserGiftPosition.UserPositions[TargetStationID], MoveTime);
            // The wait includes MoveTime so the second tween starts only after the first one ends;
            // for example, MoveTime 0.5 and DelayWating 0.2 give 0.7 seconds.
            yield return new WaitForSeconds(MoveTime + DelayWating);
            LeanTween.move(gameObject, TargetPos, DelaySendingItem);
            yield return new WaitForSeconds(DelaySendingItem);
            itemView.transform.Find("Gift_Get").gameObject.SetActive(true);
            Destroy(gameObject, DestroyTime);
        }
    }
}
