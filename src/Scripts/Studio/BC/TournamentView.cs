/*
 * Tournament popup. A scroller lists every tournament rank from config, and selecting one fills in
 * that rank's title, player count, fee, time window and prizes. On open it hides the floating
 * tournament indicator. Tournament notify data then decides whether the player has joined. If so,
 * the joined rank is shown, otherwise rank 1. Join and register state, player counts and server
 * time live on BCTournamentController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using WELRALIX.DynamicScroller;
namespace Studio.BC
{
	public class TournamentView : BaseView,IDynamicScrollerDelegate
	{
		public Button CloseButton;
		public Button JoinButton;
		public Text JoinTextButton;
		public Button HelpButton;
		public TournamentData CurrentTournamentData;
		public TournamentPrizeView TournamentPrizes;
		public Text TitleText;
		public Text PlayerCountText;
		public Text FeeText;
		public BCDynamicImage FeeImage;
		public Text Timer;
		/// <summary>
		/// Notify entry fetched on open. Its presence alone marks the player as joined, and it
		/// supplies the joined rank and room id.
		/// </summary>
		BCNotifyData _tournamentNotifyData;
		public DynamicScroller Scroller;
		public TournamentItemView PrefabItem;
		float cellHeight;
		int selectedIndex;
		/// <summary>
		/// Lets only the first cell the scroller builds select itself. It is never reset, so this
		/// happens once for the life of the view.
		/// </summary>
		bool isFirstSelected;
		List<TournamentData> _items;
		void Awake()
		{
			cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
			cellHeight = cellHeight < 50f ? 50f : cellHeight;
			PrefabItem.gameObject.SetActive(false);
			Scroller.Delegate = this;
			CloseButton.AddClickListener(this.GetType().Name, OnCloseButtonClick);
			HelpButton.AddClickListener(this.GetType().Name, OnHelpButtonClick);
			// The rank list is built once in Awake, not on each open.
			SetUpRankButtons();
		}
		void OnEnable(){
            
			BCViewHelper.Api.PopupNotify.Hide("TournamentFloat");
			if(BCTournamentController.Api.TournamentFloatViewController!=null){
				Destroy(BCTournamentController.Api.TournamentFloatViewController.gameObject);
			}
			_tournamentNotifyData =  BCNotifyController.Api.GetNotifyData(EnumNotifyType.Tournament);
			BCTournamentController.Api.IsJoined = _tournamentNotifyData!=null;
			if(BCTournamentController.Api.IsJoined){
				BCTournamentController.Api.CurrentJoinRank = _tournamentNotifyData.Tournament_Type;
				BCTournamentController.Api.CurrentJoinRoom = _tournamentNotifyData.ID;
				SetUpTournamentInfo(BCTournamentController.Api.CurrentJoinRank);
			}else{
				// Not joined: the join rank is set to 0 and rank 1 is shown.
				BCTournamentController.Api.CurrentJoinRank = 0;
				SetUpTournamentInfo(1);
			}
		}

		void SetUpTournamentInfo(int rankID){

			CurrentTournamentData = BCCache.Api.DataConfig.TournamentDatas[rankID];
			BCTournamentController.Api.TotalPlayer = CurrentTournamentData.UserPerMatch;
			TitleText.text = LanguageManager.api.GetKey(CurrentTournamentData.Description);
			// The live player count is only shown for the rank the player registered for. Every
			// other rank shows none.
			if(BCTournamentController.Api.IsRegistered&&BCTournamentController.Api.CurrentRegisterRank==rankID){
				SetPlayerCountText(BCTournamentController.Api.CurrentPlayer,BCTournamentController.Api.TotalPlayer);
			}else{
				SetPlayerCountText(0,BCTournamentController.Api.TotalPlayer);
			}
			// Fee currencies below 5 are shown as an amount with an icon named "h_icon_" plus the
			// currency. Otherwise FeeValue is read as a suite-common id, and that suite's first
			// item gives the fee quantity and icon.
			if(CurrentTournamentData.FeeCurrency<5){
				FeeText.text = string.Format(LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_FEE_JOIN"),Utils.ToMoneyFormat(CurrentTournamentData.FeeValue));
				FeeImage.Type = EnumDynamicImageType.Currency;
				FeeImage.SetImage ("h_icon_"+CurrentTournamentData.FeeCurrency);
			}else{
				SuiteCommonData suiteCommonData = BCCache.Api.DataConfig.SuiteCommonData[Utils.ToInt(CurrentTournamentData.FeeValue)];
				FeeText.text = string.Format(LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_FEE_JOIN"),suiteCommonData.ListItem[0].Quantity);
				FeeImage.Type = EnumDynamicImageType.ItemInventory;
				FeeImage.SetImage (suiteCommonData.ListItem[0].Asset);
			}
			var time = BCUtils.ToDigitStr(CurrentTournamentData.StartTime_hour)+":"+BCUtils.ToDigitStr(CurrentTournamentData.StartTime_minute)+" - "+BCUtils.ToDigitStr(CurrentTournamentData.EndTime_hour)+":"+BCUtils.ToDigitStr(CurrentTournamentData.EndTime_minute);
			Timer.text = time;
			TournamentPrizes.SetData(CurrentTournamentData.PrizesDataList);
			// Both times become minutes since midnight. The window includes its start but not its
			// end: for 9:00 to 21:30, server time 21:29 (1289) is inside and 21:30 (1290) is not.
			// An end earlier than the start never passes this test.
			if(CurrentTournamentData.StartTime_hour*60+CurrentTournamentData.StartTime_minute<=BCTournamentController.Api.TimeServerParsed.Hour*60+BCTournamentController.Api.TimeServerParsed.Minute&&
				BCTournamentController.Api.TimeServerParsed.Hour*60+BCTournamentController.Api.TimeServerParsed.Minute<CurrentTournamentData.EndTime_hour*60+CurrentTournamentData.EndTime_minute){
				JoinButton.interactable = true;
				// Joined is checked before registered, so it wins when both hold for this rank.
				if(BCTournamentController.Api.IsJoined&&BCTournamentController.Api.CurrentJoinRank==rankID){
					ChangeJoinButtonState(EnumTournamentJoinType.Joined);
				}else if(BCTournamentController.Api.IsRegistered&&BCTournamentController.Api.CurrentRegisterRank==rankID){
					ChangeJoinButtonState(EnumTournamentJoinType.Registed);
				}else{
					ChangeJoinButtonState(EnumTournamentJoinType.None);
				}
			}else{
				ChangeJoinButtonState(EnumTournamentJoinType.None);
				JoinButton.interactable = false;

			}

			// Only the cells the scroller has active get their highlight updated here.
			foreach(TournamentItemView cell in Scroller.ActiveCells){
				cell.UnselectMe();
				if(cell.ID==rankID){
					cell.SelectMe();
				}
			}
		}
		void SetUpRankButtons()
		{
			Items.Clear();
			Items.AddRange(BCCache.Api.DataConfig.TournamentDatas.Values);
			Scroller.gameObject.SetActive(true);
			Scroller.ReloadData(true);


		}
		/// <summary>
		/// A joined player enters the room saved from the notify data. A registered one cancels.
		/// Anyone else registers for the shown rank's type.
		/// </summary>
		public void OnJoinButtonClick(){
			if(BCTournamentController.Api.IsJoined){
				BCTournamentController.Api.CmdEnterTournament(CurrentTournamentData,BCTournamentController.Api.CurrentJoinRoom);
			}else if(BCTournamentController.Api.IsRegistered){
				BCTournamentController.Api.CancelRegisterTournament();
			}else{
				BCTournamentController.Api.RegisterTournament(CurrentTournamentData.Type);
			}
		}
		/// <summary>
		/// Each state sets the sprite, label and button name, and attaches the same
		/// OnJoinButtonClick. That handler chooses its action from controller flags, not from the
		/// label.
		/// </summary>
		public void ChangeJoinButtonState(EnumTournamentJoinType type){
			switch(type){
			case EnumTournamentJoinType.None:
				JoinButton.gameObject.GetComponent<ImageUIHelper>().SetSprite("bt_4");
				JoinTextButton.text = LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_REGISTER");
				JoinButton.name = "ID_GUI_TOURNAMENT_REGISTER";
				JoinButton.AddClickListener("TournamentJoinButton", OnJoinButtonClick);
				break;
			case EnumTournamentJoinType.Registed:
				JoinButton.gameObject.GetComponent<ImageUIHelper>().SetSprite("bt_5");
				JoinTextButton.text = LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_CANCEL_REGISTER");
				JoinButton.name = "ID_GUI_TOURNAMENT_CANCEL_REGISTER";
				JoinButton.AddClickListener("TournamentJoinButton", OnJoinButtonClick);
				break;
			case EnumTournamentJoinType.Joined:
				JoinButton.gameObject.GetComponent<ImageUIHelper>().SetSprite("bt_4");
				JoinTextButton.text = LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_JOIN");
				JoinButton.name = "ID_GUI_TOURNAMENT_JOIN";
				JoinButton.AddClickListener("TournamentJoinButton", OnJoinButtonClick);
				break;
			}
		}
		public void OnCloseButtonClick()
		{
			// Registered but not joined shows the floating indicator instead. Otherwise the
			// controller leaves and the popup hides.
			if(BCTournamentController.Api.IsRegistered&&!BCTournamentController.Api.IsJoined){
				BCTournamentController.Api.ShowTournamentFloat();
			}else{
				BCTournamentController.Api.Leave();
				BCViewHelper.Api.Popup.Hide("TournamentView");
			}
		}
		/// <summary>
		/// Only stores the count on the controller; the text changes when SetUpTournamentInfo or
		/// SetPlayerCountText next runs.
		/// </summary>
		public void UpdateCurrentPlayer(int currentPlayer){
			BCTournamentController.Api.CurrentPlayer = currentPlayer;
            
		}
		/// <summary>
		/// A count of zero or less shows the NONE text with the controller total. A positive count
		/// with totalPlayer 0 uses the controller's current and total values instead. A full room,
		/// e.g. 8 of 8, switches the button to the joined state.
		/// </summary>
		public void SetPlayerCountText(int currentPlayer,int totalPlayer=0){
            if (currentPlayer > 0)
            {
                if (totalPlayer > 0)
                {
                    PlayerCountText.text = string.Format(LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_PLAYERCOUNT"), currentPlayer, totalPlayer);
                }
                else
                {
                    PlayerCountText.text = string.Format(LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_PLAYERCOUNT"), BCTournamentController.Api.CurrentPlayer, BCTournamentController.Api.TotalPlayer);
                }
            }
            else
            {
                PlayerCountText.text = string.Format(LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_PLAYERCOUNT_NONE"), BCTournamentController.Api.TotalPlayer);
            }
			if(currentPlayer>0 && totalPlayer > 0 && currentPlayer>=totalPlayer){
				ChangeJoinButtonState(EnumTournamentJoinType.Joined);
			}
		}
		public void OnHelpButtonClick(){
			BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_HELP_INFO"));
		}
		public List<TournamentData> Items
		{
			get
			{
				if (_items == null)
				{
					_items = new List<TournamentData>();
				}
				return _items;
			}
		}

		#region IDynamicScrollerDelegate implementation
		public int GetCellCount(DynamicScroller scroller)
		{
			return Items.Count;
		}
		public float GetCellSize(DynamicScroller scroller, int dataIndex)
		{
			return cellHeight;
		}

		public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
		{
			var cellView = scroller.GetCellView(PrefabItem, dataIndex) as TournamentItemView;
			cellView.gameObject.SetActive(true);
			// The last argument marks the row whose type equals the joined rank.
			cellView.SetData(Items[dataIndex],Vector3.zero,Items[dataIndex].Type==BCTournamentController.Api.CurrentJoinRank);
		
			cellView.OnClickAction = OnChangeRank;
			if(!isFirstSelected){
				cellView.OnClickMe();
				isFirstSelected = true;
			}
			return cellView;
		}
		#endregion
		public void OnChangeRank(TournamentItemView itemData){
			SetUpTournamentInfo (itemData.ID);
		}
	}
}
