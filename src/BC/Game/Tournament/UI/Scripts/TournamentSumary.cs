/*
 * Shows end-of-tournament results in a dynamic scroller and handles closing the result screen.
 * SetData parses the server items against the prize config of the current tournament type, records
 * the local player's entry and reloads the scroller. Cells highlight the row whose rank matches
 * that entry. Closing runs the close callback and disconnects the battle, either from the back
 * button or from OnDisable. isQuit, set by the back button, stops OnDisable from repeating those
 * steps.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX;
using WELRALIX.DynamicScroller;
using DG.Tweening;
using System.Collections.Generic;

namespace Studio.BC
{
	public class TournamentSumary : MonoBehaviour, IDynamicScrollerDelegate
	{
		public Button BackButton;

		public Text MyselfRank;

		private Action _onCloseButtonClick;

		private TournamentSumaryData _myRankData;

		private bool isQuit;

		void Start ()
		{
			BCUtils.AddClickListener(BackButton, BCConfig.Api.GameState.ToString(), OnBackButtonClick);
		}

		private void OnDisable()
		{
			// Runs the close steps only if the back button has not already run them since the last
			// SetData.
			if (isQuit == false)
			{
                if (_onCloseButtonClick != null)
                    _onCloseButtonClick();
				
				if (BCBattleController.Api != null)
				{
					BCBattleController.Api.BattleDisconnect();
				}
			}
		}

		public void SetData(Dictionary<string, object> data, Action onCloseButtonClick = null)
		{
			// Resetting isQuit re-arms OnDisable for this set of results.
			isQuit = false;
			_onCloseButtonClick = onCloseButtonClick;

			var prizeData = BCCache.Api.DataConfig.TournamentDatas[BCTournamentController.Api.GetTournamentType()].PrizesDataList;

			var sumaryDataList = data.Get<List<object>>("items");

			ListSumaryData.Clear();
			MyselfRank.text = string.Empty;

			foreach (Dictionary<string, object> sumaryData in sumaryDataList)
			{
				var tourSumaryData = new TournamentSumaryData().Parse(sumaryData, prizeData);
				// The matching entry is parsed a second time into _myRankData, and only its Rank
				// is used. If no entry matches, MyselfRank stays empty while _myRankData keeps
				// whatever an earlier SetData stored.
				if(tourSumaryData.UserID == BCModel.Api.Player.InfoBase.PlayerId)
                {
                    
					_myRankData =  new TournamentSumaryData().Parse(sumaryData, prizeData);
					MyselfRank.text = _myRankData.Rank.ToString();
				}
				ListSumaryData.Add(tourSumaryData);
			}


			Scroller.ReloadData();
		}

		private void OnBackButtonClick()
		{
			isQuit = true;
			if (_onCloseButtonClick != null)
				_onCloseButtonClick();

			if (BCBattleController.Api != null)
			{
				BCBattleController.Api.BattleDisconnect();
			}
		}

		public DynamicScroller Scroller;
		public TournamentSumaryItemView PrefabItem;

		private float _cellHeight;
		private List<TournamentSumaryData> _listSumaryData;

		public List<TournamentSumaryData> ListSumaryData
		{
			get
			{
				if (_listSumaryData == null)
				{
					_listSumaryData = new List<TournamentSumaryData>();
				}
				
				return _listSumaryData;
			}
		}

		public int GetCellCount(DynamicScroller scroller) 
		{
			return ListSumaryData.Count;
		}
		
		public float GetCellSize(DynamicScroller scroller, int dataIndex) 
		{
			return _cellHeight;
		}
		
		public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex) 
		{
			var view = scroller.GetCellView(PrefabItem,dataIndex) as TournamentSumaryItemView;
			// Without a local entry, myRank 0 is passed, so no row is highlighted unless a row has
			// rank 0.
			if (_myRankData != null)
			{
				view.SetData(ListSumaryData[dataIndex], _myRankData.Rank);
			}
			else
			{
				view.SetData(ListSumaryData[dataIndex], 0);
			}
			
			return view;
		}

		private void Awake ()
		{
			// Unlike the prize view, this height has no minimum.
			_cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
			PrefabItem.gameObject.SetActive(false);
			Scroller.Delegate = this;
		}
		
	}
}
