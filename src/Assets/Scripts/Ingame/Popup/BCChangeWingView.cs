/*
 * On each enable, makes one button per wing in the skin config that the player owns and has
 * unlocked, cloned from a hidden template beside it, and then marks the active wing. A click sends
 * the wing id through the battle data's SendChangeWing callback, if one is set. ChangeActiveWing
 * can be called again later to update the label and to choose which button is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class BCChangeWingView : MonoBehaviour
	{
		public Button WingItem;
		public Text ActiveWingText;

		/// <summary>
		/// Buttons keyed by wing id; destroyed and rebuilt on every enable.
		/// </summary>
		private readonly Dictionary<int, Button> _wingItems = new Dictionary<int, Button>();

		private void OnEnable()
		{
			WingItem.gameObject.SetActive(false);
			foreach (var item in _wingItems.Values)
			{
				Destroy(item.gameObject);
			}
			_wingItems.Clear();
			var ownedWings = BCModel.Api.Player.InfoBase.WingActiveList;
			foreach (var wing in BCCache.Api.DataConfig.Skins.Wings.Values)
			{
				EquimentItem owned;
				// A wing is skipped when the player has no owned list, does not own it, or it is
				// still locked.
				if (ownedWings == null || !ownedWings.TryGetValue(wing.ID, out owned) || !owned.IsUnclock())
				{
					continue;
				}
				var item = Instantiate(WingItem, WingItem.transform.parent);
				var wingId = wing.ID;
				item.name = "Wing_" + wingId;
				item.gameObject.SetActive(true);
				var label = item.GetComponentInChildren<Text>();
				if (label != null)
				{
					label.text = LanguageManager.api.GetKey(wing.Name);
				}
				item.onClick.AddListener(() => OnWingClick(wingId));
				_wingItems.Add(wingId, item);
			}
			ChangeActiveWing(BCModel.Api.Player.InfoBase.Active_Wing);
		}

		public void ChangeActiveWing(int wingID)
		{
			var wing = BCCache.Api.DataConfig.Skins.GetWingBaseOnWingID(wingID);
			// An id with no wing config gives an empty label.
			ActiveWingText.text = wing != null ? LanguageManager.api.GetKey(wing.Name) : string.Empty;
			foreach (var pair in _wingItems)
			{
				// The active wing's button is not interactable, so it cannot be picked again; an
				// id with no button leaves every button enabled.
				pair.Value.interactable = pair.Key != wingID;
			}
		}

		public void OnCloseButtonClick()
		{
			BCSound.Api.PlaySound("button3");
			BCViewHelper.Api.Popup.Hide("ChangeWingView");
		}

		private void OnWingClick(int wingId)
		{
			BCSound.Api.PlaySound("button3");
			if (BCConfig.Api.GameBattleData.SendChangeWing != null)
			{
				BCConfig.Api.GameBattleData.SendChangeWing(wingId);
			}
		}
	}
}
