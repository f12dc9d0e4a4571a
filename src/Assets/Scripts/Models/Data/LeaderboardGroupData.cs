/*
 * Leaderboard models. A group holds the ranked rows plus the player's own row, and each row pairs
 * a rank and value with a PlayerBaseInfo. Lists and nested objects are created lazily so readers
 * never see null. Parse either rebuilds the group from a server dictionary or copies it from
 * another group.
 */
using System.Collections.Generic;
using Studio;
using Studio.BC;

public class LeaderboardGroupData
{
    public EnumLeaderboardType Type;
    public bool IsUpdatedData;
    List<LeaderboardItemData> _items;

    LeaderboardItemData _mine;

    public LeaderboardGroupData() { }

    public LeaderboardGroupData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public List<LeaderboardItemData> Items
    {
        get
        {
            if (_items == null)
            {
                _items = new List<LeaderboardItemData>();
            }

            return _items;
        }
    }

    public LeaderboardItemData Mine
    {
        get
        {
            if (_mine == null)
            {
                _mine = new LeaderboardItemData();
            }

            return _mine;
        }
    }

    public void Parse(Dictionary<string, object> data)
    {
        Items.Clear();
        // Rows are rebuilt from "rank_list" each time. "myRank" is applied only when present;
        // otherwise Mine keeps its previous values. Type and IsUpdatedData are not touched here.
        var listData = Utils.Get<List<object>>(data, "rank_list");
        if (listData != null)
        {
            foreach (Dictionary<string, object> tmp in listData)
            {
                var item = new LeaderboardItemData(tmp);
                Items.Add(item);
            }
        }

        if (data.ContainsKey("myRank"))
        {
            Mine.Parse(Utils.Get<Dictionary<string, object>>(data, "myRank"));
        }
    }

    public void Parse(LeaderboardGroupData data)
    {
        IsUpdatedData = data.IsUpdatedData;
        Type = data.Type;

        Items.Clear();
        // Copies list references, so both groups share the same LeaderboardItemData row objects,
        // whereas Mine is copied field by field.
        Items.AddRange(data.Items);
        Mine.Parse(data.Mine);
    }
}


public class LeaderboardItemData
{
    public int Rank;
    PlayerBaseInfo _player;
    public int Value;
    public EnumLeaderboardType Type;

    public LeaderboardItemData() { }

    public LeaderboardItemData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public PlayerBaseInfo Player
    {
        get
        {
            if (_player == null)
            {
                _player = new PlayerBaseInfo();
            }

            return _player;
        }
    }

    public void Parse(Dictionary<string, object> data)
    {
        Rank = Utils.Get<int>(data, "rank");
        // The player's fields are read from the same row dictionary as the rank and value.
        Player.Parse(data);
        Value = Utils.Get<int>(data, "value");
        Type = (EnumLeaderboardType)Utils.Get<int>(data, "Type");
    }

    public void Parse(LeaderboardItemData data)
    {
        Rank = data.Rank;
        Value = data.Value;
        Type = data.Type;

        // Only these four player fields are copied; any other PlayerBaseInfo fields keep their
        // current values.
        Player.PlayerId = data.Player.PlayerId;
        Player.Nick = data.Player.Nick;
        Player.Avatar = data.Player.Avatar;
        Player.AvatarBorder = data.Player.AvatarBorder;
    }
}
