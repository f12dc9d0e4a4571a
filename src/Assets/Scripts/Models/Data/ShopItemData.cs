/*
 * Shop entry model that extends ItemBaseData with cost, currency, display order, color, a hidden
 * flag and an expiry value, all parsed after the base fields. It also formats the expiry as a
 * single localized duration and builds an identifier label.
 */
using System.Collections.Generic;
using Studio;

public class ShopItemData : ItemBaseData
{
    public new int Id;
    public int Cost;
    public int ColorType;
    public EnumChargeUnit ChargeUnit;
    public int Order;
    public bool IsHidden;
    public int ExpValue;

    public ShopItemData() { }

    public ShopItemData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {
        base.Parse(data);

        // Key is replaced only when the dictionary has "key"; the remaining fields are assigned
        // without any check.
        if (data.ContainsKey("key"))
        {
            Key = Utils.Get<string>(data, "key");
        }
        Cost = Utils.Get<int>(data, "cost_original");
        Order = Utils.Get<int>(data, "order");
        ChargeUnit = (EnumChargeUnit)Utils.Get<int>(data, "curency");
        Id = Utils.Get<int>(data, "id");
        ColorType = Utils.Get<int>(data, "color");
        // The integer "hidden" value is turned into a bool by Utils.ToBool.
        IsHidden = Utils.ToBool(Utils.Get<int>(data, "hidden"));
        ExpValue = Utils.Get<int>(data, "exp_value");
    }

    /// <summary>
    /// Follows the same rule as ItemData.GetExpString: only the largest non-zero unit among days,
    /// hours and minutes is shown, or empty text if all are zero.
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

    /// <summary>
    /// Picks LocId, then a positive ShopId, then Asset; the labels differ in case from ItemData's
    /// version.
    /// </summary>
    public string GetItemName()
    {
        var result = string.Empty;

        if (!string.IsNullOrEmpty(LocId))
        {
            result = "LocId: " + LocId;
        }
        else if (ShopId > 0)
        {
            result = "shopID: " + ShopId;
        }
        else if (!string.IsNullOrEmpty(Asset))
        {
            result = "Asset: " + Asset;
        }
        return result;
    }
}
