/*
 * Parses one PK mode config from a server dictionary and builds its reward pool, keyed by reward
 * id. Each tier's prize is computed from the whole pot, which is the fee times the players per
 * match. The pool is then rebuilt in RankFrom order.
 */
using System.Collections.Generic;
using System.Linq;


namespace Studio.BC
{
    public class BCPKData
    {
        public int ID;
        public int UserPerMatch;
        public long Fee;
        public int FeeType;
        public Dictionary<int, BCPKPriceData> PricePool;

        public BCPKData Parse(Dictionary<string, object> data)
        {
            ID = Utils.Get<int>(data, "id");
            Fee = Utils.Get<long>(data, "fee");
            FeeType = Utils.Get<int>(data, "fee_type");
            UserPerMatch = Utils.Get<int>(data, "user_per_match");
            
            // Example: fee 1000 with 4 users per match gives a pot of 4000.
            var totalFee = Fee * UserPerMatch;

            var listPrice = Utils.Get<List<object>>(data, "reward");
            if (PricePool == null)
            {
                PricePool = new Dictionary<int, BCPKPriceData>();
            }
            // Cleared so that parsing the same object again replaces the old rewards.
            PricePool.Clear();
            foreach (Dictionary<string, object> dataItem in listPrice)
            {
                var priceData = new BCPKPriceData().Parse(dataItem, totalFee, FeeType);
                // Dictionary.Add throws if two rewards share an id.
                PricePool.Add(priceData.ID, priceData);
            }

            // A new dictionary is built with entries inserted in ascending RankFrom.
            PricePool = PricePool.OrderBy(x => x.Value.RankFrom).ToDictionary(x => x.Key, x => x.Value);
            
            return this;
        }
    }
}
