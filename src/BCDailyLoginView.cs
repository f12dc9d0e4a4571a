/*
 * Builds the horizontal daily-login milestone track and claims its rewards. SetData reads the
 * server response: the login count ("day_count") and the detail ids already claimed ("details").
 * From these it derives a DailyLoginData per milestone, holding the next milestone day, the login
 * count and a fixed 100 units per day, and sets each milestone's status. It then instantiates and
 * places one BCDailyLoginItem per milestone and resizes the scroll content. Items call back into
 * OnClickItem, which claims through BCGameService under event type 30 and reports success to the
 * item. Milestones with several rewards are first confirmed in a reward popup; others are claimed
 * directly.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;
using Studio;
using Studio.BC;

public class BCDailyLoginView : BaseView
{
    public BCDailyLoginItem PrefabItem;
    public Transform ItemContent;
    public RectTransform ItemRectContent;

    public Button HelpButton;

    // Dynamic
    public int CurrentReceiptID;
    /// <summary>
    /// Login day count from the response; compared with each milestone day to decide what is
    /// claimable.
    /// </summary>
    public int TotalLoginDay;

    /// <summary>
    /// Detail ids already claimed; a milestone whose EventDetailId is listed counts as received.
    /// </summary>
    public List<int> ListReceiptItemID;

    public float Linelength;
    public int FirstDay;
    public int LastDay;

    #region Init Data | Event

    private List<DailyLoginData> _loginData;
    public List<DailyLoginData> LoginData
    {
        get
        {
            if (_loginData == null)
            {
                _loginData = new List<DailyLoginData>();
            }
            return _loginData;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Hides the item container; SetData shows it again after rebuilding the items.
        ItemContent.gameObject.SetActive(false);
    }

    protected override void Awake()
    {
        base.Awake();
        BCUtils.AddClickListener(HelpButton, GetType().Name, OnHelpButtonClick);
    }

    public void SetData(EventData eventData, Dictionary<string, object> dataResponse)
    {
        // Horizontal distance per login day, used for item spacing, line lengths and content
        // width.
        Linelength = 100f;
        CurrentReceiptID = Utils.Get<int>(dataResponse, "current");
        TotalLoginDay = Utils.Get<int>(dataResponse, "day_count");
        List<object> receiptList = Utils.Get<List<object>>(dataResponse, "details");

        ListReceiptItemID = new List<int>();
        foreach (int receiptId in receiptList)
        {
            ListReceiptItemID.Add(receiptId);
        }

        // Empties the data list and removes the previous child items so a repeat call rebuilds the
        // track from scratch.
        LoginData.Clear();
        Utils.ClearAllChild(ItemContent);
        for (int i = 0; i < eventData.MileStones.Count; i++)
        {
            DailyLoginData newLoginData = new DailyLoginData().Parse(eventData.MileStones[i]);

            // Every milestone except the last gets the next milestone's day and the login count;
            // the last gets 0 for both, so its item draws no lines.
            if (i < eventData.MileStones.Count - 1)
            {
                newLoginData.NextDayReceipt = eventData.MileStones[i + 1].MileStoneValue;
                newLoginData.DayReceiptPernalty = TotalLoginDay;
            }
            else
            {
                LastDay = eventData.MileStones[i].MileStoneValue;
                newLoginData.NextDayReceipt = 0;
                newLoginData.DayReceiptPernalty = 0;
            }

            if (i == 0)
            {
                FirstDay = newLoginData.BaseData.MileStoneValue;
            }

            // Claimed ids take precedence. Otherwise milestones the login count has reached become
            // Active and the rest stay None. With day_count 4 and nothing claimed, days 1 and 3
            // are Active and day 5 is None.
            if (ListReceiptItemID != null && ListReceiptItemID.Count > 0 && ListReceiptItemID.Contains(newLoginData.BaseData.EventDetailId))
            {
                newLoginData.BaseData.Status = EnumMilestoneStatus.Received;
            }
            else if (TotalLoginDay >= newLoginData.BaseData.MileStoneValue)
            {
                newLoginData.BaseData.Status = EnumMilestoneStatus.Active;
            }
            else
            {
                newLoginData.BaseData.Status = EnumMilestoneStatus.None;
            }
            newLoginData.LineLengthPerDay = Linelength;

            LoginData.Add(newLoginData);
            BCDailyLoginItem item = Instantiate<BCDailyLoginItem>(PrefabItem, ItemContent);
            item.gameObject.SetActive(true);
            // Items sit 100 units apart per day, counted from the first milestone: with FirstDay
            // 1, day 3 lands at x 200.
            item.transform.localPosition = new Vector3(Linelength * (newLoginData.BaseData.MileStoneValue - FirstDay), 0, 0);
            item.SetData(newLoginData, this);
        }

        // resize the content to fit all items
        if (ItemRectContent.sizeDelta.x != ((LastDay - FirstDay) * Linelength - this.gameObject.GetComponent<RectTransform>().sizeDelta.x) + PrefabItem.gameObject.GetComponent<RectTransform>().sizeDelta.x)
        {
            // Width is the track span minus this view's width plus one item's width: FirstDay 1,
            // LastDay 7, view 500 and item 120 give 600 - 500 + 120 = 220. Height is fixed at 100.
            ItemRectContent.sizeDelta = new Vector2(((LastDay - FirstDay) * Linelength - this.gameObject.GetComponent<RectTransform>().sizeDelta.x) + PrefabItem.gameObject.GetComponent<RectTransform>().sizeDelta.x, 100);
        }
        // Scrolls back to the start of the track.
        ItemRectContent.anchoredPosition = new Vector2(0, 0);
        ItemContent.gameObject.SetActive(true);
        // Runs only after all items are built and the content is sized.
        OnPreloadComplete();
    }
    #endregion

    public void OnClickItem(DailyLoginData itemLoginData, Action<bool> onCompleteAction)
    {
        // Milestones with more than one reward are confirmed in an EventRewardView popup before
        // claiming; single rewards are claimed straight away.
        if (itemLoginData.BaseData.Reward.Count > 1)
        {
            BCViewHelper.Api.PopupNotify.Show("EventRewardView", delegate (GameObject go)
            {
                var rewardView = go.GetComponent<BCEventRewardView>();
                if (rewardView != null)
                {
                    rewardView.SetData(itemLoginData.BaseData);
                    rewardView.OnClickReceiveAction = () =>
                    {
                        BCViewHelper.Api.ShowLoading();
                        // Claims under event type 30. An "ec" of 0 means success; any other value
                        // shows the localized "es" message and reports false to the item.
                        BCGameService.Api.ReceiveEventReward(30, itemLoginData.BaseData.EventDetailId, (dataResponse) =>
                        {
                            int resultCode = Utils.Get<int>(dataResponse, "ec");
                            if (resultCode != 0)
                            {
                                onCompleteAction(false);
                                string msg = Utils.Get<string>(dataResponse, "es");
                                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(msg));
                            }
                            else // Nhan qua thanh cong
                            {
                                onCompleteAction(true);

                                #region Create Delivery
                                if (BCGameController.Api != null && BCGameController.Api.CentralView != null)
                                {
                                    // Spawns one FishItemDelivery effect per visible reward cell
                                    // in the popup, each starting at its cell and heading for the
                                    // player's avatar.
                                    foreach (var cell in rewardView.Scroller.ActiveCells)
                                    {
                                        BCObjectPool.Api.GetEffectAsync("FishItemDelivery", delegate (GameObject goDelivery)
                                        {
                                            var itemView = cell as BCItemView;
                                            goDelivery.transform.SetParent(this.transform);
                                            var deliveryView = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
                                            deliveryView.transform.position = itemView.transform.position;
                                            goDelivery.SetActive(true);

                                            deliveryView.Init(itemView.Data, BCGameController.Api.CentralView.PlayerInfo.Avatar.transform.position);
                                        });
                                    }
                                }
                                #endregion


                                // The popup is closed only on success, so a failed claim leaves it
                                // open.
                                rewardView.OnClickClose();
                            }
                            BCViewHelper.Api.HideLoading();
                        });
                    };
                }
            });
        }
        else
        {
            // Same claim and result handling as the popup path, without confirmation or delivery
            // effects.
            BCGameService.Api.ReceiveEventReward(30, itemLoginData.BaseData.EventDetailId, (dataResponse) =>
            {
                int resultCode = Utils.Get<int>(dataResponse, "ec");
                if (resultCode == 0) // Nhan qua thanh cong
                {
                    onCompleteAction(true);
                }
                else
                {
                    onCompleteAction(false);
                    string msg = Utils.Get<string>(dataResponse, "es");
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(msg));
                }

                BCViewHelper.Api.HideLoading();
            });
        }
    }

    public void OnHelpButtonClick()
    {
        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_EVENT_DAILY_LOGIN_HELP"));
    }
}
