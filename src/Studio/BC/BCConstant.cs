/*
 * Enumerations for fish-game states, paths, sizes, medals, equipment and bet sides. Several of
 * them set explicit numbers, so their integer values stay the same even if members are reordered.
 */
namespace Studio.BC
{
    public enum HiddenType
    {
        disable = 1,
        hidden = 2
    }

    public enum FISH_STATE
    {
        NONE,
        SWIM,
        DIE,
        FUN,
        HIT,
        EFFECT,
        DISAPEAR,
        SKILL
    }

    public enum GAME_STATE
    {
        NONE,
        BATTLE,
        DEMO,
        CHALLENGE,
        LOBBY,
        TOURNAMENT,
        PK,
        MINIGAME
    }

    public enum EQUIPMENT_TYPE
    {
        GUN = 1,
        WING = 2,
    }

    public enum FISH_PATH_STATE
    {
        NONE,
        SWIM,
        FUN,
        EFFECT,
        SKILL,
    }

    public enum PATH_KIND
    {
        NONE,
        FISH,
        PARADE_FISH,
        BOSS,
        LOBBY
    }

    public enum FISH_SIZE
    {
        /// <summary>
        /// NONE is pinned to 0, so a default FISH_SIZE is NONE, and the following members count up
        /// from 1.
        /// </summary>
        NONE = 0,
        SMALL,
        MEDIUM,
        BIG,
        GOLD,
        BOSS,
    }

    public enum FISH_MEDAL_TYPE
    {
        NONE = 0,
        REGULAR_MEDAL = 1,
        UNDEAD_BOSS_MEDAL = 2,
    }

    public enum BetType
    {
        Xiu = 0,
        Tai = 1,
    }
}
