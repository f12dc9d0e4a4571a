/*
 * Popup that lists non-battle entries in a DynamicScroller and launches the chosen mode. SetData
 * replaces the list, reloads the scroller and jumps to the first entry. GetCellView fills each
 * reused cell, shows a badge when the notify controller has data for the entry's NotifyType, and
 * routes clicks to OnClickItem. A Challenge or Tournament click first passes through the BCConfig
 * block check and then enters the matching controller, while other types do nothing.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class NonBattleView : MonoBehaviour, IDynamicScrollerDelegate
	{ 
		public Button CloseButton;
		private List<NonBattleData> _listItems;
		public List<NonBattleData> ListItem
		{
			get
			{
				if (_listItems == null)
					_listItems = new List<NonBattleData>();
				return _listItems;
			}
		}
		public DynamicScroller Scroller;
		public NonBattleItemView PrefabItem;
		private float _cellHeight;
		private int _selectedIndex = 0;
	
		private bool _isFirstSelected;
		// Use this for initialization
		void Awake()
		{
			// Row height comes from the template, raised to at least 50 units.
			_cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
			if (_cellHeight < 50)
				_cellHeight = 50;
			PrefabItem.gameObject.SetActive(false);
			Scroller.Delegate = this;
			BCUtils.AddClickListener(CloseButton, GetType().Name, OnCloseButtonClick);
		}

		public void SetData(List<NonBattleData> data)
		{
			_isFirstSelected = false;
			ListItem.Clear();
			ListItem.AddRange(data);
			Scroller.gameObject.SetActive(true);
			Scroller.ReloadData(true);
			// After each reload, the list starts again at the first entry.
			Scroller.JumpToDataIndex(0, 0.5f);
		}
	
		public void OnCloseButtonClick()
		{
			BCViewHelper.Api.Popup.Hide("NonBattleView");
		}
		
		#region IDynamicScrollerDelegate Implementation
		public int GetCellCount(DynamicScroller scroller)
		{
			return ListItem.Count;
		}
		
		public float GetCellSize(DynamicScroller scroller, int dataIndex)
		{
			return _cellHeight;
		}
		
		public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
		{
			var cellView = scroller.GetCellView(PrefabItem, dataIndex) as NonBattleItemView;
			
			cellView.SetData(ListItem[dataIndex]);
			
			cellView.OnClickAction = OnClickItem;
			// The entry's integer NotifyType is cast to EnumNotifyType, and any non-null notify
			// data turns the badge on. Reused cells have the badge switched off explicitly so an
			// earlier entry's badge does not remain.
			BCNotifyData notifyData = BCNotifyController.Api.GetNotifyData((EnumNotifyType)ListItem[dataIndex].NotifyType);
			if (notifyData != null)
			{
				
				cellView.EnableNotify(true);
			
			}
			else
				cellView.EnableNotify(false);
			
			return cellView;
		}

		
 
        private void OnClickItem(NonBattleItemView itemView)
        {

	        _selectedIndex = itemView.DataIndex;
	       
	        switch (itemView.Data.NotifyType)
	        {
				case (int) EnumNotifyType.Challenge:
	                BCConfig.Api.CheckBlockFromAllBattleAndMinigame(GAME_STATE.CHALLENGE, () =>
	                {
	                    BCChallengeController.Api.Enter(() =>
	                    {
	                        BCChallengeController.Api.CmdGetListChallenge();
	                    });
	                }, false);

	                break; 
	        	case (int) EnumNotifyType.Tournament:
	        		BCConfig.Api.CheckBlockFromAllBattleAndMinigame(GAME_STATE.TOURNAMENT, () =>
	        		{
	        			BCTournamentController.Api.Enter(() =>
	        			{
	        				// The game state becomes Tournament only after Enter completes, and
	        				// TournamentView opens only when the float view controller exists; the
	        				// opened view is stored back on the tournament controller.
	        				BCConfig.Api.GameState = GAME_STATE.TOURNAMENT;
	        				if (BCTournamentController.Api.TournamentFloatViewController != null)
	        				{
	        					BCViewHelper.Api.Popup.Show("TournamentView", (go) =>
	        					{
	        						BCTournamentController.Api.TournamentViewController = go.GetComponent<TournamentView>();
	        					});
	        				}      

	        			});
	        		}, true);
	        		break;
	        }
        }
 
		#endregion
	}
}
