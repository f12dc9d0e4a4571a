/*
 * Shows a list of weekly quests inside an event tab. BCWeeklyEventView builds one WeeklyEventData
 * per milestone and overlays progress and status from the server response. It orders the entries
 * Active, then None, then Received, and feeds them to a DynamicScroller. Each row is a
 * BCWeeklyEventItem: it formats a localized quest description, shows rewards through a nested
 * BCWeeklyRewardView and reports receive clicks back to the view. A claim updates the row in
 * place, recomputes the tab's notification marker and launches delivery effects from the visible
 * reward cells.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

public class BCWeeklyEventItem : DynamicScrollerCellView
{
    public Studio.Text2 EventDesc;
    public BCWeeklyRewardView RewardView;
    public Button ReceiveButton;
    public Studio.Text2 ReceiveText;
    public WeeklyEventData Data;
    private Action<BCWeeklyEventItem> _onClickAction;
    public void SetData(WeeklyEventData data, Action<BCWeeklyEventItem> onClickAction)
    {
        this.Data = data;
        string descKey = string.Empty;
        string[] descParams = new string[] { };
        // Quest types not matched below leave an empty key and no parameters.
        switch (data.BaseData.QuestType)
        {
            case (int)EnumWeeklyQuestType.SPECIAL_CATCH_FISH:
                // A QuestTarget of 0 selects the ..._ALL text, which gets no fish name, only
                // target, progress and target.
                if (data.BaseData.QuestTarget == 0)
                {
                    descKey = "ID_GUI_EVENT_WEEKLY_LOGIN_CATCH_FISH_ALL";
                    descParams = new string[] { data.BaseData.QuestQuantity.ToString(), data.CurrentQuantity.ToString(), data.BaseData.QuestQuantity.ToString() };
                }
                else
                {
                    // The key is built from the enum member's name, so renaming an
                    // EnumWeeklyQuestType member changes the localization key looked up.
                    descKey = "ID_GUI_EVENT_WEEKLY_LOGIN_" + (EnumWeeklyQuestType)data.BaseData.QuestType;
                    string fishName = Studio.LanguageManager.api.GetKey("ID_GUI_FISH_NAME_" + data.BaseData.QuestTarget);
                    descParams = new string[] { data.BaseData.QuestQuantity.ToString(), fishName, data.CurrentQuantity.ToString(), data.BaseData.QuestQuantity.ToString() };
                }
                break;
            case (int)EnumWeeklyQuestType.PURCHASE_CATCH_FISH:
                {
                    descKey = "ID_GUI_EVENT_WEEKLY_LOGIN_" + (EnumWeeklyQuestType)data.BaseData.QuestType;
                    // The shop entry whose ShopId equals QuestTarget supplies the LocId used for
                    // the item name key.
                    ShopItemData itemData = Studio.BC.BCCache.Api.DataConfig.Shop.Find((ShopItemData x) => { return x.ShopId == data.BaseData.QuestTarget; });
                    string itemName = Studio.LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + itemData.LocId);
                    descParams = new string[] { itemName, data.BaseData.QuestQuantity.ToString(), data.CurrentQuantity.ToString(), data.BaseData.QuestQuantity.ToString() };
                    break;
                }
            case (int)EnumWeeklyQuestType.USE_FIRE_CATCH_FISH:
                {
                    descKey = "ID_GUI_EVENT_WEEKLY_LOGIN_" + (EnumWeeklyQuestType)data.BaseData.QuestType;
                    var skillName = Studio.LanguageManager.api.GetKey("ID_ITEM_GUN_SKILL_NAME_" + data.BaseData.QuestTarget);
                    descParams = new string[] { skillName, data.BaseData.QuestQuantity.ToString(), data.CurrentQuantity.ToString(), data.BaseData.QuestQuantity.ToString() };
                    break;
                }
            case (int)EnumWeeklyQuestType.PLAY_TIMES:
                descKey = "ID_GUI_EVENT_WEEKLY_LOGIN_" + (EnumWeeklyQuestType)data.BaseData.QuestType;
                descParams = new string[] { data.BaseData.QuestQuantity.ToString(), data.CurrentQuantity.ToString(), data.BaseData.QuestQuantity.ToString() };
                break;
            case (int)EnumWeeklyQuestType.WIN_GOLD:
            case (int)EnumWeeklyQuestType.WIN_DIAMOND:
                {
                    descKey = "ID_GUI_EVENT_WEEKLY_LOGIN_" + (EnumWeeklyQuestType)data.BaseData.QuestType;
                    // QuestTarget is cast to EnumUserResourceType, and the member name forms the
                    // resource's name key.
                    var resourceName = Studio.LanguageManager.api.GetKey("ID_GUI_" + (EnumUserResourceType)data.BaseData.QuestTarget);
                    var currentQuantity = data.CurrentQuantity.ToString();
                    // Progress is shortened by integer division, dropping the remainder: 2,500,000
                    // becomes "2tr", 45,600 becomes "45k", and values below 1000 stay as they are.
                    if (data.CurrentQuantity >= 1000000)
                    {
                        currentQuantity = (data.CurrentQuantity / 1000000) + "tr";
                    }
                    else if (data.CurrentQuantity >= 1000)
                    {
                        currentQuantity = (data.CurrentQuantity / 1000) + "k";
                    }
                    string maxQuantity = data.BaseData.QuestQuantity.ToString();
                    if (data.BaseData.QuestQuantity >= 1000000)
                    {
                        maxQuantity = (data.BaseData.QuestQuantity / 1000000) + "tr";
                    }
                    else if (data.BaseData.QuestQuantity >= 1000)
                    {
                        maxQuantity = (data.BaseData.QuestQuantity / 1000) + "k";
                    }
                    // The target appears twice, once in the sentence and once in the progress
                    // count.
                    descParams = new string[] { maxQuantity, resourceName, currentQuantity, maxQuantity };
                    break;
                }
        }
        EventDesc.SetLocalize(descKey, descParams);
        RewardView.SetData(data.BaseData.Reward);
        // The button name is the key plus each parameter joined by underscores, e.g.
        // key_50k_<name>_12k_50k, so it changes as progress changes.
        string buttonName = descKey;
        if (descParams.Length > 0)
        {
            foreach (var item in descParams)
            {
                buttonName += "_" + item;
            }
        }
        ReceiveButton.name = buttonName;
        this._onClickAction = onClickAction;
        // OnClickMe forwards to the callback stored just above, so a recycled cell reports through
        // the callback from its latest SetData.
        Studio.BC.BCUtils.AddClickListener(this.ReceiveButton, this.GetType().Name, OnClickMe);
        // Only Active milestones can be claimed; None and Received rows get a disabled button.
        ReceiveButton.interactable = data.BaseData.Status == EnumMilestoneStatus.Active;
        switch (data.BaseData.Status)
        {
            case EnumMilestoneStatus.None:
                ReceiveText.SetLocalize("ID_GUI_HAVENOT_RECEIVE");
                break;
            case EnumMilestoneStatus.Active:
                ReceiveText.SetLocalize("ID_GUI_RECEIVE");
                break;
            case EnumMilestoneStatus.Received:
                ReceiveText.SetLocalize("ID_GUI_ALREADY_RECEIVE");
                break;
        }
    }
    public void OnClickMe()
    {
        _onClickAction(this);
    }
}
/// <summary>
/// Pairs a milestone definition with the player's progress toward it; Parse stores the milestone
/// and returns the same instance so it can be chained after construction.
/// </summary>
public class WeeklyEventData
{
    public EventMileStoneData BaseData;
    /// <summary>
    /// Set from the server "quantity" field; stays 0 for milestones absent from the response
    /// details.
    /// </summary>
    public int CurrentQuantity;
    public WeeklyEventData Parse(EventMileStoneData baseData)
    {
        this.BaseData = baseData;
        return this;
    }
}
/// <summary>
/// Acts as its own scroller delegate: the row count and rows come from ListEventData, and every row
/// gets the same height.
/// </summary>
public class BCWeeklyEventView : MonoBehaviour, IDynamicScrollerDelegate
{
    public DynamicScroller Scroller;
    public BCWeeklyEventItem PrefabItem;
    private Transform _rewardTransform;
    private float _cellHeight;
    private List<WeeklyEventData> _listEventData;
    /// <summary>
    /// Created on first access, so the delegate methods and SetData can use it before any data
    /// arrives.
    /// </summary>
    public List<WeeklyEventData> ListEventData
    {
        get
        {
            if (this._listEventData == null)
            {
                this._listEventData = new List<WeeklyEventData>();
            }
            return this._listEventData;
        }
    }
    private Studio.BC.BCEventTabView _eventTab;
    public int GetCellCount(DynamicScroller scroller)
    {
        return this.ListEventData.Count;
    }
    public float GetCellSize(DynamicScroller scroller, int dataIndex)
    {
        return _cellHeight;
    }
    public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
    {
        // The scroller hands back a cell made from PrefabItem for this index, and SetData refills
        // it with the entry at the same position in the sorted list.
        BCWeeklyEventItem cellView = scroller.GetCellView(this.PrefabItem, dataIndex) as BCWeeklyEventItem;
        cellView.SetData(this.ListEventData[dataIndex], OnReceiveButtonClick);
        return cellView;
    }
    void Awake()
    {
        // Every row uses the prefab's height, and the prefab is then deactivated, since rows are
        // produced from it through scroller.GetCellView.
        this._cellHeight = this.PrefabItem.GetComponent<RectTransform>().rect.size.y;
        this.PrefabItem.gameObject.SetActive(false);
        Scroller.Delegate = this;
    }
    /// <summary>
    /// Rebuilds the list in three passes. It creates one entry per milestone, then applies progress
    /// and status from each "details" record matched by eventDetailId. Finally it regroups the
    /// entries, Active first, None next and Received last, keeping the original order within each
    /// group. Entries with any other status are left out by the regrouping.
    /// </summary>
    public void SetData(EventData eventData, Dictionary<string, object> dataResponse, Studio.BC.BCEventTabView eventTab, Transform rewardTransform)
    {
        var details = Studio.Utils.Get<List<object>>(dataResponse, "details");
        this._rewardTransform = rewardTransform;
        this._eventTab = eventTab;
        ListEventData.Clear();
        for (int i = 0; i < eventData.MileStones.Count; i++)
        {
            ListEventData.Add(new WeeklyEventData().Parse(eventData.MileStones[i]));
        }
        foreach (Dictionary<string, object> item in details)
        {
            int detailId = Studio.Utils.Get<int>(item, "eventDetailId");
            int quantity = Studio.Utils.Get<int>(item, "quantity");
            int statusId = Studio.Utils.Get<int>(item, "status");
            WeeklyEventData eventitem = ListEventData.Find((WeeklyEventData x) => { return x.BaseData.EventDetailId == detailId; });
            eventitem.CurrentQuantity = quantity;
            eventitem.BaseData.Status = (EnumMilestoneStatus)statusId;
        }
        var status1s = new List<WeeklyEventData>();
        status1s.AddRange(ListEventData.FindAll((WeeklyEventData x) => { return x.BaseData.Status == EnumMilestoneStatus.Active; }));
        var status2s = new List<WeeklyEventData>();
        status2s.AddRange(ListEventData.FindAll((WeeklyEventData x) => { return x.BaseData.Status == EnumMilestoneStatus.None; }));
        var status3s = new List<WeeklyEventData>();
        status3s.AddRange(ListEventData.FindAll((WeeklyEventData x) => { return x.BaseData.Status == EnumMilestoneStatus.Received; }));
        ListEventData.Clear();
        ListEventData.AddRange(status1s);
        ListEventData.AddRange(status2s);
        ListEventData.AddRange(status3s);
        // ReloadData makes the scroller query the delegate methods above again for count, sizes
        // and cells.
        Scroller.ReloadData();
    }
    public void OnReceiveButtonClick(BCWeeklyEventItem item)
    {
        // Sends a claim for this row's EventDetailId; the callback below handles both the success
        // and the error code.
        Studio.BC.BCGameService.Api.ReceiveEventReward(31, item.Data.BaseData.EventDetailId, (Dictionary<string, object> dataResponse) =>
        {
            var returnCode = Studio.Utils.Get<int>(dataResponse, "ec");
            // An "ec" of 0 switches the row to Received in place without re-sorting the list;
            // otherwise the "es" string is used as a localization key for the message box.
            if (returnCode == 0)
            {
                item.ReceiveButton.interactable = false;
                item.ReceiveText.SetLocalize("ID_GUI_ALREADY_RECEIVE");
                item.Data.BaseData.Status = EnumMilestoneStatus.Received;
            }
            else
            {
                var errorStatus = Studio.Utils.Get<string>(dataResponse, "es");
                Studio.BC.BCViewHelper.Api.ShowMessageBox(Studio.LanguageManager.api.GetKey(errorStatus));
            }
            // The marker is cleared, then turned back on if any entry is still Active; the
            // activeInHierarchy check stops the scan once it shows.
            this._eventTab.NotifyGo.SetActive(false);
            foreach (WeeklyEventData itemEvent in ListEventData)
            {
                if (this._eventTab.NotifyGo.activeInHierarchy)
                {
                    break;
                }
                if (itemEvent.BaseData.Status == EnumMilestoneStatus.Active)
                {
                    this._eventTab.NotifyGo.SetActive(true);
                }
            }


            if (Studio.BC.BCGameController.Api != null && Studio.BC.BCGameController.Api.CentralView != null)
            {
                // One delivery effect is requested per currently visible reward cell of the
                // claimed row.
                foreach (var cell in item.RewardView.Scroller.ActiveCells)
                {
                    // Each pooled effect arrives asynchronously. It is parented under the reward
                    // transform from SetData and placed at its cell's position. Init then receives
                    // the cell's item data and, as the destination, the player avatar's position.
                    Studio.BC.BCObjectPool.Api.GetEffectAsync("FishItemDelivery", (goDelivery) =>
                    {
                        var itemView = cell as Studio.BC.BCItemView;
                        goDelivery.transform.SetParent(this._rewardTransform);
                        var delivery = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
                        delivery.transform.position = itemView.transform.position;
                        goDelivery.SetActive(true);
                        delivery.Init(itemView.Data, Studio.BC.BCGameController.Api.CentralView.PlayerInfo.Avatar.transform.position);
                    });
                }
            }

            // HideLoading is reached on both the success and the error path.
            Studio.BC.BCViewHelper.Api.HideLoading();
            return;
        });
    }
}
/// <summary>
/// Lists the reward items of one quest row; BCWeeklyEventItem.SetData fills it with the milestone's
/// Reward list.
/// </summary>
public class BCWeeklyRewardView : MonoBehaviour, IDynamicScrollerDelegate
{
    public DynamicScroller Scroller;
    public Studio.BC.BCItemView PrefabItem;
    private float _cellWidth;
    private List<ItemData> _listRewardData;
    public List<ItemData> ListRewardData
    {
        get
        {
            if (this._listRewardData == null)
            {
                this._listRewardData = new List<ItemData>();
            }
            return this._listRewardData;
        }
    }
    public int GetCellCount(DynamicScroller scroller)
    {
        return this.ListRewardData.Count;
    }
    public float GetCellSize(DynamicScroller scroller, int dataIndex)
    {
        return _cellWidth;
    }
    public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
    {
        var cellView = scroller.GetCellView(this.PrefabItem, dataIndex) as Studio.BC.BCItemView;
        cellView.SetData(true, ListRewardData[dataIndex], true, false, true);
        return cellView;
    }
    void Awake()
    {
        // The size stored in _cellWidth is read from the prefab rect's height (size.y), so every
        // reward cell gets the prefab's height as its size.
        this._cellWidth = this.PrefabItem.GetComponent<RectTransform>().rect.size.y;
        this.PrefabItem.gameObject.SetActive(false);
        Scroller.Delegate = this;
    }
    /// <summary>
    /// Copies the given items into this view's own list, replacing any previous ones, then reloads
    /// the scroller; later changes to the caller's list are not picked up.
    /// </summary>
    public void SetData(List<ItemData> data)
    {
        this.ListRewardData.Clear();
        this.ListRewardData.AddRange(data);
        Scroller.ReloadData();
    }
}
