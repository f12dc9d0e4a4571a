using System.Collections.Generic;
using UnityEngine;
using Studio.BC;

/// <summary>
/// One VIP level as parsed from data, including exp bounds, description parameters and the gun it
/// unlocks.
/// </summary>
public class VipItemData
{
    /// <summary>
    /// Level
    /// </summary>
    public int Level;
    /// <summary>
    /// Vip begin exp
    /// </summary>
    public int BeginExp;
    /// <summary>
    /// Vip require next level 
    /// </summary>
    public int RequiredExpNextLevel;
    /// <summary>
    /// Desc
    /// </summary>
    public string Desc;
    /// <summary>
    /// Gun
    /// </summary>
    GunKindInfo _gun;
    /// <summary>
    /// Gem unlock
    /// </summary>
    public int GemUnlock;
    /// <summary>
    /// Loc params
    /// </summary>
    List<string> locParams;

    /// <summary>
    /// Constructor
    /// </summary>
    public VipItemData()
    { }

    /// <summary>
    /// Constructor with parse
    /// </summary>
    /// <param name="data"></param>
    public VipItemData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    /// <summary>
    /// Gun
    /// </summary>
    public GunKindInfo Gun
    {
        // Never returns null; an empty GunKindInfo is created on first read when no gun was set.
        get
        {
            if (_gun == null)
            {
                _gun = new GunKindInfo();
            }
            return _gun;
        }
        set
        {
            this._gun = value;
        }
    }

    /// <summary>
    /// Loc params
    /// </summary>
    public List<string> LocParams
    {
        // Created on first read, so the list is never null.
        get
        {
            if (this.locParams == null)
            {
                this.locParams = new List<string>();
            }
            return this.locParams;
        }
    }

    /// <summary>
    /// Parse data
    /// </summary>
    /// <param name="data"></param>
    public void Parse(Dictionary<string, object> data)
    {
        Level = Studio.Utils.Get<int>(data, "level");
        // BeginExp is read from "total_exp_require".
        BeginExp = Studio.Utils.Get<int>(data, "total_exp_require");
        RequiredExpNextLevel = Studio.Utils.Get<int>(data, "exp_next_level");
        Desc = Studio.Utils.Get<string>(data, "desc");
        List<object> locDescParam = Studio.Utils.Get<List<object>>(data, "loc_desc_params");
        if (locDescParam != null)
        {
            foreach (object item in locDescParam)
            {
                // Parse appends rather than replacing, so parsing twice duplicates entries. Items
                // that are not strings become null entries.
                LocParams.Add(item as string);
            }
        }

        List<object> gunUnlockParams = Studio.Utils.Get<List<object>>(data, "gun_unlock");
        if (gunUnlockParams != null && gunUnlockParams.Count > 0)
        {
            // Only the first gun id is used; any further entries are ignored.
            int gunId = Studio.Utils.ToInt(gunUnlockParams[0]);
            if (BCCache.Api.DataConfig.Skins.Guns.ContainsKey(gunId))
            {
                GunKindInfo gunInfo = BCCache.Api.DataConfig.Skins.Guns[gunId];
                if (gunInfo != null)
                {
                    // The config entry is deep cloned so changes to this Gun do not alter the
                    // shared config. An unknown id leaves Gun as it was.
                    Gun = BCUtils.DeepClone<GunKindInfo>(gunInfo);
                }
            }
        }
    }
}
