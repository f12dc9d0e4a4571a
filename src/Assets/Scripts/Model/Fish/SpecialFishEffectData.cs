/*
 * Holds one special fish effect read from a dictionary: an id, a name, an int value, and a
 * duration and check interval as floats.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialFishEffectData
{
    #region Constructor
    public SpecialFishEffectData()
    {
        
    }

    public SpecialFishEffectData(Dictionary<string, object> data)
    {
        Parse(data);
    }
    #endregion

    #region Properties
    public int EffectId;
    public string EffectName;
    public int EffectValue;
    public float EffectDuration;
    public float TimeBetweenCheck;
    #endregion

    #region Methods
    /// <summary>
    /// Every field is overwritten on each call; note the id comes from the plain "id" key, not an
    /// "effect_id" key.
    /// </summary>
    public void Parse(Dictionary<string, object> data)
    {
        EffectId = Utils.Get<int>(data, "id");
        EffectValue = Utils.Get<int>(data, "effect_value");
        EffectName = Utils.Get<string>(data, "name");
        TimeBetweenCheck = Utils.Get<float>(data, "time_between_check");
        EffectDuration = Utils.Get<float>(data, "effect_duration");
    }
    #endregion
}
