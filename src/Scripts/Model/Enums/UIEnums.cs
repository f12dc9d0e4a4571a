/// <summary>
/// Numbers for the UI: dynamic image kinds, features and their tabs, central buttons, non-battle
/// modes, idle animations, popup lights, limit functions and filters. BCItemView sets ItemInventory
/// before loading an item image.
/// </summary>
public enum EnumDynamicImageType
{
    Avatar = 0,
    Background = 1,
    Border = 2,
    Event = 3,
    Fish = 4,
    Gun = 5,
    ItemInventory = 6,
    Quest = 7,
    Trophy = 8,
    Wing = 9,
    Skill = 10,
    Currency = 11,
    Frame = 12,
    GunGroup = 13
}

/// <summary>
/// Tabs carry these values in BCTabView.Type, and BCFriendView picks its list by FriendList,
/// FriendRequest and FriendSearch.
/// </summary>
public enum EnumFeature
{
    None = 0,
    Inventory = 1,
    Quest = 2,
    Mail = 3,
    Friend = 4,
    Event = 5,
    LeaderBoard = 6,
    Weapon = 7,
    Charge = 8,
    Shop = 9,
    Setting = 10,
    Help = 11,
    Gift = 12,
    BanCa = 13,
    ThachDau = 14,
    MiniGame = 15,
    ShowUserInfo = 16,
    UserInfo = 17,
    UserInfoQuest = 18,
    UserInfoAchievement = 19,
    UserInfoBorder = 20,
    ShowListAchievementQuest = 21,
    FriendList = 22,
    FriendRequest = 23,
    FriendSearch = 24,
    ChallengeReward = 25,
    ChallengeContent = 26,
    ChallengeLeaderboard = 27,
    ShopGold = 28,
    ShopDiamond = 29,
    ShopTicket = 30,
    ShopMedal = 31
}

public enum EnumCentralButton
{
    /// <summary>
    /// Numbered from 0 on its own: BanCa is 0 here but 13 in EnumFeature, so a cast does not carry
    /// a button to its feature.
    /// </summary>
    BanCa = 0,
    ThachDau = 1,
    MiniGame = 2,
    PK = 3
}

public enum EnumNonBattleType
{
    CHALLENGE = 1,
    TOURNAMENT = 2,
    PK = 3
}

public enum EnumIdleAnimationType
{
    None = 0,
    Notify = 1,
    CentralBubble = 2
}

public enum EnumPopupLightType
{
    BigLight = 0,
    SmallLight = 1
}

public enum EnumLimitFunctionType
{
    None = 0,
    MiniGame = 1,
    NonBattle = 2
}

public enum EnumLimitFunctionAlignment
{
    Center = 0,
    BottomCenter = 1
}

public enum EnumFilterType
{
    /// <summary>
    /// FilterIn is 0, so an unset filter type reads as FilterIn.
    /// </summary>
    FilterIn = 0,
    FilterOut = 1
}

public enum EnumFilterCondition
{
    None = 0
}

public enum EnumFilterResult
{
    None = 0
}

public enum TrackType
{
    Normal = 0
}
