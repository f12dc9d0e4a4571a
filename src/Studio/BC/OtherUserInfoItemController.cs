/*
 * Scroller cell for one charm gift. InitGiftItem reads the id, ItemID and gem cost from the server
 * entry, shows the item and wires its button. SetItemQuantity then shows either the owned count or
 * the gem price, and clicks go to OnClickAction with this cell.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class OtherUserInfoItemController : DynamicScrollerCellView
	{
		public int ID;
		public int ItemID;
		public long GemCost;
		public OtherUserInfoView UserInfoView;

		public Action<OtherUserInfoItemController> OnClickAction;

		public Text QuantityText;
		public Image GemImage;

		public BCItemView ItemView;

		public Button ItemButton;

		public void OnItemClick()
		{
			if (OnClickAction != null)
			{
				OnClickAction(this);
			}
		}

		public void InitGiftItem(ConsumableItemData itemdata, Dictionary<string,object> serverData)
		{
			ID = Utils.Get<int>(serverData, "id", true);
			ItemID = Utils.Get<int>(serverData, "ItemID", true);
			GemCost = Utils.Get<long>(serverData, "gem", true);
			
			ItemView.SetData(itemdata);
			ItemButton.name = "ID_"+ItemID;
			BCUtils.AddClickListener(ItemButton, "Gift_Item", OnItemClick);

			SetItemQuantity();
		}

		public void SetItemQuantity()
		{
			ItemData itemData = BCModel.Api.Player.Inventory.GetItem(EnumItemType.Consumable, ItemID);
			// If the player owns some of the item, the count is shown, so 3 owned gives "x3". With
			// none owned or no inventory entry, the gem icon and GemCost are shown instead.
			if(itemData!=null && itemData.Quantity > 0)
			{
				GemImage.gameObject.SetActive(false);
				QuantityText.text = "x" + itemData.Quantity.ToString();
			}
			else
			{
				GemImage.gameObject.SetActive(true);
				QuantityText.text = GemCost.ToString();
			}
		}
	}
}
