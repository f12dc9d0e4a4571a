/*
 * Hosts the event screen: a row of tabs, one per visible event, and one panel per event kind,
 * chosen by the selected tab. SetData stores the event list. When the open transition finishes,
 * OnTransitionInComplete builds or reuses tabs and reselects the last chosen tab or the first one.
 * OnClickTab hides every panel, then acts by event type. Types 31, 15 and 32 fetch details from
 * BCGameService and hand them to the weekly, first-charge or fish-point controller. Any other type
 * loads its details once and shows the generic milestone track, plus the daily-login panel for
 * event id 13. OnClickMileStone claims milestone rewards for the event last shown on that track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Studio;
using Studio.BC;

public class BCEventView : BaseView
{
    public Text2 txtEventDate;
    public RectTransform Container;
    public BCEventTabView prefabTab;
    public BCChargeView Charge;
    public RectTransform rectLight;
    public BCEventAutoDrawView DrawView;

	public GameObject btnCharge;

    public BCDailyLoginView DailyLogin; // daily login event controller
    public GameObject EventLogin; // event login panel

    public BCWeeklyEventView WeeklyEvent; // weekly event controller

    public BCFirstChargeView FirstCharge;  // first charge event controller

    public BCFishPointView FishPoint; // fish point event controller

    /// <summary>
    /// Kept between openings so the same tab is reselected the next time the view finishes its
    /// transition.
    /// </summary>
    private BCEventTabView _selectedTab;
    /// <summary>
    /// Pool of tab views; tabs left over from an earlier opening are hidden and reused rather than
    /// destroyed.
    /// </summary>
    private List<BCEventTabView> _tabs;

    private List<EventData> _eventData;
    private List<EventData> eventData
    {
        get
        {
            if (_eventData == null)
            {
                _eventData = new List<EventData>();
            }
            return _eventData;
        }
    }

    private List<BCEventTabView> tabs
    {
        get
        {
            if (_tabs == null)
            {
                _tabs = new List<BCEventTabView>();
            }
            return _tabs;
        }
    }

    /// <summary>
    /// Event shown on the generic milestone track. OnClickMileStone claims against its EventType,
    /// so OnClickTab must set it before a milestone is clicked.
    /// </summary>
    private EventData currentEvent; // event daily login current

    /// <summary>
    /// Hides the reward effect, date text, milestone track and charge button while the view opens;
    /// OnTransitionInComplete and OnClickTab show them again.
    /// </summary>
    private void OnEnable()
    {
        if (fxRecieveReward != null)
        {
            fxRecieveReward.gameObject.SetActive(false);
        }

        // hide event
        txtEventDate.gameObject.SetActive(false);
        DrawView.gameObject.SetActive(false);
        btnCharge.gameObject.SetActive(false);
    }

    public override void OnTransitionInComplete()
    {
        base.OnTransitionInComplete();
        txtEventDate.gameObject.SetActive(true);
        DrawView.gameObject.SetActive(true);
        // Hides all tabs first, then takes one inactive tab for each event that is not hidden. A
        // new tab is instantiated only when none is free. With 5 pooled tabs and 3 visible events,
        // 3 are reused and 2 stay hidden.
        foreach (var tab in tabs)
        {
            tab.gameObject.SetActive(false);
        }

        foreach (var eventData in eventData)
        {
            if (eventData.IsHide == false)
            {
                BCEventTabView tab = tabs.Find(x => !x.gameObject.activeSelf);

                if (tab == null)
                {
                    tab = Instantiate<BCEventTabView>(prefabTab);
                    tab.transform.SetParent(Container, false);
                    tabs.Add(tab);
                }

                tab.gameObject.SetActive(true);
                tab.SetData(eventData);
                tab.OnClickAction = OnClickTab;

                tab.EnableSelected(false);
            }
        }


        // Reopens the tab selected last time. Otherwise opens the first pooled tab, which is the
        // first one reused whenever any event is visible.
        if (_selectedTab != null)
        {
            OnClickTab(_selectedTab);
        }
        else
        {
            if (tabs.Count > 0)
            {
                OnClickTab(tabs[0]);
            }
        }
    }

    private void OnDisable()
    {
        // The Event notification is cleared only when no tab still shows its notify marker.
        var active = tabs.Any(x => true.Equals(x.NotifyGo.activeSelf));

        // Update ringing
        if (!active)
        {
            BCNotifyController.Api.DoneNotify(EnumNotifyType.Event);
        }
    }

    private void Awake()
    {
        // The template tab is kept hidden so only its instantiated copies appear in the row.
        prefabTab.gameObject.SetActive(false);
        DrawView.OnClickAction = OnClickMileStone;
    }

    public void SetData(List<EventData> events)
    {
        // Only stores the list; tabs are built from it on the next OnTransitionInComplete.
        eventData.Clear();
        eventData.AddRange(events);
    }

    void HideAllEvent()
	{
        WeeklyEvent.gameObject.SetActive(false);// weekly event
        DailyLogin.gameObject.SetActive(false);// daily login
        EventLogin.SetActive(false);// event login

        txtEventDate.gameObject.SetActive(false);// event date
        FirstCharge.gameObject.SetActive(false); // first charge event
        FishPoint.gameObject.SetActive(false);// event fish point
    }

    private void OnClickTab(BCEventTabView tab)
    {
        // Every panel and the reward effect are hidden before the chosen panel is shown, so only
        // this tab's content remains visible.
        HideAllEvent();

        if (fxRecieveReward != null)
        {
            fxRecieveReward.gameObject.SetActive(false);
        }

        foreach (var t in tabs)
        {
            t.EnableSelected(false);
        }

        tab.EnableSelected(true);

        btnCharge.gameObject.SetActive(false);

        var type = tab.Type;
        _selectedTab = tab;

        // Tabs map to events by type; when no event matches, the tab stays selected with every
        // panel hidden.
        EventData foundEvt = eventData.Find(x => x.EventType == type);
        if (foundEvt == null)
        {
            return;
        }

        switch (foundEvt.EventType)
        {
            // Types 31, 15 and 32 show their own panel at once. When the response arrives, each
            // passes the fetched details, the event and the tab to its controller.
            case 31: // Event Weekly
                WeeklyEvent.gameObject.SetActive(true);
                txtEventDate.gameObject.SetActive(true);
                string[] dataWeeklyEvent =
                {
                    foundEvt.StartDate.Date,
                    foundEvt.StartDate.Time,
                    foundEvt.EndDate.Date,
                    foundEvt.EndDate.Time
                };
                txtEventDate.SetLocalize("ID_GUI_EVENT_DATE_TITLE", dataWeeklyEvent);

                BCGameService.Api.GetEventDetail(31, delegate (Dictionary<string, object> response)
                    {
                        BCViewHelper.Api.HideLoading();
                        EventData weeklyEventData = eventData.Find(x => x.EventType == 31);
                        WeeklyEvent.SetData(weeklyEventData, response, tab, this.transform);
                    }
                );
                break;

            case 15: // Event First Charge

                FirstCharge.gameObject.SetActive(true);

                // Get event data
                BCGameService.Api.GetEventDetail(15, delegate (Dictionary<string, object> response)
                    {
                        BCViewHelper.Api.HideLoading();
                        EventData firstChargeData = eventData.Find(x => x.EventType == 15);
                        FirstCharge.SetData(this, firstChargeData, response, tab);
                    }
                );
                break;

            case 32: // Event Fish Point

                FishPoint.gameObject.SetActive(true);

                // Get event data
                BCGameService.Api.GetEventDetail(32, delegate (Dictionary<string, object> response)
                    {
                        BCViewHelper.Api.HideLoading();
                        EventData fishPointData = eventData.Find(x => x.EventType == 32);
                        FishPoint.SetData(fishPointData, response, tab, this);
                    }
                );
                break;

            // Other types load their details once. The first click fetches them, applies them to
            // the event and re-enters this method with the same tab, which then reaches the
            // display code below.
            default:
                // handle other events
                if (foundEvt.IsUpdatedData == false)
                {
                    BCViewHelper.Api.ShowLoading();
                    BCGameService.Api.GetEventDetail(foundEvt.EventType, delegate (Dictionary<string, object> response)
                    {
                        foundEvt.Update(response);
                        BCViewHelper.Api.HideLoading();
                        this.OnClickTab(tab);
                    });

                    return;
                }

                EventLogin.SetActive(true);

                // Stored for OnClickMileStone, which claims against this event's type and redraws
                // the track with it.
                currentEvent = foundEvt;

                string[] dataEvent =
                {
                    foundEvt.StartDate.Date,
                    foundEvt.StartDate.Time,
                    foundEvt.EndDate.Date,
                    foundEvt.EndDate.Time
                };
                txtEventDate.SetLocalize("ID_GUI_EVENT_DATE_TITLE", dataEvent);
                DrawView.SetData(foundEvt, tab);

                // The charge shortcut is offered only for event type 10.
                btnCharge.gameObject.SetActive(foundEvt.EventType == 10);

                switch (foundEvt.EventId)
                {
                    // Event id 13 also shows the daily-login panel, fed with the type 30 event and
                    // its own details request.
                    case 13:  // event login daily 
                        {
                            BCViewHelper.Api.ShowLoading();

                            DailyLogin.gameObject.SetActive(true);


                            EventData dailyData = eventData.Find(x => x.EventType == 30);
                            BCGameService.Api.GetEventDetail(30, (Dictionary<string, object> response) =>
                            {
                                BCViewHelper.Api.HideLoading();

                                DailyLogin.SetData(dailyData, response);
                            });

                            break;
                        }

                    default:
                        {
                            // Any other id shows the date text; for event id 13 it stays hidden.
                            txtEventDate.gameObject.SetActive(true);
                            break;
                        }
                }



                break;
        }
    }

    public void OnClickClose()
    {
        // Closes this view through the popup manager under the name "EventView".
        BCViewHelper.Api.Popup.Hide("EventView");
    }

    public override void OnBackFunction()
    {
        base.OnBackFunction();
        OnClickClose();
    }

    public void OnClickCharge()
    {
        // Closes the event screen before the gem purchase popup opens on the diamond tab.
        OnBackFunction(); // Close event

        // Show "Gem View"
        BCViewHelper.Api.PopupNotify.Show("GemView", delegate (GameObject go)
        {
            gemiapview gemView = go.GetComponent<gemiapview>();
            if (gemView != null)
            {
                gemView.Init(go, (int)EnumChargeUnit.Diamond, null); // show tab buygemt
            }
        });
    }

    public void OnClickMileStone(BCEventMileStoneView view)
    {
        BCViewHelper.Api.PopupNotify.Show("EventRewardView", delegate (GameObject go)
        {
            var rewardView = go.GetComponent<BCEventRewardView>();
            if (rewardView != null)
            {
                rewardView.SetData(view.Data);
                rewardView.OnClickReceiveAction = () =>
                {

                    BCViewHelper.Api.ShowLoading();
                    // When the response arrives, the milestone is marked received and the track is
                    // redrawn from currentEvent without a tab.
                    BCGameService.Api.ReceiveEventReward(currentEvent.EventType, view.Data.EventDetailId, (response) =>
                    {
                        view.Data.Status = EnumMilestoneStatus.Received;
                        DrawView.SetData(currentEvent, null);

                        #region Create Delivery
                        if (BCGameController.Api != null && BCGameController.Api.CentralView != null)
                        {
                            // Same delivery effect as the daily-login claim: one per visible
                            // reward cell, heading for the avatar.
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

                        // A single "gift_open" effect is fetched from the pool once; after that it
                        // is moved to whichever milestone was claimed last.
                        if (fxRecieveReward == null)
                        {
                            BCObjectPool.Api.GetEffectAsync("gift_open", delegate (GameObject goFx)
                            {
                                fxRecieveReward = goFx;
                                fxRecieveReward.transform.SetParent(view.transform);
                                fxRecieveReward.transform.localPosition = Vector3.zero;
                                fxRecieveReward.gameObject.SetActive(true);
                            });
                        }
                        else
                        {
                            fxRecieveReward.transform.SetParent(view.transform);
                            fxRecieveReward.transform.localPosition = Vector3.zero;
                            fxRecieveReward.gameObject.SetActive(true);
                        }

                        rewardView.OnClickClose();

                        BCViewHelper.Api.HideLoading();
                    });
                };
            }
        });
    }

    /// <summary>
    /// Shared claim effect; hidden on enable and on every tab change, and reparented onto the
    /// claimed milestone view.
    /// </summary>
    private GameObject fxRecieveReward;
}
