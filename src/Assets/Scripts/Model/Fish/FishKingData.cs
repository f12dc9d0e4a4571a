/*
 * Reads one king fish rule from a dictionary: the king and child fish ids, hp per child, the
 * quantity required and an appear rate, all as ints.
 */
using System.Collections.Generic;
using UnityEngine;

public class FishKingData
{
    #region Constructor
    public FishKingData()
    {
        
    }

    public FishKingData(Dictionary<string, object> data)
    {
        Parse(data);
    }
    #endregion

    #region Properties
    public int FishKingId;
    public int FishChildId;
    public int HpPerChild;
    public int QuantityRequired;
    public int AppearRate;
    #endregion

    #region Methods
    /// <summary>
    /// Every field is overwritten on each call with whatever Utils.Get returns for its key.
    /// </summary>
    public void Parse(Dictionary<string, object> data)
    {
        FishKingId = Utils.Get<int>(data, "king_fish_id");
        FishChildId = Utils.Get<int>(data, "child_id");
        HpPerChild = Utils.Get<int>(data, "hp_per_child");
        QuantityRequired = Utils.Get<int>(data, "quantity_required");
        AppearRate = Utils.Get<int>(data, "appear_rate");
    }
    #endregion
}
