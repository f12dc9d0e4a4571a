/*
 * Item model types built from server or config dictionaries. ItemData extends ItemBaseData. Its
 * dictionary Parse runs the base parse, then overlays only the keys that are present, so it can be
 * reapplied to an existing object without wiping absent fields. Other overloads copy from another
 * ItemData or from a ShopItemData. ConsumableItemData and QuestItemData build on ItemData's parse,
 * and ItemColorData turns hex strings into Unity colors. The two suite types rebuild a list of
 * ItemBaseData from an "items" array on each Parse.
 */
using System.Collections.Generic;
using Studio;
using UnityEngine;

public class ItemData : ItemBaseData
{
    public int Sequence;
    public int PriorityOrder;
    /// <summary>
    /// Hides the inherited Id, so code holding an ItemBaseData reference sees the base field, not
    /// this one.
    /// </summary>
    public new int Id;
    public int ColorType;
    public bool IsLocked;
    public int RequiredLevel;
    public int PriceSell;
    public int MinPriceTrade;
    public int MaxPriceTrade;
    public int PairType;
    public bool IsUsable;
    public int ExpValue;

    public ItemData() { }

    /// <summary>
    /// Copies the shared base fields and seeds the hidden Id from BaseID. ItemData-only fields such
    /// as ColorType and ExpValue stay at their defaults.
    /// </summary>
    public ItemData(ItemBaseData data)
    {
        Id = data.BaseID;
        BaseID = data.BaseID;
        ShopId = data.ShopId;
        ItemType = data.ItemType;
        Quantity = data.Quantity;
        LocId = data.LocId;
        Asset = data.Asset;
    }

    public ItemData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {
        base.Parse(data);
        // Each key below is optional. A missing key leaves the current value, so reparsing a
        // partial dictionary onto an existing item keeps the earlier values.
        if (data.ContainsKey("id"))
        {
            Id = Utils.Get<int>(data, "id");
        }
        // When present, "asset2d" replaces whatever Asset value is already held.
        if (data.ContainsKey("asset2d"))
        {
            Asset = Utils.Get<string>(data, "asset2d");
        }
        if (data.ContainsKey("color"))
        {
            ColorType = Utils.Get<int>(data, "color");
        }
        if (data.ContainsKey("is_lock"))
        {
            // The flag is true only for exactly 1; 0, 2 or any other value gives false, and
            // "usable" below follows the same rule.
            IsLocked = Utils.Get<int>(data, "is_lock") == 1;
        }
        if (data.ContainsKey("level_required"))
        {
            RequiredLevel = Utils.Get<int>(data, "level_required");
        }
        if (data.ContainsKey("price_sell"))
        {
            PriceSell = Utils.Get<int>(data, "price_sell");
        }
        if (data.ContainsKey("order"))
        {
            PriorityOrder = Utils.Get<int>(data, "order");
        }
        if (data.ContainsKey("sequence"))
        {
            Sequence = Utils.Get<int>(data, "sequence");
        }
        if (data.ContainsKey("min_price_trade"))
        {
            MinPriceTrade = Utils.Get<int>(data, "min_price_trade");
        }

        if (data.ContainsKey("max_price_trade"))
        {
            MaxPriceTrade = Utils.Get<int>(data, "max_price_trade");
        }
        if (data.ContainsKey("pair_type"))
        {
            PairType = Utils.Get<int>(data, "pair_type");
        }
        if (data.ContainsKey("usable"))
        {
            IsUsable = Utils.Get<int>(data, "usable") == 1;
        }
        if (data.ContainsKey("exp_value"))
        {
            ExpValue = Utils.Get<int>(data, "exp_value");
        }
    }

    /// <summary>
    /// Copies the ItemData-level fields from another item after the base copy, including Asset,
    /// LocId and SubType, so the target mirrors the source's values.
    /// </summary>
    public void Parse(ItemData data)
    {
        base.Parse(data);
        Sequence = data.Sequence;
        PriorityOrder = data.PriorityOrder;
        Id = data.Id;
        Asset = data.Asset;
        LocId = data.LocId;
        SubType = data.SubType;
        ColorType = data.ColorType;
        IsLocked = data.IsLocked;
        RequiredLevel = data.RequiredLevel;
        PriceSell = data.PriceSell;
        MinPriceTrade = data.MinPriceTrade;
        MaxPriceTrade = data.MaxPriceTrade;
        PairType = data.PairType;
        IsUsable = data.IsUsable;
        ExpValue = data.ExpValue;
    }

    /// <summary>
    /// Turns a shop entry into an inventory item. Quantity is forced to 1, and only Id, ColorType
    /// and ExpValue come from the shop entry; other ItemData fields such as PriceSell keep their
    /// current values.
    /// </summary>
    public void Parse(ShopItemData data)
    {
        base.Parse(data);
        Quantity = 1;
        Id = data.Id;
        ColorType = data.ColorType;
        ExpValue = data.ExpValue;
    }

    /// <summary>
    /// Builds a label from the first identifier available, in the order LocId, then a positive
    /// ShopId, then Asset, and returns an empty string if none is set. Example: an empty LocId and
    /// a ShopId of 12 give "shopID: 12".
    /// </summary>
    public string GetItemName()
    {
        var result = string.Empty;

        if (!string.IsNullOrEmpty(LocId))
        {
            result += "locID: " + LocId;
        }
        else if (ShopId > 0)
        {
            result += "shopID: " + ShopId;
        }
        else if (!string.IsNullOrEmpty(Asset))
        {
            result += "asset: " + Asset;
        }
        return result;
    }

    /// <summary>
    /// Reports only the largest non-zero unit from Utils.GetTimeFormatArr, whose entries 0, 1 and 2
    /// are read as days, hours and minutes. Example: an array starting {0, 3, 20} yields the hour
    /// text with "3", and the minutes are dropped. If all three are zero, the result is an empty
    /// string.
    /// </summary>
    public string GetExpString()
    {
        var arr = Utils.GetTimeFormatArr(ExpValue);
        var day = arr[0];
        if (day > 0)
        {
            return LanguageManager.api.GetKey("ID_GUI_ITEM_DAY_DURATION", new[] { day + string.Empty });
        }
        var hour = arr[1];
        if (hour > 0)
        {
            return LanguageManager.api.GetKey("ID_GUI_ITEM_HOUR_DURATION", new[] { hour + string.Empty });
        }
        var minute = arr[2];
        if (minute > 0)
        {
            return LanguageManager.api.GetKey("ID_GUI_ITEM_MINUTE_DURATION", new[] { minute + string.Empty });
        }

        return string.Empty;
    }
}

public class ConsumableItemData : ItemData
{
    public int SubType2;
    public int Level;
    public int EffectValue;
    public int SynthesizeValue;
    public int EffectConsumableGold;
    public bool IsSalable;
    public bool IsDestroyable;
    public string Name;


    public ConsumableItemData() { }

    public ConsumableItemData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    /// <summary>
    /// Runs the ItemData parse, then reads the consumable keys. Apart from "Level", these are read
    /// without a presence check, so every parse assigns them whatever Utils.Get returns for the
    /// key.
    /// </summary>
    public void Parse(Dictionary<string, object> data)
    {
        base.Parse(data);
        if (data.ContainsKey("Level"))
            Level = Utils.Get<int>(data, "Level");

        EffectValue = Utils.Get<int>(data, "effect_value");
        // Both flags are true only when the value is exactly 1.
        IsDestroyable = Utils.Get<int>(data, "destroyable") == 1;
        IsSalable = Utils.Get<int>(data, "salable") == 1;
        EffectConsumableGold = Utils.Get<int>(data, "effect_consume_gold");
        SynthesizeValue = Utils.Get<int>(data, "synthesize_value");
        SubType2 = Utils.Get<int>(data, "sub_type2");
        Name = Utils.Get<string>(data, "name");
    }

    /// <summary>
    /// Refreshes only quantity, color and id; every other field keeps its parsed value.
    /// </summary>
    public void Update(Dictionary<string, object> data)
    {
        Quantity = Utils.Get<int>(data, "quantity");
        ColorType = Utils.Get<int>(data, "color");
        Id = Utils.Get<int>(data, "id");
    }
}

public class QuestItemData : ItemData
{

    public QuestItemData() { }

    public QuestItemData(Dictionary<string, object> data) { Parse(data); }

    /// <summary>
    /// Hides ItemData.Parse with new and simply forwards to it, so a QuestItemData parses exactly
    /// like an ItemData.
    /// </summary>
    public new void Parse(Dictionary<string, object> data)
    {
        base.Parse(data);
    }
}

public class ItemColorData
{
    public Color ColorBG;
    public Color ColorText;
    public Color ColorHero;
    public int Type;


    /// <summary>
    /// ColorHero is not set here and stays default(Color), with all components zero.
    /// </summary>
    public ItemColorData()
    {
        ColorBG = Color.white;
        ColorText = Color.white;
    }

    public ItemColorData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    /// <summary>
    /// Each of the three hex strings is read and converted independently by Utils.ColorFromHex.
    /// </summary>
    public void Parse(Dictionary<string, object> data)
    {
        Type = Utils.Get<int>(data, "Type");
        string tmp = Utils.Get<string>(data, "color");
        ColorBG = Utils.ColorFromHex(tmp);

        tmp = Utils.Get<string>(data, "color_text");
        ColorText = Utils.ColorFromHex(tmp);
        tmp = Utils.Get<string>(data, "color_hero");
        ColorHero = Utils.ColorFromHex(tmp);
    }
}

public class SuiteCommonData
{
    public int SuiteCommonId;
    List<ItemBaseData> _listItem;


    public SuiteCommonData() { }

    public SuiteCommonData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    /// <summary>
    /// Created on first read so callers never get null. Assigning null through the setter just
    /// produces a fresh empty list on the next read.
    /// </summary>
    public List<ItemBaseData> ListItem
    {
        get
        {
            if (_listItem == null)
            {
                _listItem = new List<ItemBaseData>();
            }

            return _listItem;
        }
        set => _listItem = value;
    }

    /// <summary>
    /// Clears the list before refilling, so each Parse replaces the items rather than appending to
    /// them. The foreach casts each entry of "items" to a dictionary, and a missing "items" array
    /// leaves the list empty.
    /// </summary>
    public void Parse(Dictionary<string, object> data)
    {
        SuiteCommonId = Utils.Get<int>(data, "suite_common_id");
        ListItem.Clear();
        List<object> listData = Utils.Get<List<object>>(data, "items");
        if (listData != null)
        {
            foreach (Dictionary<string, object> tmp in listData)
            {
                ListItem.Add(new ItemBaseData(tmp));
            }
        }
    }
}


public class SuiteDropRateData
{
    public int SuiteDropRateId;

    List<ItemBaseData> _listItem;

    public SuiteDropRateData() { }

    public SuiteDropRateData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public List<ItemBaseData> ListItem
    {
        get
        {
            if (_listItem == null)
            {
                _listItem = new List<ItemBaseData>();
            }

            return _listItem;
        }
        set => _listItem = value;
    }

    public void Parse(Dictionary<string, object> data)
    {
        // The id is read from the key "suite_DropRate_id", with its mixed case exactly as written.
        SuiteDropRateId = Utils.Get<int>(data, "suite_DropRate_id");
        // Same rebuild as in SuiteCommonData: clear the list, then add one ItemBaseData per
        // "items" entry.
        ListItem.Clear();
        List<object> listData = Utils.Get<List<object>>(data, "items");
        if (listData != null)
        {
            foreach (Dictionary<string, object> tmp in listData)
            {
                ListItem.Add(new ItemBaseData(tmp));
            }
        }
    }
}
