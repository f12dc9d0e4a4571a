/// <summary>
/// Item, resource and currency numbers. Several of these enums number the same currencies
/// differently, so a cast between them can change the currency.
/// </summary>
public enum EnumItemType
{
    None = 0,
    Consumable = 1,
    SkillItem = 2,
    ResourcesGold = 3,
    ResourcesGem = 4,
    ResourcesTicket = 5,
    ResourcesMedal = 6,
    ResourcesCharm = 7
}

// Gun = 1 / Wing = 2 as in UPDATE_ITEM_EXP_VALUE "type" (1 gun, 2 wing)
public enum EnumItemSubType
{
    None = 0,
    Gun = 1,
    Wing = 2,
    Charm = 3
}

public enum EnumChargeUnit
{
    None = 0,
    Gold = 1,
    Diamond = 2,
    /// <summary>
    /// Gem is another name for Diamond: both are 2 and compare equal.
    /// </summary>
    Gem = Diamond,
    Ticket = 3,
    Medal = 4
}

public enum CURRENCY_TYPE
{
    /// <summary>
    /// Starts at 0, unlike Currency and EnumChargeUnit: CURRENCY_TYPE.GEM is 1, which gives Gold
    /// when cast to Currency.
    /// </summary>
    GOLD = 0,
    GEM = 1
}

public enum EnumUserResourceType
{
    NONE = 0,
    GOLD = 1,
    GEM = 2,
    TICKET = 3,
    MEDAL = 4,
    CHARM = 5,
    LEVEL = 6,
    VIP = 7
}

public enum EnumShopItemType
{
    skill_item = 0
}

namespace Studio.BC
{
    public enum Currency
    {
        None = 0,
        Gold = 1,
        Gem = 2,
        Ticket = 3,
        Medal = 4
    }
}
