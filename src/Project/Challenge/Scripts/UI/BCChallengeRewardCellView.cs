/*
 * Fills one reward row: the rank range and the gold and medal amounts from the reward suites in
 * the cached configuration.
 */
using Studio.BC;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCChallengeRewardCellView : DynamicScrollerCellView
    {
        public Text txtRank;
        public Text txtGold;
        public Text txtMedal;

        public void SetData(ChallengeRewardData data)
        {
            // A range is written as From-To only when RankTo is greater than RankFrom. For
            // example, 3 and 5 give 3-5, while 4 and 4 give 4.
            var r = data.RankTo > data.RankFrom ? data.RankFrom + "-" + data.RankTo : data.RankFrom.ToString();
            txtRank.text = r.ToString();

            // Reads the first entry of the gold suite, so the suite must hold at least one reward;
            // the medal line below does the same.
            var itemGold = BCCache.Api.DataConfig.GetSuiteCommonRewards(data.Gold)[0];
            var quantityGold = itemGold.Quantity;
            txtGold.text = quantityGold.ToString();

            var itemMedal = BCCache.Api.DataConfig.GetSuiteCommonRewards(data.Medal)[0];
            var quantityMedal = itemMedal.Quantity;
            txtMedal.text = quantityMedal.ToString();
        }
    }
}
