/*
 * A pooled medal shown for a catch. It displays the reward and the fish's 2D image and stays for
 * TimeDuration plus shareTime. It then flies to the gun over FlyTime and returns to the effect
 * pool, keyed by its name.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class MedalFX : MonoBehaviour
    {
        public Text CoinText;
        public Image FishImage;

        public float TimeDuration = 2f;
        public float FlyTime = 0.5f;

        public void InitMedal(long goldReward, int fishKind, Vector3 gunPos, float shareTime)
        {
            transform.localPosition = Vector3.zero;
            CoinText.text = "+" + goldReward;
            CoinText.gameObject.SetActive(goldReward > 0);
            // BCDynamicImage is added on first use if the image lacks it, and its type is set
            // before SetImage on every call.
            var fishImage = FishImage.GetComponent<BCDynamicImage>();
            if (fishImage == null)
            {
                fishImage = FishImage.gameObject.AddComponent<BCDynamicImage>();
            }
            fishImage.Type = EnumDynamicImageType.Fish;
            fishImage.SetImage(BCCache.Api.DataConfig.FishWiki[fishKind].Asset2D);

            // With the default times and a shareTime of 1, the medal stays 3 s and then flies for
            // 0.5 s.
            StartCoroutine(StartEffect(gunPos, TimeDuration + shareTime));
        }

        private IEnumerator StartEffect(Vector3 gunPos, float showTime)
        {
            yield return new WaitForSeconds(showTime);
            LeanTween.move(gameObject, gunPos, FlyTime);
            yield return new WaitForSeconds(FlyTime);

            BCObjectPool.Api.PushEffect(gameObject.name, gameObject);
        }
    }
}
