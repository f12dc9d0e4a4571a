/*
 * A pooled catch effect for a small fish. Init places it at the fish, shows the gold gained and as
 * many coin objects as goldEffect asks for. A coroutine then tweens those coins to the gun, waits
 * TimeDuration, hides the effect and returns the object to the effect pool, keyed by its name.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCSmallFishFX : MonoBehaviour
    {
        public GameObject Effect;
        public Text CoinText;
        public GameObject[] Coins;

        public float TimeDuration = 1f;

        public void Init(int goldEffect, long goldReward, Vector3 fishPos, Vector3 gunPos)
        {
            // Drops the z of fishPos, so the effect sits at z 0.
            transform.position = new Vector3(fishPos.x, fishPos.y); // fix position
            CoinText.text = "+" + goldReward;
            CoinText.gameObject.SetActive(goldReward > 0);
            for (int i = 0; i < Coins.Length; i++)
            {
                // Coins beyond goldEffect stay hidden, so goldEffect 3 with 5 coins shows the
                // first three. Every coin is set back to the centre because a reused effect keeps
                // the positions from its last flight.
                Coins[i].SetActive(i < goldEffect);
                Coins[i].transform.localPosition = Vector3.zero;
            }

            StartCoroutine(StartEffect(gunPos));
        }

        private IEnumerator StartEffect(Vector3 gunPos)
        {
            Effect.SetActive(true);
            foreach (var coin in Coins)
            {
                if (coin.activeSelf)
                {
                    LeanTween.move(coin, gunPos, TimeDuration);
                }
            }
            yield return new WaitForSeconds(TimeDuration);
            Effect.SetActive(false);
            CoinText.gameObject.SetActive(false);

            // The object's name serves as the pool key.
            BCObjectPool.Api.PushEffect(gameObject.name, gameObject);
        }
    }
}
