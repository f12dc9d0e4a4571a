/*
 * Holds per-animation offsets for a fish: positions, scales and rotations for the freeze, slow,
 * crown and stun visuals, each read as a string and turned into a Vector3 by Utils.ToVector3.
 * Size, Gold, ColSize, ColCenter and the properties list are not filled by Parse, so they keep
 * their defaults unless set directly. FishWikiData reaches these records by FishAnimationId
 * through BCCache.Api.DataConfig.FishAnimations.
 */
using System.Collections.Generic;
using UnityEngine;

public class FishAnimationData
{
    #region Properties
    public int FishAnimationId;
    public int Size;
    public int Gold;
    /// <summary>
    /// Vector fields start at zero, so an instance made with the empty constructor reports zero
    /// offsets and scales until Parse runs.
    /// </summary>
    public Vector3 FreezeScale = Vector3.zero;
    public Vector3 FreezePos = Vector3.zero;
    public Vector3 SlowScale = Vector3.zero;
    public Vector3 SlowPos = Vector3.zero;
    private List<FishAnimationPropertyData> _properties;
    public Vector3 CrownPos = Vector3.zero;
    public Vector3 CrownRotation = Vector3.zero;
    public Vector3 CrownScale = Vector3.zero;
    public string CrownPath = string.Empty;
    public Vector3 StunPos = Vector3.zero;
    public Vector3 StunRotation = Vector3.zero;
    public Vector3 StunScale = Vector3.zero;
    public string StunPath = string.Empty;
    public Vector3 ColSize = Vector3.zero;
    public Vector3 ColCenter = Vector3.zero;
    #endregion

    #region Constructor
    public FishAnimationData()
    {
        
    }

    public FishAnimationData(Dictionary<string, object> data)
    {
        Parse(data);
    }
    #endregion

    #region Getter/Setter
    /// <summary>
    /// Lazily created on first read and reused afterwards; Parse never adds to it.
    /// </summary>
    public List<FishAnimationPropertyData> properties
    {
        get
        {
            if (_properties == null)
            {
                _properties = new List<FishAnimationPropertyData>();
            }
            return _properties;
        }
    }
    #endregion

    #region Methods
    public void Parse(Dictionary<string, object> data)
    {
        FishAnimationId = Utils.Get<int>(data, "fish_animation_id");
        // Each vector arrives as a string and is converted in a separate step, while the two path
        // strings are stored exactly as read.
        var freezeScale = Utils.Get<string>(data, "scale_freeze");
        FreezeScale = Utils.ToVector3(freezeScale);
        var freezePos = Utils.Get<string>(data, "pos_freeze");
        FreezePos = Utils.ToVector3(freezePos);
        var slowScale = Utils.Get<string>(data, "scale_slow");
        SlowScale = Utils.ToVector3(slowScale);
        var slowPos = Utils.Get<string>(data, "pos_slow");
        SlowPos = Utils.ToVector3(slowPos);
        var crownPos = Utils.Get<string>(data, "crown_pos");
        CrownPos = Utils.ToVector3(crownPos);
        var crownRotation = Utils.Get<string>(data, "crown_rotation");
        CrownRotation = Utils.ToVector3(crownRotation);
        var crownScale = Utils.Get<string>(data, "crown_scale");
        CrownScale = Utils.ToVector3(crownScale);
        CrownPath = Utils.Get<string>(data, "crown_path");
        var stunPos = Utils.Get<string>(data, "stun_pos");
        StunPos = Utils.ToVector3(stunPos);
        var stunRotation = Utils.Get<string>(data, "stun_rotation");
        StunRotation = Utils.ToVector3(stunRotation);
        var stunScale = Utils.Get<string>(data, "stun_scale");
        StunScale = Utils.ToVector3(stunScale);
        StunPath = Utils.Get<string>(data, "stun_path");
    }
    #endregion
}
