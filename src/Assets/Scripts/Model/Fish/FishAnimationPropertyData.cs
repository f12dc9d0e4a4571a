/*
 * Plain record of an animation name with start and end times; nothing here fills or checks them.
 */
using Studio;
using UnityEngine;

public class FishAnimationPropertyData
{
    #region Constructor
    public FishAnimationPropertyData()
    {
        
    }
    #endregion

    #region Properties
    public string AnimName;
    public float StartTime;
    public float EndTime;
    #endregion
}
