/*
 * Defines the notification kinds and reads one notification from a dictionary, taking its type
 * and, when those keys are present, an id and a tournament type.
 */
using System.Collections.Generic;

public enum EnumNotifyType { Normal = 0, ChallengeRegSuccess = 1, ChallengeNotReg = 2, SoftMaintein = 3, HardMaintein = 4, HightOffline = 5, Fireball = 6, DailyReward = 7, FiveStar = 8, Bounty = 9, Quest = 10, Mail = 11, Event = 12, Friend = 13, Challenge = 14, Tournament = 15, PK = 16 }

public class BCNotifyData
{
    public EnumNotifyType Type; // loai thong bao
    public int Quantity = 0;
    public int ID; // ID of tournament (reg/unreg)
    public int Tournament_Type; // type of tournament (ĐĐV/COLL)
    public BCNotifyData()
    {

    }
    public BCNotifyData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {
        Type = (EnumNotifyType)Studio.Utils.Get<int>(data, "type");
        // A missing key leaves ID or Tournament_Type at its previous value, which is 0 on a fresh
        // object; Parse never sets Quantity.
        if (data.ContainsKey("id")) ID = Studio.Utils.Get<int>(data, "id");
        if (data.ContainsKey("tournament_type")) Tournament_Type = Studio.Utils.Get<int>(data, "tournament_type");
    }
}
