/*
 * Holds one life-quest entry read from a key/value dictionary, together with the player's progress
 * on it. Parse fills only the fields whose keys are present, so missing keys keep their earlier
 * values. The copy overload mirrors another instance's fields.
 */
using System;
using System.Collections.Generic;
using Studio;

public class LifeQuestData
{
}

public class LifeQuestItemData
{
    public int Id;
    public int AutoId;
    public int GroupId;
    public int QuestId;
    public int Type;
    public int Target;
    public int Quantity;
    public int SuiteCommonId;
    public int NextQuestId;
    public string Asset;

    /// <summary>
    /// Progress state, filled from the same dictionary as the definition fields when it carries
    /// current, isReceived or is_hide.
    /// </summary>
    public int Current;
    public bool IsReceived;
    public bool IsHide;
    public LifeQuestItemData()
    {

    }

    public LifeQuestItemData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    /// <summary>
    /// Each field changes only when its key exists, so calling Parse again with a partial
    /// dictionary updates just those fields and leaves the rest as they were.
    /// </summary>
    public virtual void Parse(Dictionary<string, object> data)
    {
        if (data.ContainsKey("id"))
        {
            Id = Utils.Get<int>(data, "id");
        }

        if (data.ContainsKey("auto_id"))
        {
            AutoId = Utils.Get<int>(data, "auto_id");
        }

        if (data.ContainsKey("group_id"))
        {
            GroupId = Utils.Get<int>(data, "group_id");
        }

        if (data.ContainsKey("quest_id"))
        {
            QuestId = Utils.Get<int>(data, "quest_id");
        }

        if (data.ContainsKey("Type"))
        {
            Type = Utils.Get<int>(data, "Type");
        }

        // Checked after the capitalised Type key, so when a dictionary carries both, the lowercase
        // value is the one kept.
        if (data.ContainsKey("type"))
        {
            Type = Utils.Get<int>(data, "type");
        }

        if (data.ContainsKey("target"))
        {
            Target = Utils.Get<int>(data, "target");
        }

        if (data.ContainsKey("quantity"))
        {
            Quantity = Utils.Get<int>(data, "quantity");
        }

        if (data.ContainsKey("suite_common_id"))
        {
            SuiteCommonId = Utils.Get<int>(data, "suite_common_id");
        }

        if (data.ContainsKey("next_quest_id"))
        {
            NextQuestId = Utils.Get<int>(data, "next_quest_id");
        }

        if (data.ContainsKey("asset"))
        {
            Asset = Utils.Get<string>(data, "asset");
        }

        if (data.ContainsKey("isReceived"))
        {
            IsReceived = Utils.Get<bool>(data, "isReceived");
        }

        if (data.ContainsKey("current"))
        {
            Current = Utils.Get<int>(data, "current");
        }
        if (data.ContainsKey("is_hide"))
        {
            // is_hide arrives as an integer and is turned into a bool through Utils.ToBool.
            IsHide = Utils.ToBool(Utils.Get<int>(data, "is_hide"));
        }
    }

    /// <summary>
    /// Copies every definition field plus Current and IsReceived from another instance; IsHide is
    /// not copied and keeps its current value.
    /// </summary>
    public void Parse(LifeQuestItemData data)
    {
        Id = data.Id;
        AutoId = data.AutoId;
        GroupId = data.GroupId;
        QuestId = data.QuestId;
        Type = data.Type;
        Target = data.Target;
        Quantity = data.Quantity;
        SuiteCommonId = data.SuiteCommonId;
        NextQuestId = data.NextQuestId;
        Asset = data.Asset;

        Current = data.Current;
        IsReceived = data.IsReceived;
    }
}
