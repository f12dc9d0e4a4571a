/*
 * Renders one milestone cell of the daily-login track and handles a click on it. BCDailyLoginView
 * creates and places each cell, then calls SetData. SetData fills the reward icon, sizes two
 * progress lines from the day values in DailyLoginData and shows the received marker. For
 * claimable milestones it also attaches a pooled "gift_new" effect. A click goes to the owning
 * view, whose callback toggles the received marker and, on success, returns that effect to the
 * pool.
 */
using System;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;
using Studio;
using Studio.BC;

public class BCDailyLoginItem : DynamicScrollerCellView
{
    public BCItemView Item;
    public BCEventLoginLine Line;
    public BCEventLoginLine CompleteLine;
    public Text2 ItemText;

    public GameObject isReceiptGameObject;

    private DailyLoginData Data;
    private BCDailyLoginView DailyLoginView;

    /// <summary>
    /// Taken from the item view's own GameObject; if the item has no Button, clicks are never
    /// wired.
    /// </summary>
    private Button _itemButton;

    public void SetData(DailyLoginData data, BCDailyLoginView dailyLoginView)
    {
        Data = data;
        DailyLoginView = dailyLoginView;

        // The first reward sets the icon, so Reward must hold at least one entry.
        Item.SetData(originAtZero: true, itemReward: data.BaseData.Reward[0], isOriginZeroPoint: true, isBonusItem: false, isAddEffect: true);
        _itemButton = Item.GetComponent<Button>();

        if (_itemButton != null)
        {
            _itemButton.name = Item.Data.GetItemName();
            BCUtils.AddClickListener(_itemButton, GetType().Name, OnClickItem);
        }

        // With several rewards the icon becomes a chest sprite keyed by the reward count, capped
        // at 6: 3 rewards give "ruong_3", 9 give "ruong_6".
        if (data.BaseData.Reward.Count > 1)
        {
            // bonus item
            if (data.BaseData.Reward.Count < 7)
            {
                Item.SetData("ruong_" + data.BaseData.Reward.Count);
            }
            else
            {
                Item.SetData("ruong_" + 6);
            }
        }

        #region Set value line receipt
        // Line spans from this milestone to the next one: milestone day 3, next day 5 and 100 per
        // day give 200. The last milestone has NextDayReceipt 0 and gets no line.
        if (data.NextDayReceipt > 0)
        {
            int dayLength = data.NextDayReceipt - data.BaseData.MileStoneValue;
            Line.SetLineLength(dayLength * data.LineLengthPerDay);
        }
        else
        {
            Line.SetLineLength(0);
        }
        #endregion

        #region Set value line complete
        // CompleteLine shows how much of that gap the player's login count has covered, clamped to
        // the gap. With milestone 3, next 5 and 100 per day, a count of 4 gives 100, a count of 7
        // gives 200 and a count of 2 gives 0.
        if (data.DayReceiptPernalty > 0)
        {
            if (data.DayReceiptPernalty >= data.BaseData.MileStoneValue)
            {
                if (data.DayReceiptPernalty >= data.NextDayReceipt)
                {
                    int dayLength = data.NextDayReceipt - data.BaseData.MileStoneValue;
                    if (dayLength > 0)
                    {
                        CompleteLine.SetLineLength(dayLength * data.LineLengthPerDay);
                    }
                    else
                    {
                        CompleteLine.SetLineLength(0);
                    }
                }
                else // data.DayReceiptPernalty >= data.BaseData.MileStoneValue && data.DayReceiptPernalty < data.NextDayReceipt
                {
                    int dayLength = data.DayReceiptPernalty - data.BaseData.MileStoneValue;
                    if (dayLength > 0)
                    {
                        CompleteLine.SetLineLength(dayLength * data.LineLengthPerDay);
                    }
                    else // data.DayReceiptPernalty == data.BaseData.MileStoneValue
                    {
                        CompleteLine.SetLineLength(0);
                    }
                }
            }
            else // data.DayReceiptPernalty < data.BaseData.MileStoneValue
            {
                CompleteLine.SetLineLength(0);
            }
        }
        else
        {
            CompleteLine.SetLineLength(0);
        }
        #endregion

        #region set value has read gameobj
        isReceiptGameObject.SetActive(data.BaseData.Status == EnumMilestoneStatus.Received);

        #endregion

        ItemText.SetLocalize("ID_GUI_DAY_N", new string[] { data.BaseData.MileStoneValue.ToString() });

        if (Data.BaseData.Status == EnumMilestoneStatus.Active)
        {
            BCObjectPool.Api.GetEffectAsync("gift_new", (GameObject fxGo) =>
            {
                // The name is set so OnClickItem can find this effect under the item with
                // Transform.Find and push it back to the pool.
                fxGo.name = "gift_new";

                fxGo.transform.SetParent(Item.transform, false);
                fxGo.transform.localPosition = Vector3.zero;

                fxGo.SetActive(true);
            });

            Item.EnableSelected(true);
        }
    }

    public void OnClickItem()
    {
        if (DailyLoginView != null)
        {
            // The view decides between a reward popup and a direct request; the callback receives
            // whether the claim succeeded.
            DailyLoginView.OnClickItem(Data, delegate(bool isReceipt)
                {
                    isReceiptGameObject.SetActive(isReceipt);

                    if (isReceipt)
                    {
                        Item.EnableSelected(false);

                        Transform fxActive = Item.transform.Find("gift_new");
                        if (fxActive != null)
                        {
                            BCObjectPool.Api.PushEffect("gift_new", fxActive.gameObject);
                        }
                    }
                }
            );
        }
    }
}
