/*
 * Keeps the player's consumable and skill items as lists built from server dictionaries. Parse
 * replaces each list whose data is present; UpdateInventory applies quantity deltas, removing
 * items that reach zero or below and, in battle, challenge or tournament states, pushing new card
 * counts to SkillController or BCBattleController. AddItem builds new entries from a deep clone of
 * the matching config so shared config objects stay unchanged, and AddItemQuantity swaps an entry
 * for an updated clone. GetItem and GetItems read the lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio
{
    namespace BC
    {
        public class Inventory
        {
            private Dictionary<EnumItemType, int> _slots;
            private List<ConsumableItemData> _listConsumable;
            private List<SkillItemData> _listSkill;
            private List<QuestItemData> _listQuest;

            #region Constructor
            public Inventory()
            {

            }
            #endregion
            #region Getter/Setter
            /// <summary>
            /// Like the other collections, created on first read; assigning null through the setter
            /// makes the next read return a fresh empty collection.
            /// </summary>
            public Dictionary<EnumItemType, int> Slots
            {
                get
                {
                    if (_slots == null)
                    {
                        _slots = new Dictionary<EnumItemType, int>();
                    }
                    return _slots;
                }
                set
                {
                    _slots = value;
                }
            }

            public List<ConsumableItemData> ListConsumable
            {
                get
                {
                    if (_listConsumable == null)
                    {
                        _listConsumable = new List<ConsumableItemData>();
                    }
                    return _listConsumable;
                }
                set
                {
                    _listConsumable = value;
                }
            }

            public List<SkillItemData> ListSkill
            {
                get
                {
                    if (_listSkill == null)
                    {
                        _listSkill = new List<SkillItemData>();
                    }
                    return _listSkill;
                }
                set
                {
                    _listSkill = value;
                }
            }

            public List<QuestItemData> ListQuest
            {
                get
                {
                    if (_listQuest == null)
                    {
                        _listQuest = new List<QuestItemData>();
                    }
                    return _listQuest;
                }
                set
                {
                    _listQuest = value;
                }
            }
            #endregion
            #region Methods
            /// <summary>
            /// Only the consumable type is copied into the result; any other type returns an empty
            /// list. The list is new on each call, but its items are the inventory's own objects.
            /// </summary>
            public List<ItemData> GetItems(EnumItemType type)
            {
                List<ItemData> lst = new List<ItemData>();
                switch (type)
                {
                    case EnumItemType.Consumable:
                        foreach (ConsumableItemData item in ListConsumable)
                        {
                            lst.Add(item);
                        }
                        break;
                }
                return lst;
            }

            /// <summary>
            /// When Utils.Get returns null for a key, that list is left as it was, so a payload
            /// only replaces the kinds it carries; each element must be a dictionary or the foreach
            /// cast throws InvalidCastException.
            /// </summary>
            public void Parse(Dictionary<string, object> data)
            {
                List<object> consumableData = Utils.Get<List<object>>(data, "consumable_data");
                if (consumableData != null)
                {
                    // Cleared before refilling so a payload replaces the list rather than
                    // appending to it.
                    ListConsumable.Clear();
                    foreach (Dictionary<string, object> item in consumableData)
                    {
                        AddItem(item, EnumItemType.Consumable);
                    }
                }
                List<object> skillData = Utils.Get<List<object>>(data, "skill_data");
                if (skillData != null)
                {
                    ListSkill.Clear();
                    foreach (Dictionary<string, object> item in skillData)
                    {
                        AddItem(item, EnumItemType.SkillItem);
                    }
                }
                Sort();
            }

            // Update inventory
            public void UpdateInventory(Dictionary<string, object> data)
            {
                // Quantities here are deltas added to what is held, not totals: holding 5 of id 12
                // and receiving quantity -5 leaves 0, which removes the item; an id not yet held
                // is added as a new entry instead.
                List<object> consumableData = Utils.Get<List<object>>(data, "consumable_data");
                if (consumableData != null)
                {
                    foreach (Dictionary<string, object> item in consumableData)
                    {
                        int quantity = Utils.Get<int>(item, "quantity");
                        int id = Utils.Get<int>(item, "id");
                        int _shop_id = Utils.Get<int>(item, "shop_id");
                        int item_group = Utils.Get<int>(item, "itemGroupType");

                        // Held consumables are matched by Id, while new ones are built by AddItem
                        // from their shop_id.
                        ConsumableItemData matchedItem = ListConsumable.Find((ConsumableItemData x) => x.Id == id);
                        if (matchedItem != null)
                        {
                            matchedItem.Quantity += quantity;
                            if (matchedItem.Quantity <= 0)
                                ListConsumable.Remove(matchedItem);
                        }
                        else
                            AddItem(item, EnumItemType.Consumable);
                    }
                }
                // Update quantity SkillInfo
                List<object> skillData = Utils.Get<List<object>>(data, "skill_data");
                if (skillData != null)
                {
                    foreach (Dictionary<string, object> item in skillData)
                    {
                        int quantity = Utils.Get<int>(item, "quantity");
                        int id = Utils.Get<int>(item, "id");
                        int shopID = Utils.Get<int>(item, "shop_id");
                        int item_group = Utils.Get<int>(item, "itemGroupType");

                        // Skill items follow the same delta rule as consumables, also matched by
                        // Id.
                        SkillItemData matchedItem = ListSkill.Find((SkillItemData x) => x.Id == id);
                        if (matchedItem != null)
                        {
                            matchedItem.Quantity += quantity;
                            if (matchedItem.Quantity <= 0)
                            {
                                ListSkill.Remove(matchedItem);
                            }
                            // Card counts are pushed to the battle side only in the BATTLE,
                            // CHALLENGE and TOURNAMENT states; in any other state only the list
                            // changes.
                            switch (BCConfig.Api.GameState)
                            {
                                case GAME_STATE.BATTLE:
                                case GAME_STATE.CHALLENGE:
                                case GAME_STATE.TOURNAMENT:
                                    // Shop ids below 100 go to SkillController, all others to
                                    // BCBattleController.
                                    if (shopID < 100)
                                    {
                                        // The card count is the quantity integer-divided by the
                                        // items one card needs: Quantity 7 with NumberItemRequire
                                        // 3 gives 2 cards. It is sent even right after the item
                                        // was removed, and a NumberItemRequire of 0 would throw
                                        // DivideByZeroException.
                                        SkillController.Api.SetItemCardQuantity(shopID, matchedItem.Quantity / matchedItem.NumberItemRequire);
                                    }
                                    else
                                    {
                                        BCBattleController.Api.SetEffectItemCardQuantity(shopID, matchedItem.Quantity / matchedItem.NumberItemRequire);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            AddItem(item, EnumItemType.SkillItem);
                            // The new entry is found again by ShopId, and the card count uses the
                            // received quantity rather than a stored total, since the item was not
                            // held before.
                            SkillItemData addedSkillItem = ListSkill.Find((SkillItemData x) => x.ShopId == shopID);
                            switch (BCConfig.Api.GameState)
                            {
                                case GAME_STATE.BATTLE:
                                case GAME_STATE.CHALLENGE:
                                case GAME_STATE.TOURNAMENT:
                                    if (shopID < 100)
                                    {
                                        SkillController.Api.SetItemCardQuantity(shopID, quantity / addedSkillItem.NumberItemRequire);
                                    }
                                    else
                                    {
                                        BCBattleController.Api.SetEffectItemCardQuantity(shopID, quantity / addedSkillItem.NumberItemRequire);
                                    }
                                    break;
                            }
                        }
                    }
                }
                Sort();
            }

            /// <summary>
            /// With the default type None the group is taken from the item's itemGroupType; groups
            /// other than Consumable and SkillItem add nothing.
            /// </summary>
            private void AddItem(Dictionary<string, object> data, EnumItemType type = EnumItemType.None)
            {              
                int value = ((type != EnumItemType.None) ? ((int)type) : Utils.Get<int>(data, "itemGroupType"));
                switch ((EnumItemType)value)
                {
                    case EnumItemType.Consumable:
                        {
                            int shop_id = Utils.Get<int>(data, "shop_id");
                            // A known shop id starts from a deep clone of the config entry, so
                            // Update only changes the copy and the shared config stays as loaded;
                            // an unknown shop id is built from the raw data alone.
                            if (BCCache.Api.DataConfig.ListConsumable.ContainsKey(shop_id))
                            {
                                ConsumableItemData consumableConfig = BCCache.Api.DataConfig.ListConsumable[shop_id];
                                ConsumableItemData consumableItemData = BCUtils.DeepClone(consumableConfig);
                                consumableItemData.Update(data);
                                ListConsumable.Add(consumableItemData);
                            }
                            else
                            {
                                ListConsumable.Add(new ConsumableItemData(data));
                            }
                            break;
                        }
                    case EnumItemType.SkillItem:
                        {
                            int skillShopId = Utils.Get<int>(data, "shop_id");
                            if (BCCache.Api.DataConfig.SkillInfos.ContainsKey(skillShopId))
                            {
                                SkillItemData skillConfig = BCCache.Api.DataConfig.SkillInfos[skillShopId];
                                SkillItemData skillItemData = BCUtils.DeepClone(skillConfig);
                                skillItemData.Update(data);
                                ListSkill.Add(skillItemData);
                            }
                            else
                            {
                                ListSkill.Add(new SkillItemData(data));
                            }
                            break;
                        }
                }
            }

            /// <summary>
            /// Changes a held quantity by replacing the entry with an updated deep clone rather
            /// than editing it in place, so other holders of the old object keep the old quantity
            /// and the new entry moves to the end of the list.
            /// </summary>
            public void AddItemQuantity(int shopID, int quantity, EnumItemType itemGroupType)
            {
                switch (itemGroupType)
                {
                    case EnumItemType.Consumable:
                        if (BCCache.Api.DataConfig.ListConsumable.ContainsKey(shopID))
                        {
                            // If the consumable is not held yet, the config entry is cloned
                            // instead; Remove then finds nothing in the list, the clone is added,
                            // and the config itself is never changed. Shop ids missing from the
                            // config are ignored.
                            ConsumableItemData value = ListConsumable.Find((ConsumableItemData x) => x.ShopId == shopID) ?? BCCache.Api.DataConfig.ListConsumable[shopID];

                            if (value != null)
                            {
                                ConsumableItemData consumableItemData = BCUtils.DeepClone(value);
                                consumableItemData.Quantity += quantity;
                                ListConsumable.Remove(value);
                                ListConsumable.Add(consumableItemData);
                            }
                        }
                        break;
                    case EnumItemType.SkillItem:
                        // Skill items are only changed when already held; a shop id not in the
                        // list does nothing.
                        SkillItemData item = ListSkill.Find((SkillItemData x) => x.ShopId == shopID);
                        if (item != null)
                        {
                            SkillItemData skillItemData = BCUtils.DeepClone(item);
                            skillItemData.Quantity += quantity;
                            ListSkill.Remove(item);
                            ListSkill.Add(skillItemData);
                            DebugX.Log(skillItemData.Quantity);
                        }
                        break;
                }
            }

            /// <summary>
            /// Returns the first held item with this shop id, or null when none matches or the type
            /// is neither Consumable nor SkillItem.
            /// </summary>
            public ItemData GetItem(EnumItemType itemType, int shopId)
            {
                switch (itemType)
                {
                    case EnumItemType.None:
                        break;
                    case EnumItemType.Consumable:
                        return ListConsumable.Find((ConsumableItemData x) => x.ShopId == shopId);
                    case EnumItemType.SkillItem:
                        return ListSkill.Find((SkillItemData x) => x.ShopId == shopId);
                    default:
                        break;
                }
                return null;
            }

            private void Sort()
            {
            }
            #endregion
        }
    }
}
