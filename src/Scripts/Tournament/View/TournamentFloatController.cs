/*
 * Drives a floating tournament button. It hides the "TournamentView" popup whenever it is enabled,
 * shows a current/total player count and forwards clicks to OnClickAction.
 */
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class TournamentFloatController : MonoBehaviour
    {
        public Text PlayerCountText;
        public Button OpenButton;
        public System.Action OnClickAction;
        int _currentPlayer;
        int _totalPlayer;
        private void OnEnable()
        {
            BCViewHelper.Api.Popup.Hide("TournamentView");
        }
        public void SetPlayerCountText(int currentPlayer, int totalPlayer = 0)
        {
            _currentPlayer = currentPlayer;
            // A total of zero or less keeps the previous total, so (3, 10) shows "3/10" and a
            // later (4) shows "4/10". Before any total is given, (3) shows "3/0".
            if (totalPlayer > 0) {
                _totalPlayer = totalPlayer;
                PlayerCountText.text = _currentPlayer + "/" + _totalPlayer;
            } else
            {
                PlayerCountText.text = _currentPlayer + "/" + _totalPlayer;
            }
        }
        public void OnOpenButtonClick()
        {
            if (OnClickAction != null)
                OnClickAction();
        }
    }
}
