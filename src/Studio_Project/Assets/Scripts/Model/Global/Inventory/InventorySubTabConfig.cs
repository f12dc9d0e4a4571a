/*
 * Describes one inventory sub tab from a dictionary: a LocId string, a sort order and a list of
 * int sub types. Parse does not set ItemType, which keeps whatever was assigned directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio
{
    namespace BC
    {
        public class InventorySubTabConfig
        {
            #region Properties
            public EnumItemType ItemType;
            public string LocId;
            public int Order;
            private List<int> _subType;
            #endregion

            #region Constructor
            public InventorySubTabConfig()
            {

            }

            public InventorySubTabConfig(Dictionary<string, object> data)
            {
                Parse(data);
            }
            #endregion

            #region Getter/Setter
            /// <summary>
            /// Created on first read; the setter stores the given list by reference, and assigning
            /// null makes the next read start a new empty list.
            /// </summary>
            public List<int> SubType
            {
                get
                {
                    if (_subType == null)
                    {
                        _subType = new List<int>();
                    }
                    return _subType;
                }
                set
                {
                    _subType = value;
                }
            }
            #endregion

            #region Methods
            public void Parse(Dictionary<string, object> data)
            {
                LocId = Utils.Get<string>(data, "loc_id");
                List<object> typeLst = Utils.Get<List<object>>(data, "sub_type");
                // Cleared before filling so parsing twice does not duplicate sub types; a null
                // sub_type leaves the list empty, and each element goes through Utils.ToInt.
                SubType.Clear();
                if (typeLst != null)
                {
                    foreach (object item in typeLst)
                    {
                        SubType.Add(Utils.ToInt(item));
                    }
                }
                Order = Utils.Get<int>(data, "order");
            }
            #endregion
        }
    }
}
