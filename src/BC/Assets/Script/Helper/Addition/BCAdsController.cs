/*
 * Drives a rewarded-video ad button limited by a daily view count and a cooldown between views,
 * and reports finished views to the game server. OnEnable and Update keep the button and its fill
 * fader in step with the cooldown stored on AccountInfo. ShowAds plays the ad, and HandleAdResult
 * credits a completed view only after the server replies successfully.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Studio.BC
{
	public class BCAdsController : MonoBehaviour
	{
		public Button	AdsButton;
		public Image	Fader;

		private void OnEnable()
		{
			Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", true);

			// Once the daily limit is reached, Update stops touching the button, so it stays
			// disabled with the fader full.
			if (BCModel.Api.AccountInfo.TotalAdViewToday >= BCConfig.Api.TotalAdViewToday)
			{
				AdsButton.interactable = false;
				Fader.fillAmount = 1;
			}
		}

		private void Update()
		{
			if (BCModel.Api.AccountInfo.TotalAdViewToday < BCConfig.Api.TotalAdViewToday)
			{
				// The cooldown lives on AccountInfo, so time already counted is kept when the
				// panel is reopened. It only advances while this component is enabled.
				BCModel.Api.AccountInfo.CountDownViewAd += Time.deltaTime;
				// Fill drops from 1 to 0 over AdCountDown seconds: with AdCountDown 30, after 15
				// seconds it is 0.5.
				Fader.fillAmount = 1 - (BCModel.Api.AccountInfo.CountDownViewAd / BCConfig.Api.AdCountDown);
				if (BCModel.Api.AccountInfo.CountDownViewAd >= BCConfig.Api.AdCountDown && AdsButton.IsInteractable() == false)
				{
					AdsButton.interactable = true;
				}
				else if (BCModel.Api.AccountInfo.CountDownViewAd < BCConfig.Api.AdCountDown && AdsButton.IsInteractable() == true)
				{
					AdsButton.interactable = false;
				}
			}
		}

		public void ShowAds()
		{
			// If no ad is ready, nothing happens and no message is shown.
			if (Advertisement.IsReady())
			{
				Advertisement.Show("rewardedVideo", new ShowOptions()
				{
					resultCallback = HandleAdResult
				});
			}
		}

		void HandleAdResult(ShowResult result)
		{
			switch (result)
			{
				case ShowResult.Finished:
					DebugX.Log("Player finished ads.");
					BCViewHelper.Api.ShowLoading();
					BCGameService.Api.SendWebRequest((Dictionary<string, object> dataResponse) => {
						BCViewHelper.Api.HideLoading();
						DebugX.Log(Utils.DeepTrace(dataResponse));
						BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_ADS_FINISHED"));
						// Resetting the countdown makes Update disable the button again until
						// another AdCountDown seconds pass.
						BCModel.Api.AccountInfo.TotalAdViewToday++;
						BCModel.Api.AccountInfo.CountDownViewAd = 0;
						if (BCModel.Api.AccountInfo.TotalAdViewToday >= BCConfig.Api.TotalAdViewToday)
						{
							AdsButton.interactable = false;
							Fader.fillAmount = 1;
						}
					}, (Dictionary<string, object> errorResponse) => {
						BCViewHelper.Api.HideLoading();
						DebugX.Log(Utils.DeepTrace(errorResponse));
						BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_ADS_FAILED"));
					},
					"VIEW_ADS",
					"webServiceToken", BCModel.Api.AccountInfo.LoginToken,
					"serverId", BCModel.Api.AccountInfo.CurrentServer.Id,
					"gameOS", BCConfig.Api.M_gameOS,
					"gameVersion", BCConfig.Api.M_gameVersion);
					break;
				// Skipped and failed views change no counters, so the button stays available.
				case ShowResult.Skipped:
					DebugX.Log("Player did not fully watch the ads");
					BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_ADS_FAILED"));
					break;
				case ShowResult.Failed:
					DebugX.Log("Player failed to lauch the ads, check internet connection");
					BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_ADS_NO_CONNECTION"));
					break;
			}
		}
	}
}
