/*
 * A level-up popup: it shows the level and every reward as a localized line, and on close it
 * clears the battle view's links to itself and to its rewards before hiding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class LevelUpView : MonoBehaviour
	{
		public Text LevelText;
		public Text RewardText;

		public BCBattleView BattleView { get; set; }

		public void InitLevel(int level, List<ItemData> rewards)
		{
			LevelText.text = level.ToString();
			AddGiftItemData(rewards);
		}

		// rewards is the battle view's whole list so far, not only the new items
		public void AddGiftItemData(List<ItemData> rewards)
		{
			// A null list leaves the text empty; each item becomes its localized name followed by
			// "x" and its formatted quantity, one per line.
			var lines = new List<string>();
			if (rewards != null)
			{
				foreach (var item in rewards)
				{
					lines.Add(LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + item.LocId) + " x" + Utils.ToMoneyFormat(item.Quantity));
				}
			}
			RewardText.text = string.Join("\n", lines.ToArray());
		}

		public void OnCloseButtonClick()
		{
			if (BattleView != null)
			{
				// Cleared before hiding, so the battle view no longer holds this closed popup or
				// its reward list.
				BattleView.LevelUpPopUpView = null;
				BattleView.LevelUpRewards = null;
			}
			BCSound.Api.PlaySound("button3");
			BCViewHelper.Api.Popup.Hide("LevelUpView");
		}
	}
}
