/*
 * Builds one event milestone from a dictionary, reading ids, a milestone value and optional quest
 * and medal fields, then filling Reward from the shared data config by suite common id. Parse runs
 * from the constructor and can run again on the same instance; LocId and Status are never set by
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.BC;

public class EventMileStoneData
{
    #region Properties
    public string LocId;
    public int EventId;
    public int EventDetailId;
    public EnumMilestoneStatus Status;
    public int MileStoneValue;
    public int suiteCommonId;
    public int QuestQuantity;
    public int QuestTarget;
    public int QuestType;
    public string MedalAsset;
    private List<ItemData> _reward;
    #endregion

    #region Constructor
    public EventMileStoneData()
    {

    }

    public EventMileStoneData(Dictionary<string, object> data)
    {
        Parse(data);
    }
    #endregion

    #region Getter/Setter
    /// <summary>
    /// Created on first access and kept, so UpdateReward refills the same list instance that
    /// callers may already hold.
    /// </summary>
    public List<ItemData> Reward
    {
        get
        {
            if (_reward == null)
            {
                _reward = new List<ItemData>();
            }
            return _reward;
        }
    }
    #endregion

    #region Methods
    public void Parse(Dictionary<string, object> data)
    {
        EventId = Utils.Get<int>(data, "event_id");
        EventDetailId = Utils.Get<int>(data, "event_detail_id");
        // Without a "value" key the detail id doubles as the milestone value, e.g. event_detail_id
        // 3 gives MileStoneValue 3.
        if (data.ContainsKey("value"))
        {
            MileStoneValue = Utils.Get<int>(data, "value");
        }
        else
        {
            MileStoneValue = EventDetailId;
        }
        suiteCommonId = Utils.Get<int>(data, "suite_common_id");

        // These optional keys are only read when present, so on a re-parse a missing key keeps the
        // previous value.
        if (data.ContainsKey("quest_quantity"))
        {
            QuestQuantity = Utils.Get<int>(data, "quest_quantity");
        }


        if (data.ContainsKey("quest_target"))
        {
            QuestTarget = Utils.Get<int>(data, "quest_target");
        }

        if (data.ContainsKey("quest_type"))
        {
            QuestType = Utils.Get<int>(data, "quest_type");
        }

        if (data.ContainsKey("asset"))
        {
            MedalAsset = Utils.Get<string>(data, "asset");
        }

        UpdateReward();
    }

    /// <summary>
    /// Rebuilds Reward from scratch, so it must run after suiteCommonId is set, which is why Parse
    /// calls it last.
    /// </summary>
    public void UpdateReward()
    {
        Reward.Clear();
        List<ItemData> reward = BCCache.Api.DataConfig.GetSuiteCommonRewards(suiteCommonId);
        Reward.AddRange(reward);
    }
    #endregion
}
