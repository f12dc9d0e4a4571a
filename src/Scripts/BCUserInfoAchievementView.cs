/*
 * Shows the player's achievements in two modes picked by tabs. One mode is a quest list of active,
 * unreceived achievements, with claimable ones on top. The other is a trophy grid of every
 * achievement, where the player picks the title to display. SetData rebuilds Quest from deep
 * copies of the configured achievement list, merges in server progress and received ids, flags the
 * current title, then opens the first tab. OnClickTab refills FinalItems and records CurrentTab;
 * both scrollers read FinalItems through the shared delegate methods, and CurrentTab picks the
 * cell size and type. Reward and title replies update Quest, then either patch the cell in place
 * or rebuild through OnClickTab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRALIX.DynamicScroller;
using UnityEngine.UI;
using UnityEngine;

namespace Studio.BC
{
    public class BCUserInfoAchievementView : MonoBehaviour, IDynamicScrollerDelegate
    {
        /// <summary>
        /// Set by SetData so the parent view can tell whether server data has been loaded; the
        /// parent resets it when it is disabled.
        /// </summary>
        [HideInInspector] public bool IsFirstLoadData = false;
        public List<BCTabView> Tabs;
        public DynamicScroller Scroller;
        public BCUserAchievementCellView prefabQuest;
        public GameObject goListQuest;
        public GameObject goLobby;
        public DynamicScroller ScrollerLobby;
        public BCTrophyView prefabTrophy;

        /// <summary>
        /// Tab in the parent view whose QuestNotify marker is turned on while some achievement here
        /// can be claimed.
        /// </summary>
        public BCTabView TabView;
        /// <summary>
        /// World position that reward delivery effects fly toward after a reward is received.
        /// </summary>
        public Transform QuestRewardPos;

        /// <summary>
        /// Every configured achievement, each a deep copy with server state merged in by SetData;
        /// the lazy getter means Quest is never null.
        /// </summary>
        private List<AchievementItemData> _quest;
        public List<AchievementItemData> Quest
        {
            get
            {
                if (_quest == null)
                {
                    _quest = new List<AchievementItemData>();
                }
                return _quest;
            }
        }

        /// <summary>
        /// Id of the title the player displays; OnClickReceive reads 0 as no title chosen yet.
        /// </summary>
        private int _selectedAchievementTitle = 0;
        /// <summary>
        /// Rows the active scroller shows, rebuilt from Quest by OnClickTab and indexed by
        /// GetCellView, so it must match the scroller's last reload.
        /// </summary>
        private List<AchievementItemData> _finalItems;
        public List<AchievementItemData> FinalItems
        {
            get
            {
                if (_finalItems == null)
                {
                    _finalItems = new List<AchievementItemData>();
                }
                return _finalItems;
            }
        }

        /// <summary>
        /// Row heights read once from the prefabs in Awake; one height serves every row of a mode.
        /// </summary>
        private float cellSize;
        private float cellSizeTrophy;

        /// <summary>
        /// Falls back to 120 and 90 when a prefab rect reports zero height. It hides both prefabs,
        /// since they serve only as templates for recycled cells. It also makes this view the
        /// delegate of both scrollers, so each pulls count, size and cells from FinalItems.
        /// </summary>
        void Awake()
        {
            foreach (BCTabView view in Tabs)
            {
                view.OnClickAction = OnClickTab;
            }
            cellSize = prefabQuest.GetComponent<RectTransform>().rect.size.y;
            if (cellSize == 0)
            {
                cellSize = 120;
            }
            prefabQuest.gameObject.SetActive(false);
            cellSizeTrophy = prefabTrophy.GetComponent<RectTransform>().rect.size.y;
            if (cellSizeTrophy == 0)
            {
                cellSizeTrophy = 90;
            }
            prefabTrophy.gameObject.SetActive(false);
            Scroller.Delegate = this;
            ScrollerLobby.Delegate = this;
        }

        /// <summary>
        /// Tab last opened; GetCellSize and GetCellView branch on it, which lets the two scrollers
        /// share one delegate.
        /// </summary>
        EnumFeature CurrentTab;
        /// <summary>
        /// Marks only the given tab selected, then clears FinalItems and refills it for the chosen
        /// mode. The matching scroller is reloaded only after the list is filled, so it reads the
        /// new rows.
        /// </summary>
        void OnClickTab(BCTabView tab)
        {
            foreach (BCTabView view in Tabs)
            {
                view.EnableSelected(false);
            }
            tab.EnableSelected(true);
            CurrentTab = tab.Type;
            FinalItems.Clear();
            if (tab.Type == EnumFeature.ShowListAchievementQuest)
            {
                goListQuest.gameObject.SetActive(true);
                goLobby.gameObject.SetActive(false);
                // Cleared first so that the marker reflects only the claimable rows found below.
                TabView.QuestNotify.SetActive(false);
                // Only active, unreceived achievements enter the quest list. Those whose progress
                // has reached the quantity are inserted at the head, and each one turns the marker
                // back on. Example: with 5/5, 3/10, 7/7 in Quest order, FinalItems ends as 7/7,
                // 5/5, 3/10, because each insert at 0 goes before the previous one.
                List<AchievementItemData> activeCompleted = Quest.FindAll(x => { return !x.IsReceived && x.IsActive; });
                foreach (AchievementItemData quest in activeCompleted)
                {
                    if (!quest.IsReceived && quest.IsActive)
                    {
                        if (quest.Current >= quest.Quantity)
                        {
                            TabView.QuestNotify.SetActive(true);
                            FinalItems.Insert(0, quest);
                        }
                        else
                        {
                            FinalItems.Add(quest);
                        }
                    }
                }
                Scroller.ReloadData();
            }
            else
            {
                goListQuest.gameObject.SetActive(false);
                goLobby.gameObject.SetActive(true);
                // Trophy mode shows every achievement in Quest order, whatever its state.
                FinalItems.AddRange(Quest);
                ScrollerLobby.ReloadData();
            }
        }

        /// <summary>
        /// Expects "items" as a list of dictionaries, each with an "id" plus progress fields, and
        /// "ids" as the list of received achievement ids; entries whose id is not in the configured
        /// list are skipped.
        /// </summary>
        public void SetData(Dictionary<string, object> data)
        {
            IsFirstLoadData = true;
            _selectedAchievementTitle = BCModel.Api.Player.InfoBase.AchievementTitleID;
            Quest.Clear();
            // Deep copies keep progress and flag changes out of the shared config list.
            foreach (var item in BCCache.Api.DataConfig.ListAchievement)
            {
                Quest.Add(BCUtils.DeepClone(item));
            }
            List<object> items = data.Get<List<object>>("items", true);
            // The current title comes from the player model, and is flagged before the server
            // entries are applied.
            AchievementItemData title = Quest.Find(x => x.Id == _selectedAchievementTitle);
            if (title != null)
            {
                title.IsSelected = true;
            }
            if (items != null)
            {
                foreach (Dictionary<string, object> infoDic in items)
                {
                    int achiID = infoDic.Get<int>("id", true);
                    AchievementItemData quest = Quest.Find(x => x.Id == achiID);
                    if (quest != null)
                    {
                        quest.Parse(infoDic);
                        // Only achievements reported in "items" become active; those missing from
                        // it stay out of the quest list.
                        quest.IsActive = true;
                    }
                }
            }
            List<object> ids = data.Get<List<object>>("ids", true);
            if (ids != null)
            {
                foreach (object id in ids)
                {
                    AchievementItemData quest = Quest.Find(x => x.Id == id.ToInt());
                    if (quest != null)
                    {
                        // Received ids are applied after the progress entries, for every id found
                        // in Quest.
                        quest.IsReceived = true;
                    }
                }
            }
            // Opens the first tab after every load, whichever tab was showing, so Tabs must not be
            // empty.
            OnClickTab(Tabs[0]);
        }

        /// <summary>
        /// Reuses the Quest already loaded, with no request, and rebuilds the first tab's list.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            OnClickTab(Tabs[0]);
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return FinalItems.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            if (CurrentTab == EnumFeature.ShowListAchievementQuest)
            {
                return cellSize;
            }
            else
            {
                return cellSizeTrophy;
            }                
        }

        /// <summary>
        /// The scroller recycles cells made from the prefab. Each cell is reactivated because the
        /// prefab was hidden in Awake, and its click callback is reassigned on every reuse.
        /// </summary>
        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            if (CurrentTab == EnumFeature.ShowListAchievementQuest)
            {
                BCUserAchievementCellView cell = scroller.GetCellView(prefabQuest, dataIndex) as BCUserAchievementCellView;
                cell.gameObject.SetActive(true);
                cell.SetData(FinalItems[dataIndex]);
                cell.OnClickReceiveAction = OnClickReceive;
                return cell;
            }
            else
            {
                BCTrophyView cell = scroller.GetCellView(prefabTrophy, dataIndex) as BCTrophyView;
                cell.gameObject.SetActive(true);
                cell.SetData(FinalItems[dataIndex], false);
                cell.OnClickAction = SelectAchievement;
                return cell;
            }           
        }

        /// <summary>
        /// Sends the new title to the server and changes local flags only when the reply's "ec" is
        /// 0; choosing the title already in use sends nothing. On success it unflags the old title,
        /// stores the new id here and in the player model, and rebuilds the current tab so the
        /// cells show the change.
        /// </summary>
        public void SelectAchievement(BCTrophyView selectedItem)
        {
            if (selectedItem.Data.Id != _selectedAchievementTitle)
            {
                BCGameController.Api.SendAchievementTitle(selectedItem.Data.Id, (dataResponse) =>
                {
                    int ec = dataResponse.Get<int>("ec", true);
                    if (ec == 0)
                    {
                        AchievementItemData selectedTitle = Quest.Find(x => x.Id == _selectedAchievementTitle);
                        if (selectedTitle != null)
                        {
                            selectedTitle.IsSelected = false;
                        }
                        _selectedAchievementTitle = selectedItem.Data.Id;
                        BCModel.Api.Player.InfoBase.AchievementTitleID = _selectedAchievementTitle;
                        AchievementItemData achi = Quest.Find(x => x.Id == selectedItem.Data.Id);
                        if (achi != null)
                        {
                            achi.IsSelected = true;
                        }
                        OnClickTab(Tabs.Find(x=> x.Type == CurrentTab));
                    }
               });
            }
            else
            {
                DebugX.Log("You have selected this title already!!!");
            }
        }

        /// <summary>
        /// Sets a title without unflagging any earlier one, and does not reload the list;
        /// OnClickReceive calls it only while _selectedAchievementTitle is 0.
        /// </summary>
        void SelectedAchievementBaseOnID(int id)
        {
            BCGameController.Api.SendAchievementTitle(id, (dataResponse) =>
            {
                int ec = dataResponse.Get<int>("ec", true);
                if (ec == 0)
                {
                    _selectedAchievementTitle = id;
                    BCModel.Api.Player.InfoBase.AchievementTitleID = _selectedAchievementTitle;
                    AchievementItemData achi = Quest.Find(x => x.Id == id);
                    if (achi != null)
                    {
                        achi.IsSelected = true;
                    }
                }
            });
        }

        /// <summary>
        /// Claims the reward for the cell's achievement while a loading overlay is shown; the
        /// reply's "id" names the achievement that follows the claimed one.
        /// </summary>
        void OnClickReceive(BCUserAchievementCellView view)
        {
            BCViewHelper.Api.ShowLoading();
            BCGameService.Api.ReceiveAchievementReward(view.Data.UserAchiId, (response) =>
            {
                int oldId = view.Data.Id;
                int id = response.Get<int>("id", true);
                int groupid = response.Get<int>("group_id", true);                
                AchievementItemData achiso = Quest.Find(x => x.Id == id);
                // The claimed achievement is marked received as soon as the reply arrives,
                // whatever the reply holds.
                Quest.Find(x => x.Id == oldId).IsReceived = true;
                // The first claimed achievement becomes the title when the player has none.
                if (_selectedAchievementTitle == 0)
                {
                    SelectedAchievementBaseOnID(oldId);
                }     
                // Starts one delivery effect per visible reward item in the cell. Each effect
                // starts at its item's position, flies to QuestRewardPos and is parented to this
                // view.
                foreach (DynamicScrollerCellView cell in view.rewardView.Scroller.ActiveCells)
                {
                    BCObjectPool.Api.GetEffectAsync("FishItemDelivery", (goDelivery) =>
                    {
                        BCItemView itemView = cell as BCItemView;
                        goDelivery.transform.SetParent(transform);
                        BCSpecialFishItemDeliveryView script = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
                        script.transform.position = itemView.transform.position;
                        goDelivery.SetActive(true);
                        script.Init(itemView.Data, QuestRewardPos.transform.position);
                    });
                }
                // When the reply names a known follow-up achievement, the same cell is reused for
                // it in place and the marker is recomputed over all of Quest. Otherwise the tab is
                // rebuilt, and the claimed row drops out because received items are filtered.
                if (achiso != null)
                {
                    AchievementItemData vanish = Quest.Find(x => x.Id == oldId);
                    if (vanish != null)
                    {
                        vanish.IsReceived = true;
                    }
                    achiso.Parse(response);
                    achiso.IsActive = true;
                    view.SetData(achiso);
                    TabView.QuestNotify.SetActive(false);
                    // This scan covers all of Quest, active or not.
                    foreach (AchievementItemData itemData in Quest)
                    {
                        if (itemData.Current >= itemData.Quantity)
                        {
                            if (!itemData.IsReceived)
                            {
                                TabView.QuestNotify.SetActive(true);
                            }
                        }
                    }
                    // The open effect is parented under the receive button at its local origin.
                    BCObjectPool.Api.GetEffectAsync("gift_open", goFx =>
                    {
                        goFx.name = "gift_open";
                        goFx.transform.SetParent(view.btnReceive.gameObject.transform);
                        goFx.transform.localPosition = Vector3.zero;
                        goFx.gameObject.SetActive(true);
                    });
                }
                else
                {
                    OnClickTab(Tabs.Find(x => x.Type == CurrentTab));
                }
                // Runs in the callback after either branch, so the overlay stays up until the
                // reply is handled.
                BCViewHelper.Api.HideLoading();
            });
        }

        /// <summary>
        /// True when any achievement has reached its quantity and is not received; IsActive is not
        /// checked here.
        /// </summary>
        public bool IsHaveReward()
        {
            return Quest.Any(x => !x.IsReceived && x.Current >= x.Quantity);
        }
    }
}
