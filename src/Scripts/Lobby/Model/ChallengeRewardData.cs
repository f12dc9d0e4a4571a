/*
 * Holds the gold and medal reward for one rank band from RankFrom to RankTo; ChallengeData sorts
 * its list of these by RankFrom.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeRewardData
{
    public int RankFrom;
    public int RankTo;
    public int Gold;
    public int Medal;
    public ChallengeRewardData()
    {

    }
    public ChallengeRewardData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {
        Gold = Studio.Utils.Get<int>(data, "gold");
        Medal = Studio.Utils.Get<int>(data, "medal");
        RankFrom = Studio.Utils.Get<int>(data, "rank_from");
        RankTo = Studio.Utils.Get<int>(data, "rank_to");

    }
}
