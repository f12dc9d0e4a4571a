/*
 * Shows a list of challenge battles with a server clock. SetData stores the data, shows the server
 * time, starts a timer that calls OnCountDown, and reloads the scroller. The scroller then reads
 * Data.Battles through GetCellCount, GetCellSize and GetCellView. While the view is enabled, a
 * battle-entered notice marks that battle Active and reloads the list.
 */
using System;
using WELRALIX.DynamicScroller;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Studio.Timer;

public class BCChallengeView : BaseView, IDynamicScrollerDelegate
{
    public DynamicScroller Scroller;
    public BCChallengeCellView prefabCell;
    public BCChargeView Charge;
    public Text txtTime;

    private ChallengeActiveData Data;
    private TimeCounter timer;
    private float cellSize;

    private void OnEnable()
    {
        BCGameController.Api.OnNotifyEnterChallengeBattle += OnEnterBattleNotify;
    }

    private void OnDisable()
    {
        if (timer != null)
        {
            // The timer is stopped on disable, and a later SetData starts it again.
            timer.Stop();
        }

        BCGameController.Api.OnNotifyEnterChallengeBattle -= OnEnterBattleNotify;
    }

    private void Awake()
    {
        // Every cell uses this one height. A negative rect height falls back to 95.
        cellSize = prefabCell.GetComponent<RectTransform>().rect.size.y;
        if (cellSize < 0)
            cellSize = 95;
        prefabCell.gameObject.SetActive(false);
        Scroller.Delegate = this;
    }

    private void OnEnterBattleNotify(int id)
    {
        // If no battle has this id, nothing changes, but the list still reloads.
        var c = Data.Battles.Find(x => x.Id == id);
        if (c != null)
        {
            c.Status = EnumChallengeStatus.Active;
        }
        Scroller.ReloadData(true);
    }

    public void SetData(ChallengeActiveData data)
    {
        if (timer == null)
        {
            // The timer is created once and reused across SetData calls.
            timer = new TimeCounter();
        }

        Scroller.gameObject.SetActive(true);
        Data = data;
        System.DateTime time = BCUtils.GetDateTime(data.TimeServer);
        txtTime.text = BCUtils.ToDigitStr(time.Hour) + ":" + BCUtils.ToDigitStr(time.Minute) + ":" + BCUtils.ToDigitStr(time.Second);

        timer.Init(1f, OnCountDown, true);
        timer.Start();

        Scroller.ReloadData(true);
    }

    private void OnCountDown(TimerResult ts)
    {
        // The clock is the server time plus whole elapsed seconds. For example, a TimeServer of
        // 3600 with a Duration of 5.7 gives 3605.
        long time = Data.TimeServer + (int)ts.Duration;
        // A result of zero or below is held at 0 and stops the timer.
        if (time <= 0)
        {
            time = 0;
            timer.Stop();
        }

        System.DateTime date = BCUtils.GetDateTime(time);
        txtTime.text = BCUtils.ToDigitStr(date.Hour) + ":" + BCUtils.ToDigitStr(date.Minute) + ":" + BCUtils.ToDigitStr(date.Second);
    }

    #region IDynamicScrollerDelegate implementation

    public int GetCellCount(DynamicScroller scroller)
    {
        // Data must be set by SetData before the scroller asks for cells.
        return Data.Battles.Count;
    }

    public float GetCellSize(DynamicScroller scroller, int dataIndex)
    {
        return cellSize;
    }

    public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
    {
        var cellView = scroller.GetCellView(prefabCell, dataIndex) as BCChallengeCellView;
        cellView.gameObject.SetActive(true);
        cellView.SetData(Data.Battles[dataIndex]);
        return cellView;
    }
    #endregion

    public void OnClickClose()
    {
        BCChallengeController.Api.Leave();
    }

    public override void OnBackFunction()
    {
        // The base back action runs first, and then the challenge is left.
        base.OnBackFunction();
        OnClickClose();
    }
}
