/*
 * Holds one leaderboard row: rank, battle points and the player's base info, the last parsed from
 * the nested playerinfo dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using Studio.BC;

public class ChallengeLeaderboardData
{
    public int Rank;
    public int BattlePoint;

    private PlayerBaseInfo _player;
    public PlayerBaseInfo Player
    {
        get
        {
            if (_player == null) _player = new PlayerBaseInfo();
            return _player;
        }
    }

    public ChallengeLeaderboardData()
    {

    }
    public ChallengeLeaderboardData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {
        BattlePoint = Studio.Utils.Get<int>(data, "battle_point");
        Rank = Studio.Utils.Get<int>(data, "rank");
        // Player creates its PlayerBaseInfo on first use, so the nested dictionary is parsed into
        // an existing object.
        Player.Parse(Studio.Utils.Get<Dictionary<string, object>>(data, "playerinfo"));
    }
}
