/*
 * Chat picker popup that lists ChatInfo entries in a DynamicScroller, with itself as the
 * scroller's delegate. SetChatData replaces the list and reloads; the scroller then calls
 * GetCellCount, GetCellSize and GetCellView to build or reuse ChatItem cells. Clicking a cell
 * sends that chat ID through the battle data, and the popup closes only when the send callback
 * runs.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class ChatView : BaseView, IDynamicScrollerDelegate
	{
		public DynamicScroller Scroller;
		public ChatItem PrefabItem;
		private float _cellHeight;
		private int _selectedIndex;
		private List<ChatInfo> _chatItemList;
        public Button CloseButton;
        public UserInDeskInfo userInfo;
		/// <summary>
		/// Created on first access, so SetChatData and the delegate methods never see a null list.
		/// </summary>
		public List<ChatInfo> ChatItemsList
		{
			get
			{
				if (_chatItemList == null)
				{
					_chatItemList = new List<ChatInfo>();
				}
				return _chatItemList;
			}
		}

        public GameObject[] EmotionPrefabs;
        // Use this for initialization
        protected override void Awake()
		{
			base.Awake();
			// Every row uses the template's height, raised to at least 50 units; for example, a
			// 40-unit template gives 50-unit rows.
			_cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
			if (_cellHeight < 50)
				_cellHeight = 50;
			// The template stays hidden, and GetCellView turns on each cell it receives.
			PrefabItem.gameObject.SetActive(false);
			Scroller.Delegate = this;
            BCUtils.AddClickListener(CloseButton, GetType().Name, CloseButtonClick);
        }

		public void SetChatData(List<ChatInfo> chatInfoList)
		{
			ChatItemsList.Clear();
			ChatItemsList.AddRange(chatInfoList);
			Scroller.ReloadData(true);
		}
		#region IDynamicScrollerDelegate Implementation
		public int GetCellCount(DynamicScroller scroller)
		{
			return ChatItemsList.Count;
		}
		
		public float GetCellSize(DynamicScroller scroller, int dataIndex)
		{
			return _cellHeight;
		}
		
		public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
		{
			var cellView = scroller.GetCellView(PrefabItem, dataIndex) as ChatItem;
			cellView.OnClickAction = OnChatItemClick;
			cellView.gameObject.SetActive(true);
			cellView.InitChat(ChatItemsList[dataIndex]);
			cellView.ChatViewClass = this;
			return cellView;
		}
        #endregion

        private void OnChatItemClick(ChatItem item)
        {
            BCConfig.Api.GameBattleData.SendChat(delegate (System.Collections.Generic.Dictionary<string, object> data) {
                CloseButtonClick();
            },item.ChatID);
        }
        public void CloseButtonClick()
        {
            BCSound.Api.PlaySound("button3");
            Close(false);
        }
    }
}
