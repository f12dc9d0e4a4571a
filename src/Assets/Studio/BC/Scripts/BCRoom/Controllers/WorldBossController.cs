/*
 * Shows the countdown to the next world boss as mm:ss, along with the boss's payout range and its
 * fish image. WorldBossInit sets all of these, and Update ticks the time down until it stops at
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class WorldBossController : MonoBehaviour
    {
        [SerializeField]
        public Text TimeText;
        [SerializeField]
        public Text MultipleText;
        [SerializeField]
        public Image BossIcon;

        private float _timeLeft;

        public void WorldBossInit(float nextBossTime, int bossKind, int multipleMin, int multipleMax)
        {
            _timeLeft = nextBossTime;
            MultipleText.text = "x" + multipleMin + " - x" + multipleMax;
            var bossImage = BossIcon.GetComponent<BCDynamicImage>();
            if (bossImage == null)
            {
                bossImage = BossIcon.gameObject.AddComponent<BCDynamicImage>();
            }
            bossImage.Type = EnumDynamicImageType.Fish;
            bossImage.SetImage(BCCache.Api.DataConfig.FishWiki[bossKind].Asset2D);
            ShowTime();
        }

        private void Update()
        {
            // Once the time reaches zero, updates stop and the text stays at 00:00 until the next
            // WorldBossInit.
            if (_timeLeft > 0)
            {
                _timeLeft = Mathf.Max(0, _timeLeft - Time.deltaTime);
                ShowTime();
            }
        }

        private void ShowTime()
        {
            int seconds = Mathf.CeilToInt(_timeLeft);
            // Seconds are rounded up first, so 125.4 s becomes 126 and shows "02:06"; 100 minutes
            // or more print with three digits.
            TimeText.text = (seconds / 60).ToString("D2") + ":" + (seconds % 60).ToString("D2");
        }
    }
}
