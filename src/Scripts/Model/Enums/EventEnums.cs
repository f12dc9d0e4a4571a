/// <summary>
/// Status and type numbers for events, milestones, weekly quests, quest ranks and tournament
/// joining. Milestone status, weekly quest type and quest rank start at 1, so 0 names none of their
/// members.
/// </summary>
public enum EnumMilestoneStatus
{
    None = 1,
    Active = 2,
    Received = 3
}

public enum EnumEventStatus
{
    Inactive = 0,
    Active = 1
}

public enum EnumEventMileStoneDraw
{
    Manual = 0,
    Auto = 1
}

public enum EnumWeeklyQuestType
{
    SPECIAL_CATCH_FISH = 1,
    PURCHASE_CATCH_FISH = 2,
    USE_FIRE_CATCH_FISH = 3,
    PLAY_TIMES = 4,
    WIN_GOLD = 5,
    WIN_DIAMOND = 6
}

public enum EnumUserQuestRank
{
    BRONZE = 1,
    SILVER = 2,
    GOLD = 3
}

public enum EnumTournamentJoinType
{
    None = 0,
    Registed = 1,
    Joined = 2
}
