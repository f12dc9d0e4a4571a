/*
 * Scroller cell for one non-battle entry. SetData copies the entry's name, ID, sprite and state
 * name onto the cell and wires its button, a click hands the cell to OnClickAction, and
 * EnableNotify toggles the badge.
 */
using System;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class NonBattleItemView : DynamicScrollerCellView
	{
		public NonBattleData Data;
		public int ID;
		public ImageUIHelper Image;
		public GameObject NotifyObject;
		public Text Name;
		public String StateName;
		public Action<NonBattleItemView> OnClickAction;
		
		public Button ItemButton;
		
		public void SetData(NonBattleData data)
		{
			Data = data;
			Name.text = LanguageManager.api.GetKey(data.Name);
			ID = data.ID;
			Image.SetSprite(data.Asset2d);
			this.StateName = data.StateName;
			ItemButton.name = Data.StateName;
			BCUtils.AddClickListener(ItemButton, GetType().Name, OnClickMe);
		}

		public void OnClickMe()
		{
			if (OnClickAction != null)
			{
				OnClickAction(this);
			}
		}

		public void EnableNotify(bool isActive)
		{
			NotifyObject.SetActive(isActive);
		}
	}
}
