/*
 * Main screen of the fish point event: it shows the player's points and rank, a list of milestone
 * reward rows, and a progress bar built from one mark and one line segment per milestone. SetData
 * merges the server's per-milestone details into FishPointRewardData rows, rebuilds the progress
 * bar from the ParameterMark and ParameterLine templates, and reloads the scroller. Rows send
 * their receive clicks back to OnReceiveButtonClick, which claims the reward, updates the row and
 * the list, plays effects and recomputes the event tab's notify marker. The two board buttons open
 * the leaderboard popup and the reward-table popup.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Studio.BC
{
    public class BCFishPointView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public Text2 DescText;
        
        public Text2 MinePoint;
        public Text2 MineRank;
        
        public Button LeatherBoardButton;
        public Button RewardBoardButton;

        public Transform FirstMarkParameterContainer;
        public Transform FirstLineParameterContainer;
        public Transform OthersMarkParameterContainer;
        public Transform OthersLineParameterContainer;

        public BCFishPointParameterLine ParameterLine;
        public BCFishPointParameterMark ParameterMark;
        
        [Header("NOT REMOVE BELOW VARIABLE")]
        public long MyPoint;
        public int MyRank;
        private EventData _eventData;
        private BCEventTabView _eventTab;
        private BCEventView _eventView;
        
        private List<FishPointRewardData> _listItemData;
        public DynamicScroller Scroller;
        public BCFishPointRewardItem PrefabItem;
        private float _cellHeight;

        void Awake()
        {
            // Awake must run before SetData: it measures the row height from the template, hides
            // the template and registers this view as the scroller's delegate.
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
        }

        public void SetData(EventData eventData, Dictionary<string, object> responseData, BCEventTabView eventTab, BCEventView eventView)
        {
            _eventData = eventData;
            _eventTab = eventTab;
            _eventView = eventView;
            List<object> details = responseData.Get<List<object>>("details");
            DescText.SetLocalize("ID_GUI_EVENT_FISH_POINT_TIME", eventData.EndDate.Time.ToString(), eventData.EndDate.Date.ToString());
            MyPoint = responseData.Get<long>("current");
            MyRank = responseData.Get<int>("myRank");
            MinePoint.SetLocalize("ID_GUI_EVENT_FISH_POINT_USER_POINT", MyPoint.ToString());
            MineRank.SetLocalize("ID_GUI_EVENT_FISH_POINT_USER_RANK", MyRank.ToString());

            BCUtils.AddClickListener(LeatherBoardButton, GetType().Name, LeatherBoardButtonOnClick);
            BCUtils.AddClickListener(RewardBoardButton, GetType().Name, RewardBoardButtonClick);
            
            ListItemData.Clear();
            // Each detail's eventDetailId is matched to a milestone in eventData.MileStones, and
            // the server status is written onto that milestone object, so the status held in
            // eventData changes too. The row count follows the details list, not MileStones.
            foreach (Dictionary<string, object> detail in details)
            {
                int eventDetailID = detail.Get<int>("eventDetailId");
                FishPointRewardData fishPointRewardData = new FishPointRewardData().Parse(eventData.MileStones.Find(x => x.EventDetailId == eventDetailID), MyPoint);
                fishPointRewardData.BaseData.Status = (EnumMilestoneStatus)detail.Get<int>("status");
                ListItemData.Add(fishPointRewardData);
            }
            // All four containers are emptied before the bar is rebuilt, so calling SetData again
            // does not stack a second set of marks and lines.
            Utils.ClearAllChild(FirstMarkParameterContainer);
            Utils.ClearAllChild(FirstLineParameterContainer);
            Utils.ClearAllChild(OthersMarkParameterContainer);
            Utils.ClearAllChild(OthersLineParameterContainer);
            // A segment is only drawn when its value exceeds the previous one, so the bar expects
            // rising values. Example with 100, 300, 600 and MyPoint 400: the 100 and 300 marks are
            // complete; the 100-300 line takes Rect's width because 400 is past its target; the
            // 300-600 line gets process 1 - 100/300 and a runner reading 400.
            for (int i = 0; i < eventData.MileStones.Count; i++) 
            {
                BCFishPointParameterMark mark = Instantiate(ParameterMark);
                BCFishPointParameterLine line = Instantiate(ParameterLine);
                mark.gameObject.SetActive(true);
                line.gameObject.SetActive(true);
                // The first milestone has no previous value, so its line gets the same value as
                // old and target, which sets only its label. Its mark and line are pinned at local
                // zero with zero width in the First containers.
                if (i == 0)
                {
                    line.transform.SetParent(FirstLineParameterContainer, false);
                    mark.transform.SetParent(FirstMarkParameterContainer, false);
                    line.SetData(eventData.MileStones[i].MileStoneValue, eventData.MileStones[i].MileStoneValue,
                        MyPoint, eventData.MileStones.Count);
                    mark.SetData(eventData.MileStones[i].MileStoneValue, eventData.MileStones[i].MileStoneValue, MyPoint);
                    var markRect = mark.GetComponent<RectTransform>();
                    markRect.localPosition = Vector3.zero;
                    markRect.sizeDelta = new Vector2(0, markRect.sizeDelta.y);

                    var lineRect = line.GetComponent<RectTransform>();
                    lineRect.localPosition = Vector3.zero;
                    lineRect.sizeDelta = new Vector2(0, lineRect.sizeDelta.y);
                }
                else 
                {
                    mark.transform.SetParent(OthersMarkParameterContainer);
                    mark.SetData(eventData.MileStones[i-1].MileStoneValue, eventData.MileStones[i].MileStoneValue, MyPoint);
                    line.transform.SetParent(OthersLineParameterContainer);
                    line.SetData(eventData.MileStones[i-1].MileStoneValue, eventData.MileStones[i].MileStoneValue,
                        MyPoint, eventData.MileStones.Count);
                }
            }
            Scroller.ReloadData();
        }

        public void LeatherBoardButtonOnClick()
        {
            // The leaderboard is fetched on every click, and the popup is shown only once the
            // service responds, then filled with that response.
            BCGameService.Api.GetTopEventLeatherBoard(_eventData.EventType, data =>
            {
                BCViewHelper.Api.PopupNotify.Show("FishPointLeatherBoardView", go =>
                {
                    go.SetActive(true);
                    BCFishPointLeatherBoard leatherBoard = go.GetComponent<BCFishPointLeatherBoard>();
                    leatherBoard.SetData(_eventData, data);
                }, true);
            });
        }

        public void RewardBoardButtonClick()
        {
            // The reward table comes from data already held by the event, with no request; when
            // that data is missing or empty, a localized error message box is shown instead.
            if (_eventData.RewardRawData != null && _eventData.RewardRawData.Count > 0)
            {
                BCViewHelper.Api.PopupNotify.Show("FishPointRewardBoardView", go =>
                {
                    BCFishPointRewardBoard rewardBoard = go.GetComponent<BCFishPointRewardBoard>();
                    rewardBoard.SetData(_eventData.RewardRawData);
                }, true);
            }
            else
            {
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
            }
        }

        public void OnReceiveButtonClick(BCFishPointRewardItem item)
        {
            BCGameService.Api.ReceiveEventReward(32, item.Data.BaseData.EventDetailId, dataResponse =>
                {
                    var code = Utils.Get<int>(dataResponse, "ec");
                    if (code == 0)
                    {
                        item.ReceiveButton.interactable = false;
                        item.ReceiveText.SetLocalize("ID_GUI_ALREADY_RECEIVE");
                        // The status is updated on the list entry, which is the same object as the
                        // row's Data, so a later GetCellView for this index shows it as received.
                        ListItemData.Find(x => x.BaseData.EventDetailId == item.Data.BaseData.EventDetailId).BaseData.Status = EnumMilestoneStatus.Received;
                        // Play effect received
                        BCObjectPool.Api.GetEffectAsync("gift_open", fxRecieveReward =>
                        {
                            // Naming the effect gift_open lets BCFishPointRewardItem.SetData find
                            // it under the button and return it to the pool when the row is filled
                            // again.
                            fxRecieveReward.name = "gift_open";
                            fxRecieveReward.transform.SetParent(item.ReceiveButton.transform);
                            fxRecieveReward.transform.localPosition = Vector3.zero;
                            fxRecieveReward.gameObject.SetActive(true);
                        });
                        // Play ani deliver 
                        if (BCGameController.Api != null && BCGameController.Api.CentralView != null)
                        {
                            // Delivery effects start from the claimed row's own reward cells in
                            // its nested scroller and are parented to the event view, not to the
                            // row.
                            foreach (DynamicScrollerCellView cell in item.Scroller.ActiveCells)
                            {
                                BCObjectPool.Api.GetEffectAsync("FishItemDelivery", (goDelivery) =>
                                {
                                    BCItemView itemView = cell as BCItemView;
                                    goDelivery.transform.SetParent(_eventView.transform);
                                    BCSpecialFishItemDeliveryView specialFishDelivery = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
                                    specialFishDelivery.transform.position = itemView.transform.position;
                                    goDelivery.SetActive(true);
                                    specialFishDelivery.Init(itemView.Data, BCGameController.Api.CentralView.PlayerInfo.Avatar.transform.position);
                                });
                            }                    
                        }
                        // The marker is cleared, then turned back on if any row is still Active,
                        // stopping at the first one found; for the statuses Received, Active, None
                        // it ends up shown and the loop breaks at the third entry.
                        _eventTab.NotifyGo.SetActive(false);
                        foreach (FishPointRewardData data in ListItemData)
                        {
                            if (_eventTab.NotifyGo.activeSelf)
                            {
                                break;
                            }

                            if (data.BaseData.Status == EnumMilestoneStatus.Active)
                            {
                                _eventTab.NotifyGo.SetActive(true);
                            }
                        }
                    }
                });
        }

        #region Dynamic Scroller

        public List<FishPointRewardData> ListItemData
        {
            get
            {
                if (_listItemData == null)
                {
                    _listItemData = new List<FishPointRewardData>();
                }

                return _listItemData;
            }
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return ListItemData.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCFishPointRewardItem cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCFishPointRewardItem;
            cellView.SetData(ListItemData[dataIndex]);
            // The receive callback is set every time a cell is handed out, so any cell the
            // scroller supplies sends its clicks to this view.
            cellView.OnClickReceiveAction = OnReceiveButtonClick;
            return cellView;
        }

        #endregion
    }
}
