/*
 * Shows one waiting-room slot in the dynamic scroller. Depending on the slot's status it shows
 * either a waiting placeholder or the player's name with a readiness label.
 */
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;
using Spine.Unity;
namespace Studio.BC
{
    public class BCPKWaitingRoomItem : DynamicScrollerCellView
    {
        public Text Name;
        public Text Status;
        public Text Waiting;

        private BCPKWaitingRoomUserData _data;

        /// <summary>
        /// NONE shows only the waiting label. READY and NOT_READY show the name and the status,
        /// using the localized ready text for READY and an empty status for NOT_READY. Cells are
        /// reused, so a status outside these three leaves the previous visibility and texts in
        /// place.
        /// </summary>
        public void SetData(BCPKWaitingRoomUserData data)
        {
            _data = data;
            switch (_data.Status)
            {
                case EnumPKWaitingStatus.NONE:
                    Name.gameObject.SetActive(false);
                    Status.gameObject.SetActive(false);
                    Waiting.gameObject.SetActive(true);
                    break;
                case EnumPKWaitingStatus.READY:
                    Name.gameObject.SetActive(true);
                    Status.gameObject.SetActive(true);
                    Waiting.gameObject.SetActive(false);
                    Name.text = _data.Name;
                    Status.text = LanguageManager.api.GetKey("ID_GUI_PK_ROOM_READY");
                    break;
                case EnumPKWaitingStatus.NOT_READY:
                    Name.gameObject.SetActive(true);
                    Status.gameObject.SetActive(true);
                    Waiting.gameObject.SetActive(false);
                    Name.text = _data.Name;
                    Status.text = string.Empty;
                    break;
            }
        }
    }
}
