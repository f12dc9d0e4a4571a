/*
 * Plays the medium-fish catch effect at the fish position: a gold trail rotated toward avatarPos,
 * the burst, and after 0.25 s the "+reward" label when the reward is positive. The second wait is
 * TimeDuration minus 0.25, so the whole effect lasts TimeDuration, 1.5 s by default. It then hides
 * and returns to the effect pool under its object name.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCMediumFishFX : MonoBehaviour
    {
        public GameObject Effect;
        public Text CoinText;

        public GameObject PlayerGoldEffect;

        private bool _isRunning;
        private bool _enableGoinText;
        private float _angle;

        public float TimeDuration = 1.5f;

        public void Init(long goldReward, Vector3 fishPos, Vector3 avatarPos)
        {
            PlayerGoldEffect.SetActive(false);
            var dir = (avatarPos - fishPos).normalized;
            _angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

            transform.position = new Vector3(fishPos.x, fishPos.y); // fix position
            CoinText.text = "+" + goldReward;
            _enableGoinText = goldReward > 0;

            StartCoroutine(StartEffect());
        }

        private IEnumerator StartEffect()
        {
            PlayerGoldEffect.SetActive(true);
            // The -90 makes the trail's up axis point along the fish-to-target direction.
            PlayerGoldEffect.transform.rotation = Quaternion.Euler(0f, 0f, _angle - 90); // adjust rotation

            Effect.SetActive(true);
            yield return new WaitForSeconds(0.25f);
            CoinText.gameObject.SetActive(_enableGoinText);

            yield return new WaitForSeconds(TimeDuration - 0.25f);
            Effect.SetActive(false);
            CoinText.gameObject.SetActive(false);
            PlayerGoldEffect.SetActive(false);

            _isRunning = false;

            BCObjectPool.Api.PushEffect(gameObject.name, gameObject);
        }
    }
}
