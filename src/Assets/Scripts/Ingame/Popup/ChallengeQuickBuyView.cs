/*
 * Fills a quick-buy popup used in challenge or tournament battles and sends the player's choice to
 * the controller for the current state. InitQuickBuy picks the offer at the index
 * BCConfig.Api.M_ChallengeQuickBuyNumber, which serves as the count of purchases already made. It
 * then shows one of three layouts: no purchases left, VIP level too low, or the offer with its
 * cost and reward. The close, quit and purchase handlers each finish by closing the view, and
 * close also runs the action that InitQuickBuy stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
	public class ChallengeQuickBuyView : BaseView
	{
		public Button CloseButton;
		public Button QuitButton;
		public Button PurchaseButton;
		public Text BuyMoreText;
		public Text CostText;
		public ImageUIHelper CostCurrency;
		public Text GoldReceiveText;
		public GameObject CurrencyGo;

		/// <summary>
		/// Set on every InitQuickBuy call and run only from OnCloseButtonClick, not from quit or
		/// purchase.
		/// </summary>
		private Action _onCloseAction;

		public void InitQuickBuy(List<BuyMoreData> buyMoreListData, bool isUseAmmo, Action onCloseAction = null)
		{
			BuyMoreData data = null;
			_onCloseAction = onCloseAction;

			// The index must fall inside the list. For example, with 3 offers and a count of 3,
			// data stays null and the no-purchases-left text is shown.
			if (buyMoreListData.Count > BCConfig.Api.M_ChallengeQuickBuyNumber && BCConfig.Api.M_ChallengeQuickBuyNumber >= 0)
			{
				data = buyMoreListData[BCConfig.Api.M_ChallengeQuickBuyNumber];
			}

			if (data == null)
			{
				string playText = LanguageManager.api.GetKey("ID_GUI_OUT_OF_QUICK_BUY_NUMBER");

				PurchaseButton.gameObject.SetActive(false);
				CurrencyGo.SetActive(false);
				CostText.gameObject.SetActive(false);
				GoldReceiveText.gameObject.SetActive(false);

				BuyMoreText.text = playText;

				return;
			}

           
            if (BCModel.Api.Player.InfoBase.VIPLevel < data.RequireVIP)
			{
				string playText;

                PurchaseButton.gameObject.SetActive(false);
                CurrencyGo.SetActive(false);
                CostText.gameObject.SetActive(false);
				GoldReceiveText.gameObject.SetActive(false);

				// This branch reads the ammo flag from BCConfig.Api.GameBattleData, while the
				// offer branch below uses the isUseAmmo parameter.
				if (BCConfig.Api.GameBattleData.isUseAmmo)
				{
					playText = LanguageManager.api.GetKey("UI_GUI_CHALLENGE_QUICK_BUY_AMMO_VIP_REQUIRE", new string[] { data.RequireVIP.ToString() }, null);
				}
				else
				{
					playText = LanguageManager.api.GetKey("UI_GUI_CHALLENGE_QUICK_BUY_GOLD_VIP_REQUIRE", new string[] { data.RequireVIP.ToString() }, null);
				}

				BuyMoreText.text = playText;
				return;
			}

			// Gives the purchases remaining; with 5 offers and 2 already bought, this is 3.
			int timeBuyCount = buyMoreListData.Count - BCConfig.Api.M_ChallengeQuickBuyNumber;

            DebugX.Log(data.TimeBuy + ": " + BCConfig.Api.M_ChallengeQuickBuyNumber);

			if (timeBuyCount > 0)
			{
				string playText;
				string quickBuyCost;
				string goldReceive;

                CurrencyGo.SetActive(true);
                PurchaseButton.gameObject.SetActive(true);
                CostText.gameObject.SetActive(true);
				GoldReceiveText.gameObject.SetActive(true);


				// Ammo mode shows BulletReceive and gold mode shows GoldBattleReceive; the cost
				// text is the same in both.
				if (isUseAmmo)
				{
					playText = LanguageManager.api.GetKey("ID_GUI_CHALLENGE_QUICK_BUY_BUY_AMMO_LEFT", new string[] { timeBuyCount.ToString() }, null);
					quickBuyCost = LanguageManager.api.GetKey("ID_GUI_CHALLENGE_QUICK_BUY_COST", new string[] { data.Cost.ToString() }, null);
					goldReceive = LanguageManager.api.GetKey("ID_GUI_CHALLENGE_QUICK_BUY_AMMO_RECEIVE", new string[] { data.BulletReceive.ToString() }, null);
				}
				else
				{
					playText = LanguageManager.api.GetKey("ID_GUI_CHALLENGE_QUICK_BUY_BUY_GOLD_LEFT", new string[] { timeBuyCount.ToString() }, null);
					quickBuyCost = LanguageManager.api.GetKey("ID_GUI_CHALLENGE_QUICK_BUY_COST", new string[] { data.Cost.ToString() }, null);
					goldReceive = LanguageManager.api.GetKey("ID_GUI_CHALLENGE_QUICK_BUY_GOLD_RECEIVE", new string[] { data.GoldBattleReceive.ToString() }, null);
				}

				BuyMoreText.text = playText;
				CostText.text = quickBuyCost;
                // The currency icon's sprite name is h_icon_ followed by the offer's CostCurrency.
                CostCurrency.SetSprite("h_icon_" + data.CostCurrency, false);
                GoldReceiveText.text = goldReceive;
			}
			else
			{
				string playText = LanguageManager.api.GetKey("ID_GUI_OUT_OF_QUICK_BUY_NUMBER");
				PurchaseButton.gameObject.SetActive(false);
                CurrencyGo.SetActive(false);
                BuyMoreText.text = playText;
			}
		}

		/// <summary>
		/// Pads the string with spaces when it is shorter than stringSize. The loop runs from
		/// Length up to and including stringSize, so "ab" with a size of 4 gets three spaces and
		/// ends with length 5.
		/// </summary>
		private string ReSizeString(string stringtext, int stringSize)
		{
			if (stringtext.Length >= stringSize)
			{
				return stringtext;
			}

			string reSizeText = stringtext;
				
			for (int i = stringtext.Length; i <= stringSize; i++)
			{
				reSizeText += " ";
			}

			return reSizeText;
		}

		public void OnCloseButtonClick()
		{
			if (_onCloseAction != null)
			{
				_onCloseAction();
			}

			Close(false, false);
		}

		public void OnQuitButtonClick()
		{
			
			BCSound.Api.PlaySound("button3");
			// Challenge is checked before tournament; if neither state applies, the view just
			// closes.
			if (BCConfig.Api.ChallengeGameState())
			{
				BCChallengeController.Api.QuitBattleChallenge(null);
			}
			else if (BCConfig.Api.TournamentGameState())
			{
				BCTournamentController.Api.QuitBattleTournament(null);
			}
			Close(false, false);
		}

		public void OnPurchaseButtonClick()
		{
			BCSound.Api.PlaySound("button3");
			if (BCConfig.Api.ChallengeGameState())
			{
				BCChallengeController.Api.CmdQuickBuy();
			}
			else if (BCConfig.Api.TournamentGameState())
			{
				BCTournamentController.Api.CmdQuickBuy();
			}
			Close(false, false);
		}
	}
}
