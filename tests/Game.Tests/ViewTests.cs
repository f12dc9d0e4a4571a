/*
 * Tests drive views through a fresh ViewHelper. One shows a popup by name, checks that it sits
 * under its container with the warning hidden and the title localised, and checks that typed text
 * survives hiding and showing again. The other loads a locale and a PK config, then checks that
 * SetData fills the player-count and countdown texts.
 */
using System.Collections.Generic;
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ViewTests
{
	static ViewHelper NewViewHelper()
	{
		// Reset runs before the helper is built and one Frame after it, so each test starts from
		// the same loop state.
		Loop.Reset();
		var helper = new GameObject("UI").AddComponent<ViewHelper>();
		Loop.Frame();
		return helper;
	}

	[Fact]
	public void StateViewShowsAViewFromItsPrefabAndHideHidesIt()
	{
		var helper = NewViewHelper();
		GameObject shown = null;
		helper.PopupNotify.Show("ChangePasswordView", go => shown = go);

		Assert.NotNull(shown);
		Assert.True(shown.activeInHierarchy);
		Assert.Same(helper.PopupNotify.transform, shown.transform.parent);
		var view = shown.GetComponent<BCChangePasswordView>();
		Assert.NotNull(view.OldPassword.InputField);
		Assert.False(view.txtWarning.gameObject.activeSelf);
		Assert.Equal(LanguageManager.api.GetKey("ID_GUI_CHANGE_PASSWORD"), shown.transform.Find("Title").GetComponent<Text>().text);

		view.OldPassword.InputField.text = "old";
		helper.PopupNotify.Hide("ChangePasswordView");
		Assert.False(shown.activeSelf);
		// No callback here; the assertion below needs the same hidden instance reused, not
		// rebuilt.
		helper.PopupNotify.Show("ChangePasswordView");
		Assert.Equal("old", view.OldPassword.InputField.text);
	}

	[Fact]
	public void Text2RendersALocalisedKeyWithTokens()
	{
		var helper = NewViewHelper();
		LanguageManager.api.AddLocale("localize.vn", "{\"ID_GUI_PK_ROOM_JOIN_COUNT\":\"Players {0}/{1}\",\"ID_GUI_PK_ROOM_START\":\"Start in {0}s\"}", true);
		BCCache.Api.DataConfig.LoadData("pk_config", "{\"items\":[{\"id\":7,\"fee\":1000,\"fee_type\":1,\"user_per_match\":4,\"reward\":[]}]}");
		// PKID 7 matches the config item's id, so its user_per_match of 4 fills the count's second
		// token.
		BCPKController.Api.PKID = 7;

		GameObject shown = null;
		helper.Popup.Show("PKWaitingRoomView", go => shown = go);
		var view = shown.GetComponent<BCPKWaitingRoomView>();
		view.SetData(new Dictionary<string, object>
		{
			{ "timeLeft", 30 },
			{ "playerinfo", new List<object> { new Dictionary<string, object> { { "UserID", 1 } }, new Dictionary<string, object> { { "UserID", 2 } } } },
		});

		// Two playerinfo entries give {0}=2 and user_per_match gives {1}=4, so the text reads
		// "Players 2/4"; timeLeft 30 gives "Start in 30s".
		Assert.Equal("Players 2/4", view.PlayerCountText.GetComponent<Text>().text);
		Assert.Equal("Start in 30s", view.StartText.GetComponent<Text>().text);
	}
}
