/*
 * Profile popup for another player, with charm gift sending and friend actions. InitUserInfo fills
 * the texts, avatar, achievement title and border from the server dictionary, keeps the
 * list_charm_gift entries, loads every charm-type consumable into the gift scroller and sets the
 * friend buttons. The scroller uses this view as its delegate and pairs each sorted gift with the
 * server entry at the same index. Sending a gift refreshes the texts from the response, plays a
 * charm-gain effect and updates the cell. Each friend button sends a request and switches the
 * button set when the reply arrives.
 */
using System.Collections.Generic;
using System.Linq;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class OtherUserInfoView : BaseView, IDynamicScrollerDelegate
	{
		public DynamicScroller Scroller;
		public OtherUserInfoItemController PrefabItem;
		private float _cellHeight;
		private int _selectedIndex;
		public Button Closebtn;
		public Button btnAddFriend;
		public Button btnDenyFriend;
		public Button btnAcceptFriend;
		public Button btnUnFriend;
		public GameObject goDoneSentRequest;

		public int TargetUserID;

		public BCDynamicImage Avatar;
		public BCDynamicImage AchievementTitle;
		public BCDynamicImage Border;
		public Text NameText;
		public Text CharmText;
		public Text LevelText;
		public Text VIPLevelText;
		public GameObject ItemsContainer;

		/// <summary>
		/// Entries from list_charm_gift, read by index in GetCellView, so they must be set before
		/// the scroller asks for cells.
		/// </summary>
		private List<object> CharmServerList;
		private List<ConsumableItemData> _giftItemList;

		public List<ConsumableItemData> GiftItemList
		{
			get
			{
				if (_giftItemList == null)
				{
					_giftItemList = new List<ConsumableItemData>();
				}
				return _giftItemList;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			BCUtils.AddClickListener(Closebtn, GetType().Name, CloseButtonClick);
			BCUtils.AddClickListener(btnAddFriend, GetType().Name, OnClickAddFriend);
			BCUtils.AddClickListener(btnAcceptFriend, GetType().Name, OnClickAcceptFriend);
			BCUtils.AddClickListener(btnDenyFriend, GetType().Name, OnClickDenyFriend);
			BCUtils.AddClickListener(btnUnFriend, GetType().Name, OnClickUnFriend);

			// OnGiftItemClick parents charm effects to this view, and children named
			// UpdateCharmScore are destroyed here so none are left over from an earlier showing.
			foreach (Transform item in gameObject.transform)
			{
				if (item.name == "UpdateCharmScore")
				{
					Destroy(item.gameObject);
				}
			}
		}
		// Use this for initialization
		protected override void Awake()
		{
			base.Awake();
			// Row height comes from the template, raised to at least 50 units.
			_cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
			if (_cellHeight < 50)
				_cellHeight = 50;
			PrefabItem.gameObject.SetActive(false);
			Scroller.Delegate = this;
		}
		
		public void SetGiftItemsData(List<ConsumableItemData> listData)
		{
			// Sorted by ShopId in ascending order; for example, ShopIds 5, 2, 9 become rows 2, 5,
			// 9, and row i is paired with CharmServerList[i].
			List<ConsumableItemData> listSort = listData.OrderBy(go => go.ShopId).ToList();
			GiftItemList.Clear();
			GiftItemList.AddRange(listSort);
			Scroller.ReloadData(true);
		}

		#region IDynamicScrollerDelegate Implementation
		public int GetCellCount(DynamicScroller scroller)
		{
			return GiftItemList.Count;
		}

		public float GetCellSize(DynamicScroller scroller, int dataIndex)
		{
			return _cellHeight;
		}

		public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
		{
			var cellView = scroller.GetCellView(PrefabItem, dataIndex) as OtherUserInfoItemController;
			cellView.OnClickAction = OnGiftItemClick;
			cellView.gameObject.SetActive(true);
			// The gift and its server entry are matched by position only, so CharmServerList must
			// be in the same order as the sorted gifts and hold at least as many entries.
			cellView.InitGiftItem(GiftItemList[dataIndex], CharmServerList[dataIndex] as Dictionary<string, object>);
			return cellView;
		}

		private void OnGiftItemClick(OtherUserInfoItemController item)
		{
			// A missing inventory entry counts as zero owned.
			ItemData itemData = BCModel.Api.Player.Inventory.GetItem(EnumItemType.Consumable, item.ItemID);
			int itemHave = 0;
			if (itemData != null)
			{
				itemHave = itemData.Quantity;
			}

			// Sending is allowed when the player owns at least one of the item or has at least
			// GemCost gems. For example, a cost of 100 with 80 gems and none owned shows the
			// not-enough-gems message instead.
			if (item.GemCost <= BCBattleController.Api.MyselfGem() || itemHave > 0)
			{
				BCGameService.Api.SendOtherUserGift(delegate (Dictionary<string, object> dataResponse) {

					// Fields present in the response refresh the texts, and charm_add is the
					// amount the effect displays.
					UpdateBasicInfo(dataResponse);
					long charmAdd = Utils.Get<long>(dataResponse, "charm_add");
					BCObjectPool.Api.GetEffectAsync("UpdateCharmScore", delegate (GameObject effect) {

						// The effect is parented to this view and placed at the charm text;
						// OnEnable removes such effects the next time the view is shown.
						effect.transform.SetParent(transform);
						effect.transform.position = CharmText.transform.position;
						BCCharmScoreFX charmfx = effect.GetComponent<BCCharmScoreFX>();
						charmfx.Init(charmAdd,CharmText.transform.position);
					});

					// The owned count may have changed after sending, so the cell redraws its
					// count or its price.
					item.SetItemQuantity();

				},TargetUserID,item.ItemID);
			}
			else
			{
				BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_GEM_NOT_ENOUGH"));
			}
		}
		#endregion

		public void InitUserInfo(int targetID, UserInDeskInfo targetInfo, Dictionary<string, object> data)
		{
			TargetUserID = targetID;
			NameText.text = Utils.Get<string>(data, "nick");
			CharmText.text = LanguageManager.api.GetKey("ID_GUI_CHARM") + ": " + Utils.Get<int>(data, "charm");
			LevelText.text = LanguageManager.api.GetKey("ID_GUI_LEVEL") + ": " + Utils.Get<int>(data, "Level");
			VIPLevelText.text = LanguageManager.api.GetKey("ID_GUI_VIP") + ": " + Utils.Get<int>(data, "vip_level");

			// Must be set before SetGiftItemsData below, because reloading the scroller reads it
			// through GetCellView.
			CharmServerList = Utils.Get<List<object>>(data, "list_charm_gift");

			string avatarID = targetInfo.AvatarID;
			// If the avatar ID is not among the configured avatar assets, it is passed to
			// SetFacebookAvatar instead.
			Asset2dData avatar2dData = BCCache.Api.DataConfig.Asset2d[EnumDynamicImageType.Avatar].Find(x => x.Id == avatarID);
			if (avatar2dData == null)
			{
				DebugX.Log(avatarID);
				Avatar.GetComponent<BCDynamicImage>().SetFacebookAvatar(avatarID);
			}
			else
			{
				Avatar.GetComponent<BCDynamicImage>().Type = EnumDynamicImageType.Avatar;
				Avatar.GetComponent<BCDynamicImage>().SetImage(avatar2dData.Asset);
			}

			// A title ID of zero or less hides the title image, and a positive ID is looked up in
			// ListAchievement.
			int achievementTitleID = Utils.Get<int>(data, "achievement_title_id");
			if (achievementTitleID > 0)
			{
				AchievementTitle.gameObject.SetActive(true);
				AchievementTitle.SetImage(BCCache.Api.DataConfig.ListAchievement.Find(x => x.Id == achievementTitleID).Asset);
			}
			else
			{
				AchievementTitle.gameObject.SetActive(false);
			}

			Border.Type = EnumDynamicImageType.Border;
			Border.SetImage(BCCache.Api.DataConfig.Skins.GetBorderBaseOnBorderID(targetInfo.AvatarBorderID).Asset);



			// Every configured consumable with the Charm subtype is offered as a gift.
			List<ConsumableItemData> listCharmGiftData = BCCache.Api.DataConfig.ListConsumable.Values.ToList()
				.FindAll(x => x.SubType == EnumItemSubType.Charm);



			SetGiftItemsData(listCharmGiftData);

			// The integer friend_status is cast to EnumFriendStatus, and any value outside the
			// four handled cases leaves the buttons unchanged.
			EnumFriendStatus friendStatus = (EnumFriendStatus)Utils.Get<int>(data, "friend_status");
			UpdateFriendStatus(friendStatus);
		}

		public void UpdateBasicInfo(Dictionary<string, object> data)
		{
			// Only keys present in the dictionary update their text, so a partial response leaves
			// the other fields as they were.
			if (data.ContainsKey("nick"))
			{
				NameText.text = Utils.Get<string>(data, "nick");
			}

			if (data.ContainsKey("charm"))
			{
				CharmText.text = LanguageManager.api.GetKey("ID_GUI_CHARM") + ": " + Utils.Get<int>(data, "charm");
			}

			if (data.ContainsKey("level"))
			{
				LevelText.text = LanguageManager.api.GetKey("ID_GUI_LEVEL") + ": " + Utils.Get<int>(data, "Level");
			}

			if (data.ContainsKey("vip_level"))
			{
				VIPLevelText.text = LanguageManager.api.GetKey("ID_GUI_VIP") + ": " + Utils.Get<int>(data, "vip_level");
			}
		}

		private void CloseButtonClick()
		{
			Close(false);
		}

		#region Friend
		private void OnClickAddFriend()
		{
			// Each friend action shows the loading overlay and hides it only in the reply
			// callback, which also sets the new status locally instead of reading it back from the
			// server.
			BCViewHelper.Api.ShowLoading();
			BCGameService.Api.FriendSendRequest(TargetUserID, delegate (Dictionary<string, object> response)
			{
				UpdateFriendStatus(EnumFriendStatus.RequestToOther);
				BCViewHelper.Api.HideLoading();
			});
		}

		private void OnClickAcceptFriend()
		{
			BCViewHelper.Api.ShowLoading();
			BCGameService.Api.FriendAcceptRequest(TargetUserID, delegate (Dictionary<string, object> response)
			{
				UpdateFriendStatus(EnumFriendStatus.Friend);
				BCViewHelper.Api.HideLoading();
			});
		}

		private void OnClickDenyFriend()
		{
			BCViewHelper.Api.ShowLoading();
			BCGameService.Api.FriendDenyRequest(TargetUserID, delegate (Dictionary<string, object> response)
			{
				UpdateFriendStatus(EnumFriendStatus.NotFriend);
				BCViewHelper.Api.HideLoading();
			});
		}

		private void OnClickUnFriend()
		{
			BCViewHelper.Api.ShowLoading();
			BCGameService.Api.FriendRemove(TargetUserID, delegate (Dictionary<string, object> response)
			{
				UpdateFriendStatus(EnumFriendStatus.NotFriend);
				BCViewHelper.Api.HideLoading();
			});
		}

		/// <summary>
		/// Shows one control set per status: the add button, the sent-request marker, the accept
		/// and deny pair, or the unfriend button.
		/// </summary>
		private void UpdateFriendStatus(EnumFriendStatus status)
		{
			switch (status)
			{
				case EnumFriendStatus.NotFriend:
					btnAddFriend.gameObject.SetActive(true);
					btnAcceptFriend.gameObject.SetActive(false);
					btnDenyFriend.gameObject.SetActive(false);
					btnUnFriend.gameObject.SetActive(false);
					goDoneSentRequest.gameObject.SetActive(false);
					break;
				case EnumFriendStatus.RequestToOther:
					btnAddFriend.gameObject.SetActive(false);
					btnAcceptFriend.gameObject.SetActive(false);
					btnDenyFriend.gameObject.SetActive(false);
					btnUnFriend.gameObject.SetActive(false);
					goDoneSentRequest.gameObject.SetActive(true);
					break;
				case EnumFriendStatus.RequestFromOther:
					btnAddFriend.gameObject.SetActive(false);
					btnAcceptFriend.gameObject.SetActive(true);
					btnDenyFriend.gameObject.SetActive(true);
					btnUnFriend.gameObject.SetActive(false);
					goDoneSentRequest.gameObject.SetActive(false);
					break;
				case EnumFriendStatus.Friend:
					btnAddFriend.gameObject.SetActive(false);
					btnAcceptFriend.gameObject.SetActive(false);
					btnDenyFriend.gameObject.SetActive(false);
					btnUnFriend.gameObject.SetActive(true);
					goDoneSentRequest.gameObject.SetActive(false);
					break;
			}
		}
		#endregion
	}
}
