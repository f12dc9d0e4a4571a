/*
 * Counts down in Update from the seconds given to StartCounter, showing whole seconds rounded up,
 * and calls the callback with true once the time reaches zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    // The waiting-room countdown: shows the seconds left and reports once when the time is up.
    public class BCPKWaitingRoomCounter : MonoBehaviour
    {
        public Text txtCounter;

        private float _timeLeft;
        private bool _isCounting;
        private Action<bool> _onCompleteAction;

        public void StartCounter(float seconds, Action<bool> onCompleteAction)
        {
            _timeLeft = seconds;
            _onCompleteAction = onCompleteAction;
            _isCounting = true;
            // Rounded up, so 2.3 s shows "3"; "0" appears only when the time is out.
            txtCounter.text = Mathf.CeilToInt(_timeLeft).ToString();
        }

        void Update()
        {
            if (!_isCounting)
            {
                return;
            }
            _timeLeft -= Time.deltaTime;
            // The clamp keeps an overshoot from showing a negative number: -1.2 shows "0", not
            // "-1".
            txtCounter.text = Mathf.CeilToInt(Mathf.Max(_timeLeft, 0)).ToString();
            if (_timeLeft <= 0)
            {
                // Counting stops before the callback runs, so it fires once per StartCounter;
                // calling StartCounter again restarts the count and replaces the callback.
                _isCounting = false;
                if (_onCompleteAction != null)
                {
                    _onCompleteAction(true);
                }
            }
        }
    }
}
