/*
 * Holds one tournament's definition read from a dictionary of loosely typed values. It covers the
 * name and texts, the entry fee and its refund percentages, start and end times as separate hour
 * and minute fields, the prize tiers and optional buy-more options. Parse fills the fields from
 * fixed keys and returns the same instance, so it can be chained after construction.
 */
using Studio.BC;
using UnityEngine;
using System.Collections.Generic;

namespace Studio.BC
{
    public class TournamentData
    {
        public int ID;
        public int Type;
        public string Name;
        public string NamePos;
        public string Description;
        public string Asset2d;
        public int UserPerMatch;
        public long FeeValue;
        public int FeeItemID;
        public int FeeCurrency;
        public int FeeCancelPercent;
        public int FeeReturnPercent;
        public int StartTime_hour;
        public int StartTime_minute;
        public int EndTime_hour;
        public int EndTime_minute;
        public int Pos;
        /// <summary>
        /// Rebuilt from the "Prices" entry on every Parse call.
        /// </summary>
        public List<TournamentPrizeData> PrizesDataList;

        private List<BuyMoreData> _buyMoreListData;
        /// <summary>
        /// Created on first access, so readers get an empty list when no buy-more data was parsed.
        /// Parse appends to it without clearing, so parsing the same instance twice keeps the
        /// earlier entries.
        /// </summary>
        public List<BuyMoreData> BuyMoreListData
        {
            get
            {
                if (_buyMoreListData == null)
                {
                    _buyMoreListData = new List<BuyMoreData>();

                }
                return _buyMoreListData;
            }
        }
       
      
        public TournamentData Parse(Dictionary<string, object> data)
        {
          
            ID = Utils.Get<int>(data, "ID");
            Type = Utils.Get<int>(data, "Type");
            Name = Utils.Get<string>(data, "Name");
            NamePos = Utils.Get<string>(data, "NamePos");
            Description = Utils.Get<string>(data, "Description");
            Asset2d = Utils.Get<string>(data, "Asset2d");
            UserPerMatch = Utils.Get<int>(data, "UserPerMatch");
            // Read from the lower-case key "pos", unlike the other keys.
            Pos = Utils.Get<int>(data, "pos");
            FeeValue = Utils.Get<long>(data, "FeeValue");
            FeeItemID = Utils.Get<int>(data, "FeeItemID");
            FeeCurrency = Utils.Get<int>(data, "FeeCurrency");
            FeeCancelPercent = Utils.Get<int>(data, "FeeCancelPercent");
            FeeReturnPercent = Utils.Get<int>(data, "FeeReturnPercent");
            StartTime_hour = Utils.Get<int>(data, "StartTime_hour");
            StartTime_minute = Utils.Get<int>(data, "StartTime_minute");
            EndTime_hour = Utils.Get<int>(data, "EndTime_hour");
            EndTime_minute = Utils.Get<int>(data, "EndTime_minute");
            // The foreach casts each element of "Prices" to Dictionary<string, object>, so an
            // element of any other type throws an InvalidCastException.
            List<object> prizesList = Utils.Get<List<object>>(data, "Prices");
            PrizesDataList = new List<TournamentPrizeData>();
            foreach (Dictionary<string, object> prizeItem in prizesList)
            {
                PrizesDataList.Add(new TournamentPrizeData().Parse(prizeItem));
            }
            List<object> buyMoreList = Utils.Get<List<object>>(data, "BuyMores");
            // When the "BuyMores" lookup yields null, the buy-more list is left as it was.
            if(buyMoreList != null)
            {
                foreach (Dictionary<string, object> buyMoreItem in buyMoreList)
                {
                    BuyMoreListData.Add(new BuyMoreData().Parse(buyMoreItem));
                }
            }
            
            return this;
        }
    }
}
