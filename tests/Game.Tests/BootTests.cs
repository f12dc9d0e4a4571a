/*
 * Drives the game from a fresh start up to the lobby and checks each boot and login step against
 * the server object that Play.Start returns. The helpers turn scene paths into visibility checks
 * and text reads, and LogIn strings together the console commands that reach the login form. Tests
 * poll with Play.Until and then read the client singletons, such as BCConfig, BCCache and
 * BCViewHelper, or read server state through server.Locked. The kick test also builds a raw
 * SFSObject push by hand.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Sfs2X.Entities.Data;
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// From the start of the player to the lobby, through the console.
public class BootTests
{
	/// <summary>
	/// Full path of the login form, which stays hidden until TapToStart is clicked; Play.Shown and
	/// the field paths in TapToStartOpensTheLoginForm build on it.
	/// </summary>
	const string LoginView = "BCViewHelper/Main/Login/LoginView";

	/// <summary>
	/// Returns null when nothing is found at the path, so an assert against an expected string
	/// fails instead of throwing.
	/// </summary>
	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	static bool LoginShown() { return Play.Shown("BCViewHelper/Main/Login/TapToStart"); }

	static bool CentralShown() { return Play.Shown("BCViewHelper/Main/Central"); }

	static void LogIn(string user, string password)
	{
		// Needs Play.Start to have run first. Each console reply is checked by its prefix, and the
		// method does not wait for the login outcome, so callers poll for the lobby or for an
		// error box themselves.
		Assert.True(Play.Until(LoginShown), "the login screen is not shown");
		Assert.StartsWith("clicked", Play.Do("click Login/TapToStart"));
		Assert.StartsWith("typed", Play.Do("type Login/LoginView/inputAccount " + user));
		Assert.StartsWith("typed", Play.Do("type Login/LoginView/inputPass " + password));
		Assert.StartsWith("clicked", Play.Do("click Login/LoginView/LoginButton"));
	}

	// Closes the message boxes the lobby opened on its own (e.g. the automatic event popup's answer).
	static void CloseMessageBoxes()
	{
		// A predicate that is never true makes Until a plain wait of the given length, which gives
		// the lobby time to open its popups.
		Play.Until(() => false, 0.5f);
		// Stops after five clicks, so a box that keeps reopening cannot hang the test.
		for (int i = 0; i < 5 && Play.Find("BCViewHelper/System/MessageBox") != null; i++)
		{
			Play.Do("click BCViewHelper/System/MessageBox/CloseButton");
			Play.Until(() => false, 0.1f);
		}
	}

	[Fact]
	public void BootFetchesTheServiceConfigAndPointsTheWebServiceAtIt()
	{
		var server = Play.Start();
		// The client loads the service config asynchronously, so the test polls until the web URL
		// it sets matches the fake server's URL.
		Assert.True(Play.Until(() => BCConfig.Api.WebUrl == server.WebUrl));
		Assert.Equal("Beta v.1.0.0.1.0.0", Text("GameActivator/VersionText"));
		Assert.False(BCConfig.Api.ServiceConfigData.IsMaintainServer);
	}

	[Fact]
	public void MaintenanceQuitsAndForceUpdateOpensTheStoreInsteadOfTheLogin()
	{
		var server = Play.Start();
		server.Maintenance = true;
		Assert.True(Play.Until(() => Play.Shown("GameActivator/CanvasTranform/MessageBoxStatic")));
		Assert.Equal(server.MaintenanceMessage, Text("GameActivator/CanvasTranform/MessageBoxStatic/MessageText"));
		Play.Do("click GameActivator/CanvasTranform/MessageBoxStatic/CloseButton");
		// The maintenance box's close button asks the application to quit instead of going on to
		// the login.
		Assert.True(Application.QuitRequested);
		Assert.False(LoginShown());

		server = Play.Start();
		server.ForceUpdate = true;
		Assert.True(Play.Until(() => Play.Shown("GameActivator/CanvasTranform/MessageBoxStatic")));
		Assert.Equal(server.ForceUpdateMessage, Text("GameActivator/CanvasTranform/MessageBoxStatic/MessageText"));
		Play.Do("click GameActivator/CanvasTranform/MessageBoxStatic/CloseButton");
		// Single() also checks that exactly one URL was opened.
		Assert.Equal(server.ForceUpdateUrl, Application.OpenedURLs.Single());
		// The result is ignored. The two-unit wait only gives the login a chance to appear, and
		// the next line asserts that it did not.
		Play.Until(LoginShown, 2);
		Assert.False(LoginShown());
	}

	[Fact]
	public void AConfigErrorShowsABoxWhoseButtonFetchesTheConfigAgain()
	{
		var server = Play.Start();
		server.ConfigCode = 1;
		Assert.True(Play.Until(() => Play.Shown("GameActivator/MessageBoxStatic")));
		// The box text is compared exactly, including the version suffix.
		Assert.Equal("Lỗi config 2 (version:1.0.0)", Text("GameActivator/MessageBoxStatic/MessageText"));
		// The error code is cleared before the click, so the refetch the button starts can succeed
		// and reach the login.
		server.ConfigCode = 0;
		Play.Do("click GameActivator/MessageBoxStatic/CloseButton");
		Assert.True(Play.Until(LoginShown), "the config is not fetched again");
	}

	[Fact]
	public void LocalResourcesSkipTheAssetBundlesAndTakeTheAtlasFromTheScene()
	{
		Play.Start();
		// Waits for BCLoading as well as the object, since resource state is read only once
		// loading is attached.
		Assert.True(Play.Until(() => Play.Find("GameActivator") != null && Play.Find("GameActivator").GetComponent<BCLoading>() != null));
		var activator = Play.Find("GameActivator").GetComponent<GameActivator>();
		Assert.True(BCResource.Api.IsLocalResource);
		Assert.False(BaseLoader2.IsInternalResource);
		// Assert.Same checks reference identity: the UI atlas is the scene's own object, not a
		// copy loaded from a bundle.
		Assert.Same(activator.AtlasPrefferrence.objectReference, BCResource.Api.AtlasUI);
		Sprite back = null;
		// LoadAsset2D reports through a callback, so it runs as a coroutine on the resource
		// singleton and the test polls the captured variable.
		BCResource.Api.StartCoroutine(BCResource.Api.LoadAsset2D("battle_back_1", sprite => back = sprite));
		Assert.True(Play.Until(() => back != null));
		Assert.Equal("battle_back_1", back.name);
	}

	[Fact]
	public void LoadingPreloadsConfigsLocalisationPrefabsAndSounds()
	{
		Play.Start();
		Assert.True(Play.Until(LoginShown));
		var config = BCCache.Api.DataConfig;
		Assert.Equal(11, config.Shop.Count);
		// Assert.Equal compares the sequences element by element, so the distinct charge units
		// must come out in this order.
		Assert.Equal(new[] { EnumChargeUnit.Gold, EnumChargeUnit.Diamond, EnumChargeUnit.Ticket, EnumChargeUnit.Medal }, config.Shop.Select(s => s.ChargeUnit).Distinct());
		Assert.True(config.Shop.Single(s => s.ShopId == 103 && s.Key == "consumable").IsHidden);
		// Sorted first so that the dictionary's own key order does not matter.
		Assert.Equal(new[] { 0, 1, 2, 3 }, config.VipInfo.Keys.OrderBy(k => k));
		Assert.Equal(2, config.VipInfo[1].Gun.ID);
		Assert.Equal(2, config.Skins.GunGroups.Count);
		Assert.Equal(4, config.CenterButtonViewDatas.Count);
		Assert.Equal(4, config.StationData.Count);
		Assert.True(config.PKData.ContainsKey(1) && config.Challenges.Count == 2 && config.TournamentDatas.Count == 3 && config.SkillInfos.Count == 9);
		Assert.True(config.RawDataConfig.ContainsKey("event_30_1"));
		Assert.Equal(4, BCConfig.Api.M_UserGiftPosition.UserPositions.Count);
		Assert.Equal(new[] { 1, 2 }, BCConfig.Api.M_SkinDemoData.FishKinds);
		Assert.NotNull(BCConfig.Api.M_FishData.GetFishDataFromKind(1)["swim"]);
		Assert.NotNull(BCConfig.Api.M_FishPathData.GetFishPathFromKind("2"));
		Assert.Equal("vn", LanguageManager.api.GetLocale());
		Assert.Equal("Mật khẩu không đúng", LanguageManager.api.GetKey("ID_SERVICE_LOGIN_WRONG_PASSWORD"));
		Assert.NotNull(BCCache.Api.GetEffect("LoadingImage"));
		// The clip table is a private field, so it is read by reflection from the BCSound instance
		// and cast to IDictionary for key lookups.
		var clips = (System.Collections.IDictionary)typeof(Studio.Sound.SSoundManager).GetField("_clips", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(BCSound.Api);
		Assert.True(clips.Contains("button3") && clips.Contains("Lobby"));
	}

	[Fact]
	public void ControllerInitStartsTheServicesAndOpensTheUiScene()
	{
		var server = Play.Start();
		Assert.True(Play.Until(() => BCViewHelper.Api != null && BCViewHelper.Api.isActiveAndEnabled));
		Assert.True(BCGameController.Api.IsInit);
		Assert.Equal(server.WebUrl, BCWebService.Api.WebUrl);
		Assert.True(Play.Until(() => PlayerPrefs.HasKey("UPDATE_FIRST_OPEN")));
		// Exactly one first-open record on the server: the PlayerPrefs flag and the server call
		// happen once per fresh start.
		Assert.Equal(1, server.Locked(s => s.FirstOpens.Count));
	}

	[Fact]
	public void TheUiRootShowsTheLoginAndUnloadsTheLoadingScene()
	{
		Play.Start();
		Assert.True(Play.Until(LoginShown));
		// The loading scene's root is gone once the UI root has taken over.
		Assert.True(Play.Until(() => Play.Find("GameActivator") == null));
		Assert.Equal("Login", BCViewHelper.Api.Main.CurrentState);
		// The state is already Login, but only the TapToStart layer is visible.
		Assert.False(Play.Shown(LoginView));
	}

	[Fact]
	public void MessageConfirmSpinnerAndFlyTextShowAndGo()
	{
		Play.Start();
		Assert.True(Play.Until(LoginShown));
		var ui = BCViewHelper.Api;
		int closed = 0, confirmed = 0;

		ui.ShowMessageBox("Hello", () => closed++);
		Assert.Equal("Hello", Text("BCViewHelper/System/MessageBox/MessageText"));
		Play.Do("click BCViewHelper/System/MessageBox/CloseButton");
		// Closing is animated or deferred, so the test polls up to one unit for the box to
		// disappear before counting callbacks.
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/System/MessageBox") == null, 1));
		Assert.Equal(1, closed);

		ui.ShowConfirmBox("Sure?", () => confirmed++, () => closed++);
		Assert.Equal("Sure?", Text("BCViewHelper/System/ConfirmBox/MessageText"));
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/System/ConfirmBox") == null, 1));
		ui.ShowConfirmBox("Again?", () => confirmed++, () => closed++);
		Play.Do("click BCViewHelper/System/ConfirmBox/CloseButton");
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/System/ConfirmBox") == null, 1));
		Assert.Equal(1, confirmed);
		// One close comes from the message box and one from the second confirm box's close button.
		// The first confirm box's confirm button gives confirmed = 1.
		Assert.Equal(2, closed);

		ui.ShowLoading();
		Assert.True(Play.Shown("BCViewHelper/System/Loading"));
		ui.HideLoading();
		// Show and hide take effect at once, so no polling is needed here.
		Assert.False(Play.Shown("BCViewHelper/System/Loading"));

		ui.ShowFlyText("+100", Color.white);
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/__flyText")));
		Assert.Equal("+100", Text("BCViewHelper/System/__flyText"));
		// The fly text removes itself; four units is the upper bound allowed.
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/System/__flyText") == null, 4));
	}

	[Fact]
	public void TapToStartOpensTheLoginForm()
	{
		Play.Start();
		Assert.True(Play.Until(LoginShown));
		Assert.Equal("Chạm để bắt đầu", Text("BCViewHelper/Main/Login/TapToStart/PoppingText"));
		Assert.False(Play.Shown(LoginView));
		// Clicking an inactive object returns an error naming the full resolved path, which shows
		// the console expands short paths under BCViewHelper/Main.
		Assert.Equal("BCViewHelper/Main/Login/LoginView/LoginButton is not active", Play.Do("click Login/LoginView/LoginButton"));
		Play.Do("click Login/TapToStart");
		Assert.True(Play.Shown(LoginView + "/inputAccount") && Play.Shown(LoginView + "/inputPass") && Play.Shown(LoginView + "/LoginButton"));
	}

	[Fact]
	public void LoginWithAccountAndPasswordShowsTheLobbyWithNameAndGold()
	{
		Play.Start();
		LogIn("player1", "123456");
		Assert.True(Play.Until(CentralShown));
		Assert.False(LoginShown());
		Assert.Equal("Player One", Text("Central/PlayerInfo/txtName"));
		// Currency values are shown with comma thousands separators.
		Assert.Equal("500,000", Text("Central/ChargeGold/txtValue"));
		Assert.Equal("120", Text("Central/ChargeDiamond/txtValue"));
		Assert.Equal("Bắn cá", Text("Central/BanCa/Text"));
		Assert.False(Play.Shown("BCViewHelper/System/Loading"));
		// A successful login stores the account in obscured prefs under "login"; the kick test
		// later checks that this key is removed.
		Assert.Contains("player1", ObscuredPrefs.GetString("login"));
	}

	[Fact]
	public void WrongPasswordShowsTheServersMessageAndNoLobby()
	{
		Play.Start();
		LogIn("player1", "wrong");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/MessageBox")));
		Assert.Equal("Mật khẩu không đúng", Text("BCViewHelper/System/MessageBox/MessageText"));
		// Gives the client one unit in which it could wrongly open the lobby, then checks that it
		// did not.
		Play.Until(CentralShown, 1);
		Assert.False(CentralShown());
		Assert.False(Play.Shown("BCViewHelper/System/Loading"));
		Play.Do("click MessageBox/CloseButton");

		// Only the account field is retyped before the second attempt, which must come back with
		// the unknown-account message instead of the password one.
		Play.Do("type Login/LoginView/inputAccount nobody");
		Play.Do("click Login/LoginView/LoginButton");
		Assert.True(Play.Until(() => Text("BCViewHelper/System/MessageBox/MessageText") == "Tài khoản không tồn tại"));
		Assert.False(CentralShown());
	}

	[Fact]
	public void NewAccountGetsACharacterThenTheLobby()
	{
		var server = Play.Start();
		LogIn("newbie", "123456");
		Assert.True(Play.Until(CentralShown));
		Assert.Equal("Newbie", Text("Central/PlayerInfo/txtName"));
		Assert.Equal("10,000", Text("Central/ChargeGold/txtValue"));
		// A new account's last-login time is set on the server only after character creation
		// finishes, so it is polled.
		Assert.True(Play.Until(() => server.Locked(s => s.FindAccount("newbie").Player.LastLoginGameMs > 0)));
		Assert.True(Play.Until(() => server.Locked(s => server.Lobby.Find("newbie").Ready && server.Chat.Find("newbie") != null)));
	}

	[Fact]
	public void ConnectionLossAndKickGoBackToTheLogin()
	{
		var server = Play.Start();
		LogIn("player1", "123456");
		Assert.True(Play.Until(CentralShown));
		CloseMessageBoxes();
		// The server drops the lobby session, and the client must show its disconnect text and
		// return to the login.
		server.Kick(server.Lobby.Find("player1"));
		Assert.True(Play.Until(() => Text("BCViewHelper/System/MessageBox/MessageText") == "Bạn đã bị ngắt kết nối khỏi máy chủ"));
		Play.Do("click MessageBox/CloseButton");
		Assert.True(Play.Until(LoginShown));
		Assert.False(CentralShown());
		// Being disconnected clears the saved login, unlike the successful login in the lobby
		// test, which stores it.
		Assert.False(ObscuredPrefs.HasKey("login"));

		LogIn("player1", "123456");
		Assert.True(Play.Until(CentralShown));
		// Waits until the new lobby session is ready, so the push below reaches this session and
		// not the kicked one.
		Assert.True(Play.Until(() => server.Locked(s => server.Lobby.Find("player1") != null && server.Lobby.Find("player1").Ready)));
		CloseMessageBoxes();
		var kick = new SFSObject();
		// A FORCE_APP payload with error code 0 and type KickUser. The client shows the "message"
		// value exactly as sent, then goes back to the login.
		kick.PutInt("ec", 0); kick.PutInt("type", (int)EnumBattleNotify.KickUser); kick.PutUtfString("message", "Kicked by admin");
		server.Push(GameServer.Server.LobbyZone, "player1", "FORCE_APP", kick);
		Assert.True(Play.Until(() => Text("BCViewHelper/System/MessageBox/MessageText") == "Kicked by admin"));
		Play.Do("click MessageBox/CloseButton");
		Assert.True(Play.Until(LoginShown));
		Assert.False(CentralShown());
	}
}
