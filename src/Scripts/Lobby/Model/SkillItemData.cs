/*
 * Holds several lobby data records read from key/value dictionaries: skill items layered on
 * ItemData, in-game skill slots that can nest further slots, broadcast messages, equipment with a
 * countdown, and skill hints. Most Parse methods return this, so a new object can be built and
 * parsed in one expression. EquimentItem alone keeps time-dependent state: its value counts down
 * in real time from the moment it was last set.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Studio.BC
{
    public class SkillItemData : ItemData
    {
        public float AffectDuration; // thoi gian ap dung skill // giay
        public float TargetDuration; // thoi gian dam muc tieu // giay
        public int MaxCatchFish; // so ca bi hut toi da/lan
        public float TimeBetweenShoot; // ĐẠN BẮN Ở MỖI CẤP CÁCH NHAU BAO LÂU
        public int Type; // 1: inventory, 2: shop
        public SKILL_EFFECT_TYPE EffectType;
        public float EffectValue;
        public string Name;
        public int NumberItemRequire;

        public string Asset_Skill = "";
        public bool IsEffectOnBoss = false;
        public bool IsEffectOnParadeFish = false;
        public SkillItemData()
        {

        }
        public SkillItemData(Dictionary<string, object> dic)
        {
            // Lets the base ItemData read its own keys first; the lines below then add the
            // skill-specific ones.
            Parse(dic);
            // These two are read as int, so only whole seconds reach the float fields, while
            // time_between_shoot and effect_value keep their fractions.
            AffectDuration = Utils.Get<int>(dic, "affect_duration");
            TargetDuration = Utils.Get<int>(dic, "target_duration");
            MaxCatchFish = Utils.Get<int>(dic, "max_catch_fish");
            TimeBetweenShoot = Utils.Get<float>(dic, "time_between_shoot");
            Type = Utils.Get<int>(dic, "Type");
            EffectType = (SKILL_EFFECT_TYPE)Utils.Get<int>(dic, "effect_type");
            EffectValue = Utils.Get<float>(dic, "effect_value");
            Name = Utils.Get<string>(dic, "name");
            NumberItemRequire = Utils.Get<int>(dic, "number_item_require");
            Asset_Skill = Utils.Get<string>(dic, "asset_skill");

            // When a key is absent the flag keeps its false initializer; when present, its integer
            // is turned into a bool by Utils.ToBool.
            if (dic.ContainsKey("is_effect_on_boss")) IsEffectOnBoss = Utils.ToBool(Utils.Get<int>(dic, "is_effect_on_boss"));
            if (dic.ContainsKey("is_effect_on_parade")) IsEffectOnParadeFish = Utils.ToBool(Utils.Get<int>(dic, "is_effect_on_parade"));
        }
        /// <summary>
        /// Refreshes only quantity, color and id on inherited ItemData fields, leaving the skill
        /// values read by the constructor unchanged.
        /// </summary>
        public void Update(Dictionary<string, object> data)
        {
            Quantity = Utils.Get<int>(data, "quantity");
            ColorType = Utils.Get<int>(data, "color");
            Id = Utils.Get<int>(data, "id");
        }
    }
    public class IngameSkillData
    {
        public int ID;
        public int Pos;
        public string Name;
        public string PrefabName;
        public string Asset;
        public EnumIngameSkillType SkillType;
        public int SkillID;
        public List<IngameSkillData> ListSkillItems;

        public IngameSkillData()
        {

        }

        public IngameSkillData Parse(Dictionary<string, object> data)
        {
            ID = Utils.Get<int>(data, "id");
            Pos = Utils.Get<int>(data, "pos");
            Name = Utils.Get<string>(data, "name");
            PrefabName = Utils.Get<string>(data, "type");
            Asset = Utils.Get<string>(data, "asset");
            SkillType = (EnumIngameSkillType)Utils.Get<int>(data, "skill_function");
            SkillID = Utils.Get<int>(data, "skill_id");
            // A fresh list on each Parse stops a repeated call from stacking children; each entry
            // of list_skills is parsed recursively, so nesting depth follows the data.
            ListSkillItems = new List<IngameSkillData>();
            List<object> dics = Utils.Get<List<object>>(data, "list_skills");
            if (dics != null)
            {
                foreach (Dictionary<string, object> dic in dics)
                {
                    ListSkillItems.Add(new IngameSkillData().Parse(dic));
                }
            }
            return this;
        }
    }
    public class BroadcastInfo
    {
        public int Interval;
        public int Priority;
        public string Message;
        public string UrlLink;
        public BroadcastInfo()
        {

        }
        public BroadcastInfo Parse(Dictionary<string, object> dic)
        {
            Interval = Utils.Get<int>(dic, "Interval");
            Priority = Utils.Get<int>(dic, "Priority");
            Message = Utils.Get<string>(dic, "Msg");
            UrlLink = Utils.Get<string>(dic, "UrlLink");
            return this;
        }
    }
    public class EquimentItem
    {
        public int Id;
        int _expValue;
        float _startTime;
        public EquimentItem()
        {

        }

        /// <summary>
        /// Reads as the stored value minus the real seconds since it was set, clamped at 0 and
        /// truncated: set to 100 at 10 s, a read at 35.5 s gives 74 and a read at 200 s gives 0.
        /// </summary>
        public int ExpValue
        {
            get
            {
                float iValue = Time.realtimeSinceStartup - _startTime;
                var tmp = _expValue - iValue;
                if (tmp < 0)
                {
                    tmp = 0;
                }
                return (int)tmp;
            }
            set
            {
                _expValue = value;
                // realtimeSinceStartup is unaffected by Time.timeScale, so the countdown keeps
                // real time even when game time is slowed or stopped.
                _startTime = Time.realtimeSinceStartup;
            }


        }
        public EquimentItem Parse(Dictionary<string, object> data)
        {
            Id = Utils.Get<int>(data, "id");
            ExpValue = Utils.Get<int>(data, "exp_value");
            return this;
        }

        /// <summary>
        /// Returns true when the set value was 0 or less, or while at least one whole second
        /// remains; it is false only after a positive value has counted down to 0.
        /// </summary>
        public bool IsUnclock()
        {
            bool isBlock = _expValue <= 0 || ExpValue > 0;

            return isBlock;
        }
    }
    public class SkillHintData
    {
        public int id;
        public string Loc_id;
        public string Color_id;
        public SkillHintData()
        {

        }

        public SkillHintData Parse(Dictionary<string, object> data)
        {
            id = Utils.Get<int>(data, "id");
            Loc_id = Utils.Get<string>(data, "loc_id");
            Color_id = Utils.Get<string>(data, "color_id");

            return this;
        }
    }
}
