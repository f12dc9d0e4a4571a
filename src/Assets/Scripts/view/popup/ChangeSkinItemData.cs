/*
 * Holds the display state for one skin cell. Setting ExpValue records the current real time, and
 * reading it returns the set value minus the seconds since then, clamped at zero and truncated,
 * e.g. 120 read 30.6 seconds later gives 89.
 */
using UnityEngine;

namespace Studio.BC
{
    
    
    public class ChangeSkinItemData
    {
        public EnumDynamicImageType ItemType;
        public int ItemID;
        public string SkinID;
        public bool IsLock;
        public bool IsInUse;
        public bool IsSelected;
        public int ExpValue
        {
            set {
                _expValue = value;
                _startTime = Time.realtimeSinceStartup;
            }
            get {
                var duration = Time.realtimeSinceStartup - _startTime;
                var remainExp = _expValue - duration;
                if (remainExp < 0) {
                    remainExp = 0;
                }
                return (int) remainExp;
            }
        }

        private int _expValue;
        private float _startTime;

        public float GetRealExpValue()
        {
            return _expValue;
        }
    }
}
