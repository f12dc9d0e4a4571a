/*
 * Builds the list of currently listed challenges from a server reply. Each reply item is matched
 * to a cached challenge config by battle id, and that config is refreshed with live values. Each
 * matched challenge is also marked as registered or not, using the separate ids list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class ChallengeActiveData
{
    public int Id;
    public int RemainTime;
    public long TimeServer;
    private List<ChallengeData> _battles;
    public List<ChallengeData> Battles
    {
        get
        {
            if (_battles == null) _battles = new List<ChallengeData>();
            return _battles;
        }
    }

    public ChallengeActiveData()
    {

    }
    public ChallengeActiveData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {
        Id = Studio.Utils.Get<int>(data, "id");
        RemainTime = Studio.Utils.Get<int>(data, "remaining_time");
        TimeServer = Studio.Utils.Get<long>(data, "time_server");

        var list = Studio.Utils.Get<List<object>>(data, "items");
        var ids = Studio.Utils.Get<List<object>>(data, "ids");
        List<int> registeredIds = new List<int>();
        if (ids != null)
        {
            foreach (var it in ids)
            {
                registeredIds.Add(Studio.Utils.ToInt(it));
            }
        }
        if (list != null)
        {


            foreach (Dictionary<string, object> dataEvt in list)
            {
                int shopId = Studio.Utils.Get<int>(dataEvt, "shop_id");
                // Find returns the cached object itself, so Update and the flag below change the
                // shared config entry; items with no matching battle id are dropped.
                ChallengeData evt = Studio.BC.BCCache.Api.DataConfig.Challenges.Find(x => x.BattleID == shopId);
                if (evt != null)
                {
                    evt.Update(dataEvt);
                    // This must follow Update, which sets Id from the item; before that call Id
                    // still holds its earlier value.
                    evt.IsRegisted = registeredIds.Contains(evt.Id);
                    // Battles is never cleared here, so parsing twice on one object appends a
                    // second set.
                    Battles.Add(evt);
                }
            }
        }
    }
}
