/*
 * Describes one fish kind for the wiki and for battle: assets, size, capture and multiplier
 * ranges, scales, speed and grouping, read from a dictionary by Parse. GetAnimationData links it
 * to the matching FishAnimationData in the shared data config through FishAnimationId.
 */
using System.Collections.Generic;
using Studio.BC;
using UnityEngine;

public class FishWikiData
{
    #region Properties
    public int FishKind;
    public string Asset2D;
    public string Asset3D;
    public Vector2 Size = Vector2.zero;
    public int CaptureProbability;
    public int MultipleMin;
    public int MultipleMax;
    public int Order;
    public string DescLocId;
    public bool ShowInWiki;
    public int FishAnimationId;
    public EnumFishGroupType GroupType;
    public int EffectId;
    public float Speed;
    public float BattleScale;
    public float WikiScale;
    public int MedalType;
    public float ShareTime;
    #endregion

    #region Constructor
    public FishWikiData()
    {
        
    }

    public FishWikiData(Dictionary<string, object> data)
    {
        Parse(data);
    }
    #endregion

    #region Methods
    public void Parse(Dictionary<string, object> data)
    {
        FishKind = Utils.Get<int>(data,"fish_kind");
        CaptureProbability = Utils.Get<int>(data, "capture_probability");
        MultipleMin = Utils.Get<int>(data, "multiple_min");
        MultipleMax = Utils.Get<int>(data, "multiple_max");
        DescLocId = Utils.Get<string>(data, "desc_loc_id");
        Order = Utils.Get<int>(data, "order");
        // Size is a Vector2 field, so its x and y can be set in place; width and height are read
        // as floats.
        Size.x = Utils.Get<float>(data, "width");
        Size.y = Utils.Get<float>(data, "height");
        Asset3D = Utils.Get<string>(data,"asset3d");
        Asset2D = Utils.Get<string>(data,"asset");
        // The flag arrives as an int and goes through Utils.ToBool; group_id is cast straight to
        // EnumFishGroupType with no range check.
        ShowInWiki = Utils.ToBool(Utils.Get<int>(data,"show_in_wiki"));
        GroupType = (EnumFishGroupType)Utils.Get<int>(data,"group_id");
        FishAnimationId = Utils.Get<int>(data, "fish_animation_id");
        EffectId = Utils.Get<int>(data, "effect_id");
        Speed = Utils.Get<float>(data, "speed");
        BattleScale = Utils.Get<float>(data, "battle_scale");
        WikiScale = Utils.Get<float>(data, "wiki_scale");
        MedalType = Utils.Get<int>(data, "medal_type");
        ShareTime = Utils.Get<float>(data, "share_time");
    }

    /// <summary>
    /// Looks the record up on every call with nothing cached, so FishAnimations must already hold
    /// an entry for this FishAnimationId.
    /// </summary>
    public FishAnimationData GetAnimationData()
    {
        return BCCache.Api.DataConfig.FishAnimations[FishAnimationId];
    }
    #endregion
}
