/*
 * Popup form of the matchmaking countdown that shows whole seconds only. On timeout or close it
 * leaves PK mode and hides the PKFindingRoomView popup. On timeout it also shows the
 * not-enough-players message.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCPKFindingRoomView : MonoBehaviour
    {
        public Text2 CountingText;
        public Button CloseButton;
        
        private float _waitingTime;
        private bool _isStartCounting = false;

        private void Awake()
        {
            BCUtils.AddClickListener(CloseButton,GetType().Name, OnCloseButtonClick);
        }

        public void SetData(float waitingTime)
        {
            // Zero or negative time is ignored and no countdown starts.
            if (waitingTime > 0)
            {
                _waitingTime = waitingTime;
                CountingText.SetLocalize("ID_GUI_PK_WAITING_COUNT_DOWN",((int)_waitingTime).ToString());
                _isStartCounting = true;
            }
        }

        private void Update()
        {
            if (_isStartCounting)
            {
                if (_waitingTime <= 0)
                {
                    // The flag is cleared first so the close and message happen only once.
                    _isStartCounting = false;
                    OnCloseButtonClick();
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_PK_WAITING_NOT_ENOUGH_USER"));
                }
                else
                {
                    _waitingTime   -= Time.deltaTime;
                    // The time is truncated to whole seconds, so 4.7 shows as 4.
                    CountingText.SetLocalize("ID_GUI_PK_WAITING_COUNT_DOWN", ((int)_waitingTime).ToString());
                }
            }
        }

        public void OnCloseButtonClick()
        {
            // Leave runs before the popup hides, which also triggers the controller's
            // OnLeaveComplete.
            BCPKController.Api.Leave();
            BCViewHelper.Api.Popup.Hide("PKFindingRoomView");
        }
    }
}
