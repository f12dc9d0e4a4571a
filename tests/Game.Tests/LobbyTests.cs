/*
 * Checks the central lobby's features through the UI console: feature buttons, top-up and billing,
 * pushed resources and badges, broadcasts, leaderboard, inventory, feature locks, the mini game,
 * VIP info, settings and rewarded videos. Each test logs in through the login screen. LogIn stores
 * the started server in a static field, which Player and the server-side checks then read.
 * WaitInLobby holds the test until the lobby view is up and the server lists the user as ready,
 * then closes any message boxes shown on entry. Server-side values are read and changed under
 * server.Locked, while client-side values are polled with Play.Until until the pushed answer has
 * arrived.
 */
using System.Linq;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The Central lobby's features, from the start of the player, through the console.
public class LobbyTests
{
	/// <summary>
	/// The Popup and Notify prefixes are joined to view names. MessageText is the text of the
	/// system message box.
	/// </summary>
	const string Popup = "BCViewHelper/Popup/", Notify = "BCViewHelper/PopupNotify/", MessageText = "BCViewHelper/System/MessageBox/MessageText";

	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	/// <summary>
	/// Set by LogIn and by the restart in the sound test. Player and the server checks read it, so
	/// it is always the game started last.
	/// </summary>
	static GameServer.Server server;

	// Starts the game, logs in and waits in the lobby with the automatic message boxes closed.
	static void LogIn(string user)
	{
		server = Play.Start();
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Login/TapToStart")));
		Play.Do("click Login/TapToStart");
		Play.Do("type Login/LoginView/inputAccount " + user);
		Play.Do("type Login/LoginView/inputPass 123456");
		Play.Do("click Login/LoginView/LoginButton");
		WaitInLobby();
	}

	static void WaitInLobby()
	{
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central")));
		// Waits for the server side too, not only the lobby view, so that the server's pushes and
		// requests made in the test find the user ready.
		Assert.True(Play.Until(() => server.Locked(s => server.Lobby.Users.Any(u => u.Ready))));
		Play.Until(() => false, 1.2f);   // BCButtonFeature takes clicks one second after it woke
		CloseMessageBox();
	}

	static void CloseMessageBox()
	{
		// Closes at most five boxes, one click each, because the lobby can stack several. The 0.1
		// s pause lets the next box appear before the loop checks again.
		for (int i = 0; i < 5 && Play.Find("BCViewHelper/System/MessageBox") != null; i++)
		{
			Play.Do("click BCViewHelper/System/MessageBox/CloseButton");
			Play.Until(() => false, 0.1f);
		}
	}

	// Lets the views just shown run their Start and fill their rows.
	static void Frames() { Play.Until(() => false, 0.3f); }

	static GameServer.Player Player(string user) { return server.Locked(s => s.FindAccount(user).Player); }

	[Fact]
	public void FeatureButtonsRouteToTheirViews()
	{
		LogIn("player1");
		Assert.StartsWith("clicked", Play.Do("click Central/Features/Help"));
		Assert.Equal("Chăm sóc khách hàng: support@example.com", Text(MessageText));
		CloseMessageBox();
		Play.Do("click Central/Setting/Feature");
		Assert.True(Play.Until(() => Play.Shown(Popup + "SettingView")));
		Frames();
		Play.Do("click " + Popup + "SettingView/CloseButton");
		Assert.True(Play.Until(() => !Play.Shown(Popup + "SettingView")));
		Play.Do("click Central/Features/Charge");
		Assert.True(Play.Until(() => Play.Shown(Notify + "GemView")));
		Assert.Equal("NẠP KIM CƯƠNG", Text(Notify + "GemView/txtTitle"));
		Play.Do("click " + Notify + "GemView/btnClose");
		Assert.True(Play.Until(() => !Play.Shown(Notify + "GemView")));
	}

	[Fact]
	public void ThachDauOpensTheChallengeAndTournamentMenu()
	{
		LogIn("player1");
		Play.Do("click Central/ThachDau/Feature");
		Assert.True(Play.Until(() => Play.Shown(Popup + "NonBattleView")));
		Frames();
		// The menu must show one active row per non-battle entry in the loaded config, so the
		// check follows the config rather than a fixed number.
		Assert.Equal(BCCache.Api.DataConfig.NonBattleDatas.Count, Play.Find(Popup + "NonBattleView").GetComponentsInChildren<NonBattleItemView>().Count(v => v.gameObject.activeInHierarchy));
		Play.Do("click " + Popup + "NonBattleView/CloseButton");
		Assert.True(Play.Until(() => !Play.Shown(Popup + "NonBattleView")));
	}

	[Fact]
	public void TopUpOpensTheGemViewAndUnpaidBillingChangesNothing()
	{
		LogIn("player1");
		Play.Do("click Central/ChargeGold/PlusButton");
		Assert.True(Play.Until(() => Play.Shown(Notify + "GemView/content/gold_2")));
		Assert.Equal("NẠP VÀNG", Text(Notify + "GemView/txtTitle"));
		// Only gold_1 and gold_2 are listed, in that order. Their row objects are named after the
		// product keys.
		Assert.Equal(new[] { "gold_1", "gold_2" }, Play.Find(Notify + "GemView/content").GetComponentsInChildren<BCItemView>().Select(v => v.transform.parent.name));
		Assert.Equal("x600,000", Text(Notify + "GemView/content/gold_2/txtQuanlity"));
		// The object name is the product label, with quantity x600000 and cost 100000VND, while
		// txtCost shows 80,000 VND. Substring(6) drops the leading "click " to get the path.
		const string Buy = "click " + Notify + "GemView/content/gold_2/ProductId: gold_2_quantity: x600000_cost: 100000VND";
		Assert.Equal("80,000 VND", Text(Buy.Substring(6) + "/txtCost"));
		Play.Do(Buy);
		// No test purchase is set, so the billing answers unpaid and the gold stays 500000.
		Assert.True(Play.Until(() => Text(MessageText) == "Giao dịch không thành công"));
		Assert.Equal(500000, Player("player1").Gold);
		CloseMessageBox();
		// Clearing FirstCharged lets the next purchase be checked as the first charge.
		server.Locked(s => Player("player1").FirstCharged = false);
		IapManager.Api.SetTestPurchase("gold_2", "receipt-1");
		Play.Do(Buy);
		Assert.True(Play.Until(() => Text(MessageText) == "Nạp thành công"));
		// 500000 plus the pack's 600000 gives 1100000.
		Assert.Equal(1100000, Player("player1").Gold);
		Assert.Equal((true, 600 + 80L), server.Locked(s => (Player("player1").FirstCharged, Player("player1").EventProgress[10])));   // the first charge; 80,000 VND for the charge event
		Assert.True(Play.Until(() => Text("Central/ChargeGold/txtValue") == "1,100,000"));
		CloseMessageBox();
		// The same receipt is set again. Its second use must fail and leave the gold at 1100000.
		IapManager.Api.SetTestPurchase("gold_2", "receipt-1");
		Play.Do(Buy);
		Assert.True(Play.Until(() => Text(MessageText) == "Giao dịch không thành công"));
		Assert.Equal(1100000, Player("player1").Gold);
	}

	[Fact]
	public void ResourcePushUpdatesThePlayerInfoLive()
	{
		LogIn("player1");
		// Changes the server values directly, so only the push can bring them to the client. The
		// lobby is expected to show gold with separators and the other values as plain numbers.
		server.Locked(s => { var p = s.FindAccount("player1").Player; p.Gold = 123456; p.Gem = 7; p.Level = 6; p.Vip = 2; });
		Assert.True(server.PushResources(Player("player1")));
		Assert.True(Play.Until(() => Text("Central/ChargeGold/txtValue") == "123,456"));
		Assert.Equal("7", Text("Central/ChargeDiamond/txtValue"));
		Assert.Equal("6", Text("Central/PlayerInfo/txtLevel"));
		Assert.Equal("2", Text("Central/PlayerInfo/txtVip"));
	}

	[Fact]
	public void NotifyBadgesFollowTheServerAndDoneNotify()
	{
		LogIn("player1");
		Assert.True(Play.Until(() => Play.Shown("Central/Event/BigNotification")));
		Assert.Null(Play.Find("Central/Mail/BigNotification"));
		server.Locked(s => s.FindAccount("player1").Player.Notifies.Add(new GameServer.Notify { Type = GameServer.NotifyType.Mail }));
		server.PushNotifyData(Player("player1"));
		Assert.True(Play.Until(() => Play.Shown("Central/Mail/BigNotification")));
		// DoneNotify clears only the event badge. The mail badge, added by the server's notify
		// push, must stay.
		BCNotifyController.Api.DoneNotify(EnumNotifyType.Event);
		Assert.True(Play.Until(() => Play.Find("Central/Event/BigNotification") == null));
		Assert.True(Play.Shown("Central/Mail/BigNotification"));
	}

	[Fact]
	public void BroadcastScrollsTheServersMessage()
	{
		LogIn("player1");
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/System/BroadCast") != null && Play.Find("BCViewHelper/System/BroadCast").GetComponentsInChildren<Text>().Any(t => t.text == "Chào mừng đến máy chủ BC 1")));
		// The test expects Broadcast to return 1. The big-fish message is built from its two
		// parameters, the name and x100.
		Assert.Equal(1, server.Broadcast("ID_BROADCAST_BIG_FISH", "Player Two", "100"));
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/System/BroadCast") != null && Play.Find("BCViewHelper/System/BroadCast").GetComponentsInChildren<Text>().Any(t => t.text == "Player Two vừa bắt được cá lớn x100")));
	}

	[Fact]
	public void LeaderboardRanksThePlayersByLevel()
	{
		LogIn("player2");
		Play.Do("click Central/Features/LeaderBoard");
		Assert.True(Play.Until(() => Play.Shown(Popup + "LeaderboardView")));
		Frames();
		var names = Play.Find(Popup + "LeaderboardView").GetComponentsInChildren<BCFishPointLeatherBoardItem>().Select(i => i.Name.text + ":" + i.Rank.text).ToArray();
		// player2 is third of these three, and its own value 2 is shown as its level. The ranking
		// is by level.
		Assert.Equal(new[] { "Player One:1", "Fisher FB:2", "Player Two:3" }, names.Take(3));
		Assert.Equal("3", Text(Popup + "LeaderboardView/txtMyRank"));
		Assert.Equal("2", Text(Popup + "LeaderboardView/txtMyValue"));
		// Raising the level on the server only and clicking the first type tab makes the view ask
		// again, which moves player2 to rank 1.
		server.Locked(s => s.FindAccount("player2").Player.Level = 9);
		Play.Do("click " + Popup + "LeaderboardView/TypeTabs_0");
		Assert.True(Play.Until(() => Text(Popup + "LeaderboardView/txtMyRank") == "1"));
	}

	[Fact]
	public void InventoryUsesAConsumable()
	{
		LogIn("player1");
		Play.Do("click Central/Features/Inventory");
		Assert.True(Play.Until(() => Play.Shown(Popup + "InventoryView/Content/Item_11")));
		Assert.Equal("Túi vàng", Text(Popup + "InventoryView/Content/Item_11/txtName"));
		Assert.Equal("3", Text(Popup + "InventoryView/Content/Item_11/txtQuantity"));
		Play.Do("click " + Popup + "InventoryView/Content/Item_11/btnUse");
		Assert.True(Play.Until(() => Text(Popup + "InventoryView/Content/Item_11/txtQuantity") == "2"));
		// Each use takes 1 from the quantity of 3. The first use adds 1000 gold, taking 500000 to
		// 501000. After the third use the list is empty and the empty text shows.
		Assert.True(Play.Until(() => Text("Central/ChargeGold/txtValue") == "501,000"));
		Assert.Equal(2, server.Locked(s => s.FindAccount("player1").Player.Items.First(i => i.Id == 11).Quantity));
		Play.Do("click " + Popup + "InventoryView/Content/Item_11/btnUse");
		Assert.True(Play.Until(() => Text(Popup + "InventoryView/Content/Item_11/txtQuantity") == "1"));
		Play.Do("click " + Popup + "InventoryView/Content/Item_11/btnUse");
		Assert.True(Play.Until(() => Play.Shown(Popup + "InventoryView/txtEmpty")));
		Assert.Equal("Túi đồ trống", Text(Popup + "InventoryView/txtEmpty"));
	}

	[Fact]
	public void FeatureLocksFollowLevelAndVip()
	{
		LogIn("player2");
		// The mini-game is locked for player2 and its lock badge reads V2, which ties it to VIP.
		// The challenge button has no lock badge.
		Assert.False(Play.Find("Central/MiniGame/Feature").GetComponent<Button>().interactable);
		Assert.True(Play.Until(() => Text("Central/MiniGame/Feature/__limitFunctionLocked(Clone)/goBotLeft/Text") == "V2"));
		Assert.True(Play.Find("Central/ThachDau/Feature").GetComponent<Button>().interactable);
		Assert.Null(Play.Find("Central/ThachDau/Feature/__limitFunctionLocked(Clone)"));
	}

	[Fact]
	public void MiniGameLoadsItsCodeAndPrefabAndRuns()
	{
		LogIn("player1");
		Assert.StartsWith("clicked", Play.Do("click Central/MiniGame/Feature"));
		Assert.True(Play.Until(() => Play.Shown(Popup + "bc")));
		Assert.Equal("Mini game bc", Text(Popup + "bc/Title"));
		Play.Do("click " + Popup + "bc/PlayButton");
		Play.Do("click " + Popup + "bc/PlayButton");
		// Two play clicks must leave the result ending in "/2". The loading view must not be
		// showing.
		Assert.EndsWith("/2", Text(Popup + "bc/Result"));
		Assert.False(Play.Shown("BCViewHelper/System/Loading"));
		Play.Do("click " + Popup + "bc/CloseButton");
		Assert.True(Play.Until(() => Play.Find(Popup + "bc") == null));
	}

	[Fact]
	public void LevelLockedFeatureStaysLockedBelowItsLevel()
	{
		LogIn("newbie");
		// The newbie account is below the challenge's level, so the lock badge reads LV.2 and the
		// button does not take the click.
		Assert.Equal("LV.2", Text("Central/ThachDau/Feature/__limitFunctionLocked(Clone)/goBotLeft/Text"));
		Assert.EndsWith("not interactable", Play.Do("click Central/ThachDau/Feature"));
		// Gives a wrongly opened view up to 1 s to appear before the assertion that it never did.
		Play.Until(() => Play.Shown(Popup + "NonBattleView"), 1);
		Assert.False(Play.Shown(Popup + "NonBattleView"));
	}

	[Fact]
	public void VipInfoShowsLevelExpAndPerks()
	{
		LogIn("player1");
		Play.Do("click Central/ChargeDiamond/PlusButton");
		Assert.True(Play.Until(() => Play.Shown(Notify + "GemView")));
		Play.Do("click " + Notify + "GemView/btnVip");
		Assert.True(Play.Until(() => Play.Shown(Notify + "VipInfoView")));
		Assert.Equal("1", Text(Notify + "VipInfoView/txtVip1"));
		Assert.Equal("2", Text(Notify + "VipInfoView/txtVip2"));
		Assert.Equal("150/500", Text(Notify + "VipInfoView/txtExp"));
		Assert.Equal("Nạp thêm 350,000 để lên VIP 2", Text(Notify + "VipInfoView/txtRequired"));
		// The slider holds 150/500 = 0.3, checked to 3 decimal places. btnNext moves the perk page
		// to VIP 1.
		Assert.Equal(0.3f, Play.Find(Notify + "VipInfoView/sliderExp").GetComponent<Slider>().value, 3);
		Play.Do("click " + Notify + "VipInfoView/btnNext");
		Assert.Equal("VIP 1", Text(Notify + "VipInfoView/txtVipN"));
		Play.Do("click " + Notify + "VipInfoView/CloseButton");
		Assert.True(Play.Until(() => !Play.Shown(Notify + "VipInfoView")));
	}

	[Fact]
	public void SoundSettingsApplyAreKeptAcrossRestartsAndSettingsLogOut()
	{
		LogIn("player1");
		Play.Do("click Central/Setting/Feature");
		Assert.True(Play.Until(() => Play.Shown(Popup + "SettingView")));
		Frames();
		Play.Do("slide " + Popup + "SettingView/SoundSlider 0.25");
		Play.Do("toggle " + Popup + "SettingView/MusicMuteToggle on");
		Assert.Equal(0.25f, BCSound.Api.GetVolume(Studio.Sound.TypeSoundX.Sound));
		Assert.True(BCSound.Api.IsMusicMute);
		Play.Do("click " + Popup + "SettingView/CloseButton");
		Assert.True(Play.Until(() => !Play.Shown(Popup + "SettingView")));

		// Keeps the prefs file path across Play.Start so the restarted game reads the volume and
		// mute saved before. WaitInLobby is then called without the login steps.
		var prefs = PlayerPrefs.FilePath;
		server = Play.Start();
		PlayerPrefs.FilePath = prefs;
		WaitInLobby();
		Play.Do("click Central/Setting/Feature");
		Assert.True(Play.Until(() => Play.Shown(Popup + "SettingView")));
		Frames();
		// The restarted settings view must show the saved 0.25 and the mute toggle on. Logout must
		// then return to the tap-to-start screen and close the settings view.
		Assert.Equal(0.25f, Play.Find(Popup + "SettingView/SoundSlider").GetComponent<Slider>().value);
		Assert.True(Play.Find(Popup + "SettingView/MusicMuteToggle").GetComponent<Toggle>().isOn);
		Play.Do("click " + Popup + "SettingView/LogoutButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Login/TapToStart")));
		Assert.False(Play.Shown(Popup + "SettingView"));
	}

	[Fact]
	public void SettingsOpenTheFishEncyclopedia()
	{
		LogIn("player1");
		Play.Do("click Central/Setting/Feature");
		Assert.True(Play.Until(() => Play.Shown(Popup + "SettingView")));
		Frames();
		Play.Do("click " + Popup + "SettingView/FishButton");
		Assert.True(Play.Until(() => Play.Shown(Notify + "FishWikiView")));
		Frames();
		// Each encyclopedia row shows its fish's payout multiplier and name. The second row shows
		// a range.
		Assert.Equal("x2 Cá nhỏ", Text(Notify + "FishWikiView/Content/Fish_1"));
		Assert.Equal("x10-20 Cá lớn", Text(Notify + "FishWikiView/Content/Fish_2"));
	}

	[Fact]
	public void RewardedVideoGivesTheGiftUntilTheDailyLimit()
	{
		LogIn("player1");
		for (int i = 1; i <= 2; i++)
		{
			// The ads button may become interactable later, so the test waits up to 3 s for it,
			// then 1.1 s more before clicking.
			Assert.True(Play.Until(() => Play.Find("Central/AdsButton/AdsButton").GetComponent<Button>().interactable, 3));
			Play.Until(() => false, 1.1f);
			Assert.StartsWith("clicked", Play.Do("click Central/AdsButton/AdsButton"));
			Assert.True(Play.Until(() => Text(MessageText) == "Bạn nhận được quà xem quảng cáo"));
			CloseMessageBox();
			// Each watched video adds 1000 gold: 501000 after the first and 502000 after the
			// second.
			Assert.Equal(500000 + 1000 * i, Player("player1").Gold);
		}
		Assert.True(Play.Until(() => Text("Central/ChargeGold/txtValue") == "502,000"));
		Play.Until(() => false, 1.1f);
		// After two views the button no longer takes clicks, and the server counts 2 views for
		// today.
		Assert.EndsWith("not interactable", Play.Do("click Central/AdsButton/AdsButton"));
		Assert.Equal(2, server.Locked(s => s.FindAccount("player1").AdViewsToday));
	}
}
