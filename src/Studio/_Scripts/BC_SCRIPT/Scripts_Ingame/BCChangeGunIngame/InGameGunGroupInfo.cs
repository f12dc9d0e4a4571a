/*
 * Holds one gun's entry for the in-game gun list. ExpValue counts down in seconds from when it was
 * last set. GetRealExpValue returns the stored starting amount.
 */
using UnityEngine;

namespace Studio.BC
{
    public class InGameGunGroupInfo
    {
        public int GunID;
        public int GroupId;
        public string Name;
        public string GunAvatarID;
        public int SkillID;
        public bool IsActive;
        public bool IsInUse;

        int _expValue;
        float _startTime;
        
        public int ExpValue
        {
            get
            {
                // Example: set to 60 and read 15.4 s later gives 44 after truncation; any read
                // past 60 s gives 0.
                var lastTime = Time.realtimeSinceStartup - _startTime;
                var time = _expValue - lastTime;
                if (time < 0)
                    time = 0;

                return (int)time;
            }

            set
            {
                _expValue = value;
                _startTime = Time.realtimeSinceStartup;

            }
        }

        public int GetRealExpValue()
        {
            return _expValue;
        }
    }
}
