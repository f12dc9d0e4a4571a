/// <summary>
/// Plain numbered enums for battle: skill kinds and hints, skill effects, fish group kinds, gun
/// speed and bounce sources, battle notices, skins and PK states. EnumIngameSkillType starts at 1,
/// so its default value 0 names no member.
/// </summary>
public enum EnumIngameSkillType
{
    GUN_SKILL = 1,
    EFFECT_SKILL_CONTROLLER = 2,
    EFFECT_SKILL = 3
}

public enum EnumSkillType
{
    GunSkill = 0,
    EffectSkill = 1
}

public enum EnumSkillHint
{
    EXPLOSION = 1,
    LASER = 2,
    GLOBAL_EXPLOSION = 3,
    LOCK_FISH = 4
}

/// <summary>
/// LOCK_FISH is 4 both here and in EnumSkillHint, so a cast between the two keeps it; the other
/// members do not line up by name.
/// </summary>
public enum SKILL_EFFECT_TYPE
{
    NONE = 0,
    STUN = 1,
    ICE = 2,
    SPEED = 3,
    LOCK_FISH = 4
}

public enum EnumFishGroupType
{
    Normal = 0,
    King = 1,
    Bomb = 2,
    BlackHole = 3,
    Lighting = 4,
    Wheel = 5
}

public enum EnumGunSpeedSource
{
    GUN = 0,
    SKILL_SPEED = 1
}

public enum EnumGunBounceSource
{
    GUN = 0
}

public enum EnumBattleNotify
{
    KickUser = 1,
    KillApp = 2
}

public enum EnumSkinType
{
    Gun = 1,
    Wing = 2
}

public enum EnumPKWaitingStatus
{
    NONE = 0,
    READY = 1,
    NOT_READY = 2
}

public enum EnumPKGunStatus
{
    ENOUGH_BULLET = 0,
    CHANGE_BULLET = 1,
    OUT_OF_BULLET = 2
}
