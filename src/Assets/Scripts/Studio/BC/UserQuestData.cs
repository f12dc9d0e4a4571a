/*
 * Fills a quest record by reading six integer fields from a key-value dictionary with Utils.Get.
 * Parse returns the same instance, so the call can be chained after construction.
 */
using System.Collections.Generic;

namespace Studio.BC
{
    public class UserQuestData
    {
        public int QuestID;
        public int GroupID;
        public int QuestTargetID;

        public int CurrentQuantity;
        public int TargetQuantity;
        public int SuiteDropRateID;

        /// <summary>
        /// Field names differ from the keys: TargetQuantity comes from quest_quantity, and
        /// QuestTargetID comes from quest_target.
        /// </summary>
        public UserQuestData Parse(Dictionary<string, object> data)
        {
            QuestID = Utils.Get<int>(data, "ID");
            GroupID = Utils.Get<int>(data, "group_id");
            QuestTargetID = Utils.Get<int>(data, "quest_target");
            CurrentQuantity = Utils.Get<int>(data, "current_quantity");
            TargetQuantity = Utils.Get<int>(data, "quest_quantity");
            SuiteDropRateID = Utils.Get<int>(data, "suite_drop_rate");
            return this;
        }
    }
}
