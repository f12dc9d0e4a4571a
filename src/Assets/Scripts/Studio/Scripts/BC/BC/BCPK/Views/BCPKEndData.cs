/*
 * Joins a reward tier from the config with one result row from the end-of-match message: player
 * info, PK points, prize value and currency type.
 */
using System.Collections.Generic;

namespace Studio.BC
{
    public class BCPKEndData
    {
        public BCPKPriceData BaseData;
        public PlayerBaseInfo PlayerData;
        public int Rank;
        public Currency PriceCurrency;
        public long Price;
        public long PKPoint;
        public BCPKEndData Parse(BCPKPriceData baseData,Dictionary<string,object> data)
        {
            BaseData = baseData;
            PlayerData = new PlayerBaseInfo(Utils.Get<Dictionary<string, object>>(data, "playerinfo"));
            // Rank is taken from the tier's RankFrom, not from the result row.
            Rank = baseData.RankFrom;
            
            PKPoint = Utils.Get<long>(data, "pk_point");
            
            Price = Utils.Get<long>(data, "value");
            PriceCurrency = (Currency)Utils.Get<int>(data, "type");

            return this;
        }
    }
}
