/*
 * Shows a signed score label at a charm's position. Init enables the coin row's layout, places the
 * object, sets the text and starts a short sequence. That sequence plays a sound, reveals the
 * label after 0.2 s and ends after TimeMoveToStation more seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCCharmScoreFX : MonoBehaviour
    {
        public RectTransform CoinContent;
        public Text CoinText;
        private Vector3 _stationPos;
        private HorizontalLayoutGroup _horiz;

        private bool _isRunning;
        private bool _enableCoinText;
        public float TimeStand = 1f;
        public float TimeMoveToStation = 0.5f;

        public void Init(long goldReward, Vector3 charmPos)
        {
            _horiz = CoinContent.GetComponent <HorizontalLayoutGroup>();
            _horiz.enabled = true; 

            _enableCoinText = goldReward > 0;

            // fix size content
            var sizeValue = CoinContent.sizeDelta;
            CoinContent.sizeDelta = sizeValue;

            // set local position
            transform.position = new Vector3(charmPos.x, charmPos.y);

            // show ammout catched
            if (goldReward >= 0)
            {
                // Zero and gains get a "+" prefix and losses a "-" with the magnitude, so -300
                // shows as -300 and 0 as +0.
                CoinText.text = "+" + goldReward;
            }
            else
            {
                CoinText.text = "-" + Mathf.Abs(goldReward);
            }
            // The object is activated before the coroutine starts, because Unity cannot start a
            // coroutine on an inactive object.
            gameObject.SetActive(true);
            StartCoroutine(StartEffect());
        }

        private IEnumerator StartEffect()
        {
            BCSound.Api.PlaySound("money_small");

            yield return new WaitForSeconds(0.2f);
            CoinText.gameObject.SetActive(true);

            //No fx, move to station
            yield return new WaitForSeconds(TimeMoveToStation);
            _isRunning = false;
        }
    }
}
