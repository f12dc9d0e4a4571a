/*
 * Parses one reward tier and turns its reward_percent into a prize amount from the pot that
 * BCPKData passes in.
 */
using System.Collections.Generic;

namespace Studio.BC
{
    public class BCPKPriceData
    {
        public int ID;
        public string LocID;
        public string Asset;
        public int RankFrom;
        public int RankTo;

        public long Price;
        public int PriceCurrency;

        public BCPKPriceData Parse(Dictionary<string, object> data, long totalFee, int feeType)
        {
            ID = Utils.Get<int>(data, "id");
            LocID = Utils.Get<string>(data, "loc_id");
            Asset = Utils.Get<string>(data, "asset");
            RankFrom = Utils.Get<int>(data, "rank_from");
            RankTo = Utils.Get<int>(data, "rank_to");
            var percent = Utils.Get<int>(data, "reward_percent");
            // The share is counted out of 1000 with integer division. Example: pot 4000 and
            // reward_percent 500 give 4000 * 500 / 1000 = 2000.
            Price = totalFee * percent / 1000;
            PriceCurrency = feeType;

            return this;
        }
    }
}
