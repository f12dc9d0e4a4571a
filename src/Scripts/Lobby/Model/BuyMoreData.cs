/*
 * Holds one buy-more entry read from a key/value dictionary: the gold and bullets received, the
 * VIP requirement, the price, and the currency code taken from cost_type.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Studio.BC
{
    public class BuyMoreData
    {
        public int ID;
        public int TimeBuy;
        public long GoldBattleReceive;
        public long BulletReceive;
        public int RequireVIP;
        public long Cost;
        public int CostCurrency;
        public BuyMoreData()
        {

        }
        /// <summary>
        /// Overwrites every field and returns this, so callers can write new
        /// BuyMoreData().Parse(dic) in one expression.
        /// </summary>
        public BuyMoreData Parse(Dictionary<string,object> data)
        {
            ID = Utils.Get<int>(data, "buy_more_id");
            TimeBuy = Utils.Get<int>(data, "time_buy");
            GoldBattleReceive = Utils.Get<long>(data, "gold_battle_receive");
            BulletReceive = Utils.Get<long>(data, "bullet_receive");
            RequireVIP = Utils.Get<int>(data, "require_vip");
            Cost = Utils.Get<long>(data, "cost");
            CostCurrency = Utils.Get<int>(data, "cost_type");
            return this;
        }
    }
}
