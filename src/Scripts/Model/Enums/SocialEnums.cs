/// <summary>
/// Numbers for user kinds, register form fields, friend actions and states, mail, and leaderboards.
/// </summary>
public enum EnumUserType
{
    Normal = 0,
    Facebook = 1,
    Trial = 2,
    Sdk = 3
}

public enum EnumRegisterField
{
    Username = 1,
    Password = 2,
    ConfirmPassword = 3,
    Phone = 4,
    Nick = 5,
    Email = 6,
    Capcha = 7
}

public enum EnumFriendAction
{
    SendRequest = 0,
    AcceptRequest = 1,
    DenyRequest = 2,
    SendGift = 3,
    ReceiveGift = 4,
    /// <summary>
    /// BCFriendView handles Chat itself by opening a private chat; every other action goes to
    /// BCGameController.FriendDoAction.
    /// </summary>
    Chat = 5,
    UnFriend = 6
}

public enum EnumFriendStatus
{
    NotFriend = 0,
    RequestToOther = 1,
    RequestFromOther = 2,
    Friend = 3
}

public enum EnumMailItemStatus
{
    New = 0,
    Read = 1,
    Receive = 2
}

public enum EnumMailItemType
{
    Normal = 0,
    Reward = 1
}

public enum EnumLeaderboardType
{
    /// <summary>
    /// BCLeaderboardView casts tab index 0 to this member.
    /// </summary>
    Level = 0
}
