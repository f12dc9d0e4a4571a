/*
 * Fills one prize cell in a dynamic scroller with the medal sprite, localized description,
 * formatted value, a currency icon named from the prize currency, and the reward items of the
 * prize's suite.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX;
using WELRALIX.DynamicScroller;
using UnityObject = UnityEngine.Object;

namespace Studio.BC
{
	public class TournamentPrizeItemView:DynamicScrollerCellView
	{
		public ImageUIHelper		PrizeMedal;
		public Text					PrizeText;
		public Text					PrizeValue;

        public BCDynamicImage           PrizeCurrency;				
		public System.Collections.Generic.List<BCItemView>	 PrizePool;

		public void SetData(TournamentPrizeData data)
		{
			PrizeMedal.SetSprite(data.Asset2d);
			PrizeText.text = LanguageManager.api.GetKey(data.Description);
			PrizeValue.text = Utils.ToMoneyFormat(data.PriceValue);
            PrizeCurrency.Type = EnumDynamicImageType.Currency;
            PrizeCurrency.SetImage ("h_icon_" + data.PriceCurrency);
			var itemsList = new System.Collections.Generic.List<ItemData>(BCCache.Api.DataConfig.GetSuiteCommonRewards(data.PriceSuiteID));
			if(itemsList != null)
			{
				// Slots past the end of the reward list are hidden. A slot whose reward is null
				// keeps its previous state. For example, three rewards over five slots show slots
				// 0 to 2 and hide slots 3 and 4.
				for(int i = 0; i < PrizePool.Count; ++i)
				{
					if(i < itemsList.Count)
					{
						if(itemsList[i] != null)
						{
							PrizePool[i].gameObject.SetActive(true);
							PrizePool[i].SetData(true, itemsList[i]);
						}
					}
					else
						PrizePool[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
