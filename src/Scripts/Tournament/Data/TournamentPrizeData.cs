/*
 * Holds one prize tier of a tournament, covering the ranks from FromRank to ToRank, with its
 * image, description, suite ID, value and currency. Parse reads these from fixed keys and returns
 * the same instance for chaining.
 */
using Studio.BC;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Studio.BC
{
    public class TournamentPrizeData
    {
        public int ID;
        public int FromRank;
        public int ToRank;
        public string Asset2d;
        public string Description;
        public int PriceSuiteID;
        public long PriceValue;
        public int PriceCurrency;
        public TournamentPrizeData Parse(Dictionary<string, object> data)
        {
            ID = Utils.Get<int>(data, "ID");
            FromRank = Utils.Get<int>(data, "FromRank");
            ToRank = Utils.Get<int>(data, "ToRank");
            Asset2d = Utils.Get<string>(data, "Asset2d");
            Description = Utils.Get<string>(data, "Description");
            PriceSuiteID = Utils.Get<int>(data, "PriceSuiteID");
            PriceValue = Utils.Get<long>(data, "PriceValue");
            PriceCurrency = Utils.Get<int>(data, "PriceCurrency");
            return this;
        }

    }
}
