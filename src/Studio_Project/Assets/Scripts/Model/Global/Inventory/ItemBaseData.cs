/*
 * Holds the fields shared by items: ids, quantity, type, sub type, asset, key and a LocId string.
 * The dictionary Parse reads each field only when its key is present, so it can patch an existing
 * instance, and the other Parse copies from another ItemBaseData.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio
{
    namespace BC
    {
        public class ItemBaseData
        {
            #region Properties
            public int BaseID;
            public string LocId;
            public int ShopId;
            public int Quantity;
            public string Key;
            public EnumItemType ItemType;
            public EnumItemSubType SubType;
            public string Asset;
            #endregion
            #region Constructor
            public ItemBaseData()
            {

            }

            public ItemBaseData(Dictionary<string, object> data)
            {
                Parse(data);
            }
            #endregion
            #region Methods
            public void Parse(Dictionary<string, object> data)
            {
                // Any exception in the reads is caught and logged with a dump of the data; fields
                // set before the failure keep their new values and the rest keep their old ones.
                try
                {
                    if (data.ContainsKey("id"))
                    {
                        BaseID = Utils.Get<int>(data, "id");
                    }
                    if (data.ContainsKey("shop_id"))
                    {
                        ShopId = Utils.Get<int>(data, "shop_id");
                    }

                    if (data.ContainsKey("itemGroupType"))
                    {
                        // The int is cast straight to the enum, so values with no named member are
                        // kept as they are.
                        ItemType = (EnumItemType)Utils.Get<int>(data, "itemGroupType");
                    }
                    if (data.ContainsKey("sub_type"))
                    {
                        SubType = (EnumItemSubType)Utils.Get<int>(data, "sub_type");
                    }
                    if (data.ContainsKey("quantity"))
                    {
                        Quantity = Utils.Get<int>(data, "quantity");
                    }
                    if (data.ContainsKey("loc_id"))
                    {
                        LocId = Utils.Get<string>(data, "loc_id");
                    }
                    if (data.ContainsKey("asset"))
                    {
                        Asset = Utils.Get<string>(data, "asset");
                    }
                    if (data.ContainsKey("key"))
                    {
                        Key = Utils.Get<string>(data, "key");
                    }
                }
                catch
                {
                    DebugX.Log("ItemError:" + Utils.DeepTrace(data));
                }
            }

            /// <summary>
            /// Copies every field except BaseID, which keeps its own value; a null argument throws
            /// NullReferenceException, outside any try block.
            /// </summary>
            public void Parse(ItemBaseData data)
            {
                ShopId = data.ShopId;
                Quantity = data.Quantity;
                ItemType = data.ItemType;
                Asset = data.Asset;
                LocId = data.LocId;
                SubType = data.SubType;
                Key = data.Key;
            }
            #endregion
        }
    }
}
