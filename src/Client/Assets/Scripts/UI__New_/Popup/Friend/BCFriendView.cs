using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    // The friend list: friends and friend requests of FRIEND_GET_FRIEND_LIST; a cell button runs its friend action, then the list reloads.
    public class BCFriendView : FriendView, IDynamicScrollerDelegate
    {
        public DynamicScroller Scroller;
        public BCFriendCellView PrefabCell;
        public Text txtFriendCount;
        public Button btnClose;

        private FriendData _data;
        private readonly List<FriendCellData> _cells = new List<FriendCellData>();
        private float _cellHeight;

        void Awake()
        {
            _cellHeight = PrefabCell.GetComponent<RectTransform>().rect.size.y;
            PrefabCell.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(btnClose, GetType().Name, OnClickClose);
        }

        public void SetData(FriendData data)
        {
            _data = data;
            _cells.Clear();
            _cells.AddRange(data.ListFriend);
            _cells.AddRange(data.ListRequest);
            txtFriendCount.text = data.ListFriend.Count + "/" + data.MaxFriend;
            Scroller.ReloadData();
        }

        private void Reload()
        {
            BCGameController.Api.ShowFriend();
        }

        private void OnCellAction(BCFriendCellView cell, BCFriendButtonView button)
        {
            FriendCellData friend = cell.Data;
            if (button.Action != EnumFriendAction.Chat)
            {
                BCGameController.Api.FriendDoAction(friend.PlayerId, friend.Nick, button.Action, Reload);
                return;
            }

            List<PrivateChatData> unread;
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
            cellView.SetData(data, _data.ListRequest.Contains(data) ? EnumFeature.FriendRequest : EnumFeature.FriendList, BCChatClient.Api.UnReadMessages.ContainsKey(data.Nick));
            cellView.OnAction = OnCellAction;
            return cellView;
        }
    }
}
