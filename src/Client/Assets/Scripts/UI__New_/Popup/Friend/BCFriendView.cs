/*
 * Shows one of three friend lists in a DynamicScroller, with this view as the scroller's delegate.
 * SetData stores the FriendData and reopens the last chosen tab. The friend tab draws the lists
 * already held in that data. The request and search tabs first ask the server and merge the answer
 * into the same FriendData through OnListResponse. ShowList then copies the tab's list into _cells
 * and reloads the scroller, which reads _cells through GetCellCount, GetCellSize and GetCellView.
 * The bulk buttons, and every cell action except chat, end in Reload, which goes through
 * BCGameController.Api.ShowFriend instead of redrawing here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    // The friend list of FRIEND_GET_FRIEND_LIST and its tabs: friends (send/receive all gifts), requests (accept/deny all) and
    // search (recommended players, search by nick or id); a cell button runs its friend action, then the list reloads.
    public class BCFriendView : FriendView, IDynamicScrollerDelegate
    {
        public DynamicScroller Scroller;
        public BCFriendCellView PrefabCell;
        public Text txtFriendCount;
        public Button btnClose;
        public List<BCTabView> Tabs;
        public InputField inputSearch;
        public Button btnSearch;
        public Button btnSendAll;
        public Button btnReceiveAll;
        public Button btnAcceptAll;
        public Button btnDenyAll;

        private FriendData _data;
        /// <summary>
        /// Kept across SetData calls, so a refresh reopens the tab the player was on; it stays
        /// FriendList until a tab is clicked.
        /// </summary>
        private EnumFeature _tab = EnumFeature.FriendList;
        private readonly List<FriendCellData> _cells = new List<FriendCellData>();
        private float _cellHeight;

        void Awake()
        {
            // Measured once from the prefab, before the prefab is hidden; GetCellSize returns this
            // one height for every row.
            _cellHeight = PrefabCell.GetComponent<RectTransform>().rect.size.y;
            // The prefab only serves as the template the scroller clones, so it is hidden itself.
            PrefabCell.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(btnClose, GetType().Name, OnClickClose);
            foreach (BCTabView tab in Tabs)
            {
                tab.OnClickAction = OnClickTab;
            }
            // Search sends the typed text as is, and the answer goes through OnListResponse like
            // the tab lists.
            BCUtils.AddClickListener(btnSearch, GetType().Name, () => BCGameService.Api.FriendSearch(inputSearch.text, OnListResponse));
            // Each bulk action refreshes only after the server answers, through Reload.
            BCUtils.AddClickListener(btnSendAll, GetType().Name, () => BCGameService.Api.FriendSendGiftAll(response => Reload()));
            BCUtils.AddClickListener(btnReceiveAll, GetType().Name, () => BCGameService.Api.FriendReceiveGiftAll(response => Reload()));
            BCUtils.AddClickListener(btnAcceptAll, GetType().Name, () => BCGameService.Api.FriendAcceptAllRequest(response => Reload()));
            BCUtils.AddClickListener(btnDenyAll, GetType().Name, () => BCGameService.Api.FriendDenyAllRequest(response => Reload()));
        }

        public void SetData(FriendData data)
        {
            _data = data;
            // Counts the friend list whatever tab is open; for example, 12 friends with a cap of
            // 50 give "12/50".
            txtFriendCount.text = data.ListFriend.Count + "/" + data.MaxFriend;
            // Tabs must hold a tab whose Type equals _tab; otherwise Find gives null and
            // OnClickTab fails on tab.Type.
            OnClickTab(Tabs.Find(x => x.Type == _tab));
        }

        private void OnClickTab(BCTabView tab)
        {
            _tab = tab.Type;
            foreach (BCTabView view in Tabs)
            {
                view.EnableSelected(view == tab);
            }
            // Requests and recommendations are fetched anew on each click, while the friend tab
            // draws from data already stored.
            if (_tab == EnumFeature.FriendRequest)
            {
                BCGameService.Api.FriendGetRequestList(OnListResponse);
            }
            else if (_tab == EnumFeature.FriendSearch)
            {
                BCGameService.Api.FriendGetRecommendList(OnListResponse);
            }
            else
            {
                ShowList();
            }
        }

        private void OnListResponse(Dictionary<string, object> response)
        {
            // The list drawn is picked by _tab when the answer arrives, so if the tab changed
            // while the request was pending, the newer tab's list is shown.
            _data.Parse(response);
            ShowList();
        }

        private void ShowList()
        {
            _cells.Clear();
            // The request tab takes ListRequest, the search tab ListRecommend, and any other tab
            // ListFriend.
            _cells.AddRange(_tab == EnumFeature.FriendRequest ? _data.ListRequest : _tab == EnumFeature.FriendSearch ? _data.ListRecommend : _data.ListFriend);
            // Each bulk button and the search box show only on their own tab.
            btnSendAll.gameObject.SetActive(_tab == EnumFeature.FriendList);
            btnReceiveAll.gameObject.SetActive(_tab == EnumFeature.FriendList);
            btnAcceptAll.gameObject.SetActive(_tab == EnumFeature.FriendRequest);
            btnDenyAll.gameObject.SetActive(_tab == EnumFeature.FriendRequest);
            inputSearch.gameObject.SetActive(_tab == EnumFeature.FriendSearch);
            btnSearch.gameObject.SetActive(_tab == EnumFeature.FriendSearch);
            // Makes the scroller query GetCellCount and GetCellView again over the new _cells.
            Scroller.ReloadData();
        }

        private void Reload()
        {
            BCGameController.Api.ShowFriend();
        }

        private void OnCellAction(BCFriendCellView cell, BCFriendButtonView button)
        {
            FriendCellData friend = cell.Data;
            // Every action except Chat goes to the server with Reload as its callback, so the list
            // redraws only after the answer.
            if (button.Action != EnumFriendAction.Chat)
            {
                BCGameController.Api.FriendDoAction(friend.PlayerId, friend.Nick, button.Action, Reload);
                return;
            }

            List<PrivateChatData> unread;
            // TryGetValue leaves unread null when the nick has none. The entry is removed before
            // the popup opens, so those messages are handed over once and the cell's unread mark
            // is gone on the next redraw.
            BCChatClient.Api.UnReadMessages.TryGetValue(friend.Nick, out unread);
            BCChatClient.Api.UnReadMessages.Remove(friend.Nick);
            BCViewHelper.Api.PopupNotify.Show("PrivateChatView", delegate (GameObject go)
            {
                go.GetComponent<BCPrivateChatView>().Open(friend, _data.MaxChatTab, unread);
            });
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return _cells.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            FriendCellData data = _cells[dataIndex];
            BCFriendCellView cellView = scroller.GetCellView(PrefabCell, dataIndex) as BCFriendCellView;
            // The unread mark is looked up by nick, the same key the chat branch clears.
            cellView.SetData(data, _tab, BCChatClient.Api.UnReadMessages.ContainsKey(data.Nick));
            // Set on every fetch because the scroller reuses cell views across rows.
            cellView.OnAction = OnCellAction;
            return cellView;
        }
    }
}
