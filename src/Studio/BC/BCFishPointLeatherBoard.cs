/*
 * Popup that lists the event leaderboard rows in a dynamic scroller and shows the player's own
 * rank and the event's date range. SetData turns each dictionary under rank_list into a
 * LeaderboardItemData and reloads the scroller, which then pulls rows through GetCellCount,
 * GetCellSize and GetCellView. The close button hides the popup under the same name that
 * BCFishPointView uses to show it.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCFishPointLeatherBoard : MonoBehaviour, IDynamicScrollerDelegate
    {
        public Button CloseButton;

        public Text2 Rank;
        public Text2 Time;
        
        private EventData _eventData;
        public DynamicScroller Scroller;
        public BCFishPointLeatherBoardItem PrefabItem;
        private float _cellHeight;
        private List<LeaderboardItemData> _listUser;
        void Awake()
        {
            // All rows share one height, measured once from the template prefab; the template is
            // then hidden so that only scroller-created copies are visible.
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(CloseButton, GetType().Name, OnCloseButtonClick);
        }
        
        public void SetData(EventData eventData, Dictionary<string, object> dataResponse)
        {
            _eventData = eventData;
            Dictionary<string, object> myRankInfo = dataResponse.Get<Dictionary<string, object>>("myRank");
            var myRank = myRankInfo.Get<int>("rank");
            List<object> userData = dataResponse.Get<List<object>>("rank_list");
            // The list is cleared before it is refilled, so reopening the popup replaces the
            // previous rows instead of appending to them.
            ListUser.Clear();
            foreach (Dictionary<string, object> user in userData)
            {
                ListUser.Add(new LeaderboardItemData(user));
            }

            Rank.SetLocalize("ID_GUI_EVENT_FISH_POINT_USER_RANK", myRank.ToString());
            Time.SetLocalize("ID_GUI_EVENT_FISH_POINT_LEATHERBOARD_TIME",_eventData.StartDate.Date, _eventData.EndDate.Date);
            Scroller.ReloadData();
        }

        public void OnCloseButtonClick()
        {
            BCViewHelper.Api.PopupNotify.Hide("FishPointLeatherBoardView");
        }
        #region Dynamic Scroller

        public List<LeaderboardItemData> ListUser
        {
            get
            {
                if (_listUser == null)
                {
                    _listUser = new List<LeaderboardItemData>();
                }

                return _listUser;
            }
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return ListUser.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            // The cell obtained from the scroller is filled with the row at dataIndex every time
            // it is requested.
            BCFishPointLeatherBoardItem cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCFishPointLeatherBoardItem;
            cellView.SetData(ListUser[dataIndex]);

            return cellView;
        }

        #endregion
    }
}
