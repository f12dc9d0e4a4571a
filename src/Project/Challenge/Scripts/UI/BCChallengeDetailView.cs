/*
 * Shows one challenge in tabs: reward list, description and leaderboard. SetData stores the
 * challenge and selects the first tab. Each tab click deselects every tab, hides all three
 * subviews and then calls SetData on the chosen one, which makes that subview active again.
 */
using System;
using System.Collections.Generic;
using Studio.BC;
using UnityEngine;

public class BCChallengeDetailView : BaseView
{
    public List<BCTabView> Tabs;
    public BCChallengeRewardView Reward;
    public BCChallengeInfoView Content;
    public BCChallengeLeaderboardView Leaderboard;

    private ChallengeData Data;

    private void Awake()
    {
        foreach (var tab in Tabs)
        {
            // Every tab reports its click to OnClickTab.
            tab.OnClickAction = OnClickTab;
        }
    }

    private void OnClickTab(BCTabView tab)
    {
        foreach (var item in Tabs)
        {
            item.EnableSelected(false);
        }
        tab.EnableSelected(true);
        Hide();
        switch (tab.Type)
        {
            case EnumFeature.ChallengeReward:
                Reward.SetData(Data);
                break;
            case EnumFeature.ChallengeContent:
                Content.SetData(Data);
                break;
            case EnumFeature.ChallengeLeaderboard:
                // The leaderboard is requested only once per ChallengeData. The flag is set only
                // when the reply has items, so a reply without items leaves it unset and the next
                // click requests it again. Later clicks redraw the cached cells.
                if (!Data.IsUpdatedLeaderboard)
                {
                    BCViewHelper.Api.ShowLoading();
                    BCChallengeController.Api.CmdGetChallengeLeaderboard(Data.Id, (Dictionary<string, object> response) => 
                    {
                        var items = Studio.Utils.Get<List<object>>(response, "items");
                        if (items != null)
                        {
                            Data.IsUpdatedLeaderboard = true;
                            var data = new List<ChallengeLeaderboardData>();
                            // Each item is expected to be a dictionary that
                            // ChallengeLeaderboardData can parse.
                            foreach (Dictionary<string, object> item in items)
                            {
                                ChallengeLeaderboardData leaderboard = new ChallengeLeaderboardData(item);
                                data.Add(leaderboard);
                            }
                            Leaderboard.SetData(data);
                            BCViewHelper.Api.HideLoading();
                        }
                    });
                }
                else Leaderboard.Reload();
                break;
        }
    }

    public void SetData(ChallengeData data)
    {
        Data = data;
        // Requires at least one tab; the first tab is opened by default.
        OnClickTab(Tabs[0]);
    }

    /// <summary>
    /// Hides the three subviews, not this popup.
    /// </summary>
    private void Hide()
    {
        Reward.gameObject.SetActive(false);
        Content.gameObject.SetActive(false);
        Leaderboard.gameObject.SetActive(false);
    }

    public void OnClickClose()
    {
        BCViewHelper.Api.PopupNotify.Hide("ChallengeDetailView", false, false);
    }

    public override void OnBackFunction()
    {
        base.OnBackFunction();
        OnClickClose();
    }
}
