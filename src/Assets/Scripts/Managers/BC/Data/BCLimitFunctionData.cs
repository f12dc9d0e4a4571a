/*
 * Holds one function-unlock rule read from a config dictionary. Parse copies the name and the
 * required player and VIP levels, and casts the integer "id" and "hidden_type" values to the type
 * and hidden-mode enums. The dictionary constructor parses straight away.
 */
using System.Collections.Generic;

namespace Studio.BC
{
    public class LimitFunctionData
    {
        public EnumLimitFunctionType Type;
        public string FunctionName;
        public int LevelUnlock;

        public int VipLeveUnlock;

        public HiddenType hiddenType;

        public LimitFunctionData()
        {

        }

        public LimitFunctionData(Dictionary<string, object> data)
        {
            Parse(data);
        }

        public void Parse(Dictionary<string, object> data)
        {
            FunctionName = Utils.Get<string>(data, "key");
            LevelUnlock = Utils.Get<int>(data, "level");
            VipLeveUnlock = Utils.Get<int>(data, "vip_level");
            Type = (EnumLimitFunctionType)Utils.Get<int>(data, "id");
            hiddenType = (HiddenType)Utils.Get<int>(data, "hidden_type");
        }
    }
}
