/*
 * Fixed string keys and achievement ids, grouped by use into nested static classes. Because they
 * are const, the strings are copied into each caller at compile time.
 */
namespace Studio.BC
{
    public static class Constants
    {
        public enum Achievement
        {
            /// <summary>
            /// Ids start at 1, so 0 names no achievement.
            /// </summary>
            RecieveQuestPoint = 1,
            UseBooster = 2,
            FeatureInteract = 3,
            UnlockSkill = 4,
            RankUp = 5,
            InviteFriends = 6,
            Hunger = 7
        }

        public static class ButtonAction
        {
            public const string ChangeTrophy = "ChangeTrophy";
        }

        public static class ObjectPoolName
        {
            public const string AchievementEffect = "gift_open";
        }
    }

    public static class BCConstants
    {
        public const string E_PK_ROOM_WAIT_READY = "PK_ROOM_WAIT_READY";
        public const string JSON_USER_ID = "UserID";
    }
}
