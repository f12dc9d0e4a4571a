/*
 * Describes one challenge in two stages: Parse fills the fixed setup (battle id, rewards, fees,
 * buy-more options, daily start and end time), then Update overwrites the live values (id, player
 * count, remaining time, status, date status) from a listing item. Id stays 0 until Update runs.
 * Parse appends to the reward and buy-more lists without clearing them, so a second call on the
 * same object doubles their entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Studio.BC;


/// <summary>
/// New, Active and End are aliases of Register, Processing and Closed, so a status of 1 compares
/// equal to both New and Register.
/// </summary>
public enum EnumChallengeStatus { Unknown = 0, Register = 1, NotRegister = 2, Processing = 3, Closed = 4, New = 1, Active = 3, End = 4 }
/// <summary>
/// Today, Tomorrow and Yesterday alias Now, Next and Close; 0, the field's default before Update,
/// has no name in this enum.
/// </summary>
public enum EnumChallengeDateStatus { Unknown = 1, Now = 2, Next = 3, Close = 4, Today = 2, Tomorrow = 3, Yesterday = 4 }
public class ChallengeData
{
    public bool IsRegisted; // registed event
    public bool IsUpdatedLeaderboard; // Da nhan data leaderBoard
    public EnumChallengeDateStatus DateStatus;

    public int Id;
    public int BattleID; // Id cua bang BcBattleType
    public int Type; // 1-ngay thuong, 2-event
    public string Trophy; // phan thuong hien thi vinh danh (eg. top1,top2,...)
    public int MaxJoinTime; // so lan tham gia toi da (eg. battle_type==2.. max_join_time=0 -> khong gioi han)
    public string LocId; // key mapping lang
    public int BattleDuration; // thoi gian thi dau (unit: minute)
    public int UserCount; // so nguoi tham gia

    /// <summary>
    /// These four are kept only to build ShowTimeStr at the end of Parse.
    /// </summary>
    int StartHour;
    int StartMinute;
    int EndHour;
    int EndMinute;

    public string ShowTimeStr; // start-end (hh:mm)

    public EnumChallengeStatus Status;

    public EnumChargeUnit RegisterFeeType;
    public int RegisterFee; // electCard / gold / item
    public int RemainTime; // Chi xai cho nhung giai dang thi dau

    private List<BuyMoreData> _buyMoreListData;
    public List<BuyMoreData> BuyMoreListData
    {
        get
        {
            if (_buyMoreListData == null)
            {
                _buyMoreListData = new List<BuyMoreData>();
            }
            return _buyMoreListData;
        }
    }

    private List<ChallengeRewardData> _rewards;
    public List<ChallengeRewardData> rewards
    {
        get
        {
            if(_rewards == null)
            {
                _rewards = new List<ChallengeRewardData>();
            }
            return _rewards;
        }
    }

    public ChallengeData()
    {

    }
    public ChallengeData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {

        BattleID = Studio.Utils.Get<int>(data, "battle_id");
        Type = Studio.Utils.Get<int>(data, "type");
        Trophy = Studio.Utils.Get<string>(data, "trophy");
        MaxJoinTime = Studio.Utils.Get<int>(data, "max_join_time");
        LocId = Studio.Utils.Get<string>(data, "loc_id");
        BattleDuration = Studio.Utils.Get<int>(data, "battle_duration");

        var list = Studio.Utils.Get<List<object>>(data, "rewards");
        if (list != null)
        {
            foreach (Dictionary<string, object> datachallenge in list)
            {
                ChallengeRewardData challenge = new ChallengeRewardData(datachallenge);
                rewards.Add(challenge);
            }
        }
        // Sorts ascending by RankFrom, so bands starting at 11, 1 and 4 end up ordered 1, 4, 11;
        // List.Sort is not stable, so bands with equal RankFrom may swap.
        rewards.Sort((ChallengeRewardData a, ChallengeRewardData b) => { return a.RankFrom.CompareTo(b.RankFrom); });
        RegisterFee = Studio.Utils.Get<int>(data, "fees");
        // The raw integer is cast without a range check, so an unknown code becomes an unnamed
        // EnumChargeUnit value.
        RegisterFeeType = (EnumChargeUnit)Studio.Utils.Get<int>(data, "fees_type");
        var receiveList = Studio.Utils.Get<List<object>>(data, "BuyMores");
        if (receiveList != null)
        {
            foreach (Dictionary<string, object> datarewards in receiveList)
            {
                BuyMoreListData.Add(new BuyMoreData().Parse(datarewards));
            }
        }
        StartHour = Studio.Utils.Get<int>(data, "start_hour");
        StartMinute = Studio.Utils.Get<int>(data, "start_minute");
        EndHour = Studio.Utils.Get<int>(data, "end_hour");
        EndMinute = Studio.Utils.Get<int>(data, "end_minute");
        // Joins start hour and start minute with ':', then '-', then end hour and end minute with
        // ':', each part formatted by BCUtils.ToDigitStr.
        ShowTimeStr = BCUtils.ToDigitStr(StartHour) + ":" + BCUtils.ToDigitStr(StartMinute) + "-" + BCUtils.ToDigitStr(EndHour) + ":" + BCUtils.ToDigitStr(EndMinute);
    }


    public void Update(Dictionary<string, object> data)
    {
        UserCount = Studio.Utils.Get<int>(data, "user_count");
        RemainTime = Studio.Utils.Get<int>(data, "remain_time");
        Status = (EnumChallengeStatus)Studio.Utils.Get<int>(data, "status");
        Id = Studio.Utils.Get<int>(data, "id");
        DateStatus = (EnumChallengeDateStatus)Studio.Utils.Get<int>(data, "date_status");
    }
}
