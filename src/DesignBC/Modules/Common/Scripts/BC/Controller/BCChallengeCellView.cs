/*
 * Fills one challenge row of a dynamic scroller from a ChallengeData and wires its two buttons.
 * SetData writes the day, time, fee, user count and trophy, and derives the enter button's label,
 * name and interactability from Status and registration. OnClickEnter registers for New challenges
 * and redraws the row by calling SetData again, or enters Active ones. Disabling the row clears
 * the data's IsUpdatedLeaderboard flag.
 */
using Studio;
using Studio.BC;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

public class BCChallengeCellView : DynamicScrollerCellView
{
	public Button ButtonDetail;
	public Text txtDay;
	public Text txtTime;
	public Image iconRegisterFee;
	public Text txtCondition;
	public Text txtReward;
	public Button btnEnter;
	public Text2 txtButton;
	public BCDynamicImage iconTrophy;
	public Text txtUserCount;

	/// <summary>
	/// Last bound challenge; the click handlers act on it, and registration changes this same
	/// object.
	/// </summary>
	private ChallengeData Data;

	private void OnDisable()
	{
		Data.IsUpdatedLeaderboard = false;
	}

	public void SetData(ChallengeData data)
	{
		Data = data;

		ButtonDetail.name = "Detail_" + Data.Id;
		// The detail button is renamed per challenge id, e.g. Detail_ plus the id, before its
		// listener is attached.
		Studio.BC.BCUtils.AddClickListener(ButtonDetail, "ChallengeView", OnClickShowInfo);

		iconTrophy.SetImage(data.Trophy);
		txtUserCount.text = data.UserCount.ToString();

		iconRegisterFee.GetComponent<ImageUIHelper>().SetSprite("h_icon_" + (int)data.RegisterFeeType);
		iconRegisterFee.SetNativeSize();
		txtCondition.text = data.RegisterFee.ToString();

		// The reward lookup uses the first reward's Medal, so data.rewards and the returned list
		// must be non-empty or the indexing throws.
		var dataReward = BCCache.Api.DataConfig.GetSuiteCommonRewards(data.rewards[0].Medal);
		int temp = dataReward[0].Quantity;
		txtReward.text = string.Empty;
		switch (data.Status)
		{
			case EnumChallengeStatus.New:
				btnEnter.interactable = true;

				var key = data.IsRegisted ? "ID_GUI_REGISTRED" : "ID_GUI_JOIN";

				btnEnter.name = key;
				txtButton.SetLocalize(key);
				break;
			// An Active challenge can be entered only by registered users; everyone else sees the
			// active label on a disabled button.
			case EnumChallengeStatus.Active:
				btnEnter.interactable = data.IsRegisted;

				var key2 = data.IsRegisted ? "ID_GUI_ENTER_CHALLENGE" : "ID_GUI_CHALLENGE_ACTIVE";

				btnEnter.name = key2;
				txtButton.SetLocalize(key2);
				break;
			case EnumChallengeStatus.End:
				btnEnter.interactable = false;
				btnEnter.name = "ID_GUI_ENDED";
				txtButton.SetLocalize("ID_GUI_ENDED");
				break;
		}

		Studio.BC.BCUtils.AddClickListener(btnEnter, "ChallengeView", OnClickEnter);

		// Date statuses other than yesterday, today or tomorrow leave txtDay unchanged.
		switch (data.DateStatus)
		{
			case EnumChallengeDateStatus.Yesterday: txtDay.text = LanguageManager.api.GetKey("ID_GUI_YESTERDAY"); break;
			case EnumChallengeDateStatus.Today: txtDay.text = LanguageManager.api.GetKey("ID_GUI_TODAY"); break;
			case EnumChallengeDateStatus.Tomorrow: txtDay.text = LanguageManager.api.GetKey("ID_GUI_TOMORROW"); break;
		}

		txtTime.text = data.ShowTimeStr;
	}

	private void OnClickEnter()
	{
		switch (Data.Status)
		{
			case EnumChallengeStatus.New:
				{
					BCChallengeController.Api.CmdRegisterChallenge(Data.Id, response =>
					{
						// On success the local data is marked registered and its count
						// incremented, then the row is redrawn from it.
						Data.IsRegisted = true;
						Data.UserCount += 1;
						SetData(Data);
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_MESSAGE_REGISTER_CHALLENGE_SUCCESS"));
                        BCViewHelper.Api.HideLoading();
					});
					break;
				}
			case EnumChallengeStatus.Active:
				{
					BCChallengeController.Api.CmdEnterChallenge(Data);
					break;
				}
			case EnumChallengeStatus.End:
				{
					break;
				}
		}
	}

	public void OnClickShowInfo()
	{
		BCViewHelper.Api.PopupNotify.Show("ChallengeDetailView", (go) =>
		{
			BCChallengeDetailView view = go.GetComponent<BCChallengeDetailView>();
			if (view != null)
			{
				view.SetData(Data);
			}
		});
	}
}
