using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The account features, from the start of the player, through the console and the GameServer stand-in.
public class AccountTests
{
	/// <summary>
	/// Paths that start with BCViewHelper are full paths. Short paths such as Register are passed
	/// to Play.Do as well as to Play.Shown and Play.Find.
	/// </summary>
	const string LoginView = "BCViewHelper/Main/Login/LoginView", Register = "Login/RegisterView", Box = "BCViewHelper/System/MessageBox";
	const string Info = "BCViewHelper/Popup/UserInfoFullView/UserInfo";

	/// <summary>
	/// Gives null when nothing is found at the path, so an equality assert on the result fails
	/// instead of throwing. An object found without a Text component would still throw here.
	/// </summary>
	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }
	static bool LoginShown() { return Play.Shown("BCViewHelper/Main/Login/TapToStart"); }
	static bool CentralShown() { return Play.Shown("BCViewHelper/Main/Central"); }
	/// <summary>
	/// The condition never holds, so this only lets the game run for the given seconds; the result
	/// is ignored.
	/// </summary>
	static void Wait(float seconds) { Play.Until(() => false, seconds); }

	/// <summary>
	/// Play.Do answers with a status string. Asserting its "clicked" or "typed" prefix makes a
	/// missing or unusable object fail the test at this step instead of at a later one.
	/// </summary>
	static void Click(string path) { Assert.StartsWith("clicked", Play.Do("click " + path)); }
	static void Type(string path, string text) { Assert.StartsWith("typed", Play.Do("type " + path + " " + text)); }

	static void OpenLoginForm()
	{
		Assert.True(Play.Until(LoginShown), "the login screen is not shown");
		Click("Login/TapToStart");
	}

	static void LogIn(string user, string password)
	{
		OpenLoginForm();
		Type("Login/LoginView/inputAccount", user);
		Type("Login/LoginView/inputPass", password);
		Click("Login/LoginView/LoginButton");
	}

	// Waits for the message box and returns its text, closing it.
	static string Message()
	{
		// After the close click, the short wait lets the box go away before the caller's next
		// step.
		Assert.True(Play.Until(() => Play.Shown(Box)), "no message box");
		var text = Text(Box + "/MessageText");
		Click("MessageBox/CloseButton");
		Wait(0.1f);
		return text;
	}

	static void CloseMessageBoxes()
	{
		Wait(0.5f);
		// The clicks go through Play.Do with no assert, so a box that vanishes between the check
		// and the click does not fail the test. The limit of five clicks ends the loop if boxes
		// keep appearing.
		for (int i = 0; i < 5 && Play.Find(Box) != null; i++) { Play.Do("click " + Box + "/CloseButton"); Wait(0.1f); }
	}

	// player1 in the lobby, then the lobby's user-info button: the Info tab.
	static GameServer.Server OpenUserInfo()
	{
		// Closes whatever boxes appear on entering the lobby before clicking the user-info button,
		// and closes again once the Info tab is shown.
		var server = Play.Start();
		LogIn("player1", "123456");
		Assert.True(Play.Until(CentralShown));
		CloseMessageBoxes();
		Wait(1);
		Click("Central/PlayerInfo/ShowUserInfo");
		Assert.True(Play.Until(() => Play.Shown(Info)));
		CloseMessageBoxes();
		return server;
	}

	[Fact]
	public void TermsPopupAsksOnceAndConfirmSavesTheAgreement()
	{
		var server = Play.Start();
		Assert.True(Play.Until(LoginShown));
		BCResource.Api.IsLocalResource = false;   // as an asset-bundle build: local resources skip the terms
		Click("Login/TapToStart");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/GameCondition")));
		Click("GameCondition/AgreementInfoButton");
		// The expected URL is the server's ServiceConfigUrl with "/mobile/api" swapped for
		// "/terms". It is compared with the last URL the game asked Application to open.
		Assert.Equal(server.ServiceConfigUrl.Replace("/mobile/api", "/terms"), Application.OpenedURLs.Last());
		Click("GameCondition/ConfirmButton");
		Assert.False(Play.Shown("BCViewHelper/PopupNotify/GameCondition"));
		// Confirming stores the agreement under this key. The second tap on TapToStart below then
		// checks, after 0.5 s, that the popup does not come back.
		Assert.True(ObscuredPrefs.HasKey("condition_and_agreement"));
		Click("Login/LoginView/CloseButton");
		Click("Login/TapToStart");
		Wait(0.5f);
		Assert.False(Play.Shown("BCViewHelper/PopupNotify/GameCondition"));
	}

	[Fact]
	public void FacebookLoginNeedsTheSignInThenReachesTheLobby()
	{
		Play.Start();
		OpenLoginForm();
		Click("Login/LoginView/LoginFacebookButton");
		// With no test token set, the Facebook button fails with a message box and the lobby is
		// not reached.
		Assert.Equal("Đăng nhập Facebook thất bại", Message());
		Assert.False(CentralShown());
		FB.SetTestToken("100004", "fb-token-100004");
		try
		{
			Click("Login/LoginView/LoginFacebookButton");
			Assert.True(Play.Until(CentralShown));
			Assert.Equal("Fisher FB", Text("Central/PlayerInfo/txtName"));
			Assert.Contains("fb-token-100004", ObscuredPrefs.GetString("facebook"));
		}
		finally { FB.SetTestToken(null, null); FB.LogOut(); }
	}

	[Fact]
	public void QuickPlayLogsInTheDevicesTrialAccount()
	{
		var server = Play.Start();
		OpenLoginForm();
		Click("Login/LoginView/QuickPlayButton");
		Assert.True(Play.Until(CentralShown));
		// Single also asserts that exactly one Trial account exists after quick play. Its DeviceId
		// must be Unity's device identifier.
		var guest = server.Locked(s => s.Accounts.Single(a => a.Type == GameServer.UserType.Trial));
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, guest.DeviceId);
		Assert.Equal(guest.Nick, Text("Central/PlayerInfo/txtName"));
		Assert.Equal(EnumUserType.Trial, BCModel.Api.AccountInfo.UserLoginType);
	}

	// The next start logs in by itself with the saved login of each type (an Sdk login is left to its SDK: the login screen).
	[Theory]
	[InlineData(EnumUserType.Normal, "Player One")]
	[InlineData(EnumUserType.Facebook, "Fisher FB")]
	[InlineData(EnumUserType.Trial, "Guest1005")]
	[InlineData(EnumUserType.Sdk, null)]
	public void SavedLoginLogsInByItselfAtTheNextStart(EnumUserType type, string nick)
	{
		Play.Start();
		OpenLoginForm();
		if (type == EnumUserType.Normal) LogIn("player1", "123456");
		if (type == EnumUserType.Trial) Click("Login/LoginView/QuickPlayButton");
		if (type == EnumUserType.Facebook) { FB.SetTestToken("100004", "fb-token-100004"); Click("Login/LoginView/LoginFacebookButton"); }
		// Clears the Facebook token before the restart, so the Facebook case below can reach the
		// lobby only through the saved login.
		FB.SetTestToken(null, null); FB.LogOut();
		// For Sdk no real login happens: the saved login is written straight into prefs with
		// login_type 3, and the lobby is not awaited.
		if (type == EnumUserType.Sdk) ObscuredPrefs.SetString("login", "{\"login_name\":\"sdk1\",\"login_pass\":\"\",\"login_type\":3}");
		else Assert.True(Play.Until(CentralShown));
		var prefs = PlayerPrefs.FilePath;

		var server = Play.Start();
		// Puts the first run's PlayerPrefs file back after the new Play.Start, so the second run
		// sees the login that the first run saved.
		PlayerPrefs.FilePath = prefs;
		// A null nick is the Sdk case. The login screen must show, and after one more second the
		// lobby must still be absent.
		if (nick == null)
		{
			Assert.True(Play.Until(LoginShown));
			Wait(1);
			Assert.False(CentralShown());
			return;
		}
		Assert.True(Play.Until(CentralShown));
		Assert.Equal(nick, Text("Central/PlayerInfo/txtName"));
		Assert.Equal(type, BCModel.Api.AccountInfo.UserLoginType);
	}

	[Fact]
	public void RegisterWithTheCaptchaCreatesTheAccountAndLogsIn()
	{
		var server = Play.Start();
		OpenLoginForm();
		Click("Login/LoginView/RegisterButton");
		Assert.True(Play.Until(() => server.Locked(s => s.Captchas.Values.Any(c => c.ImageServed))));
		Assert.True(Play.Until(() => Play.Shown(Register + "/imgCaptcha")));
		Type(Register + "/FAccount/InputField", "fisher9");
		Type(Register + "/FNick/InputField", "Fisher Nine");
		Type(Register + "/FPass/InputField", "654321");
		Type(Register + "/FRePass/InputField", "654321");
		Type(Register + "/FCaptcha/InputField", "4827");
		Click(Register + "/RegisterButton");
		Assert.True(Play.Until(CentralShown));
		Assert.Equal("Đăng ký thành công", Message());
		Assert.Equal("Fisher Nine", Text("Central/PlayerInfo/txtName"));
		// The server stores the password exactly as it was typed.
		Assert.Equal("654321", server.Locked(s => s.FindAccount("fisher9").Password));
	}

	[Fact]
	public void RegisterShowsMissingFieldsAndTheServersFieldErrors()
	{
		var server = Play.Start();
		OpenLoginForm();
		Click("Login/LoginView/RegisterButton");
		Assert.True(Play.Until(() => Play.Shown(Register + "/imgCaptcha")));
		Type(Register + "/FAccount/InputField", "player2");
		// With only the account field filled, the client shows its missing-fields message.
		Click(Register + "/RegisterButton");
		Assert.Equal("Vui lòng nhập đầy đủ thông tin", Message());

		// This second submit has three faults at once: a taken account name, a repeated password
		// that differs, and a wrong captcha. Each of these fields must show its own reason, while
		// nick and password show valid icons.
		Type(Register + "/FNick/InputField", "Someone New");
		Type(Register + "/FPass/InputField", "654321");
		Type(Register + "/FRePass/InputField", "654320");
		Type(Register + "/FCaptcha/InputField", "0000");
		Click(Register + "/RegisterButton");
		Assert.True(Play.Until(() => Play.Shown(Register + "/FAccount/InvalidIcon")));
		CloseMessageBoxes();
		Assert.Equal("Tên tài khoản đã tồn tại", Text(Register + "/FAccount/ReasonText"));
		Assert.Equal("Mật khẩu nhập lại không khớp", Text(Register + "/FRePass/ReasonText"));
		Assert.Equal("Mã xác nhận không đúng", Text(Register + "/FCaptcha/ReasonText"));
		Assert.True(Play.Shown(Register + "/FNick/ValidIcon") && Play.Shown(Register + "/FPass/ValidIcon"));
		Assert.False(CentralShown());
		// No account is added by the refused registration, so the count stays at the 4 the test
		// expects.
		Assert.Equal(4, server.Locked(s => s.Accounts.Count));
	}

	[Fact]
	public void ForgotPasswordMailsANewPasswordToTheAccountsEmail()
	{
		var server = Play.Start();
		OpenLoginForm();
		Click("Login/LoginView/ForgorPassButton");
		Type("Login/ForgotPassView/FAccount/InputField", "player1");
		Type("Login/ForgotPassView/FEmail/InputField", "other@example.com");
		Click("Login/ForgotPassView/SendButton");
		// An email that does not match the account is refused. The matching one stores a new
		// password on the server and records one mail in the form "email: user / password".
		Assert.Equal("Email không đúng với tài khoản", Message());
		Type("Login/ForgotPassView/FEmail/InputField", "player1@example.com");
		Click("Login/ForgotPassView/SendButton");
		Assert.Equal("Mật khẩu mới đã được gửi tới email của bạn", Message());
		Assert.True(Play.Shown(LoginView) && !Play.Shown("BCViewHelper/Main/Login/ForgotPassView"));
		var password = server.Locked(s => s.FindAccount("player1").Password);
		Assert.Equal("player1@example.com: player1 / " + password, server.Locked(s => s.PasswordMails.Single()));
		// The login view is still open after the mail is sent, so the new password is typed into
		// it directly.
		Type("Login/LoginView/inputAccount", "player1");
		Type("Login/LoginView/inputPass", password);
		Click("Login/LoginView/LoginButton");
		Assert.True(Play.Until(CentralShown));
	}

	[Fact]
	public void LogoutFromSettingsGoesBackToTheLogin()
	{
		var server = Play.Start();
		LogIn("player1", "123456");
		Assert.True(Play.Until(CentralShown));
		CloseMessageBoxes();
		Wait(1);
		Click("Central/Setting/Feature");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Popup/SettingView")));
		Click("SettingView/LogoutButton");
		Assert.True(Play.Until(LoginShown));
		Assert.False(CentralShown());
		// Logging out removes the saved "login" pref. The lobby session ends asynchronously, so
		// the test waits until Lobby.Find gives null.
		Assert.False(ObscuredPrefs.HasKey("login"));
		Assert.True(Play.Until(() => server.Locked(s => server.Lobby.Find("player1") == null)));
	}

	[Fact]
	public void ChangePasswordChecksTheFieldsAndSavesTheNewPassword()
	{
		var server = OpenUserInfo();
		Click(Info + "/btnChangePassword");
		const string View = "ChangePasswordView";
		Type(View + "/OldPassword/InputField", "123456");
		Type(View + "/NewPassword/InputField", "abcdef");
		Type(View + "/ConfirmBCFieldView/InputField", "abcdeX");
		Click(View + "/UpdateButton");
		// A mismatch is shown inline in txtWarning, not in a box. The title check proves the view
		// is still open.
		Assert.Equal("Mật khẩu nhập lại không khớp", Text("BCViewHelper/PopupNotify/ChangePasswordView/txtWarning"));
		Assert.Equal("Đổi mật khẩu", Text("BCViewHelper/PopupNotify/ChangePasswordView/Title"));
		Type(View + "/OldPassword/InputField", "wrong1");
		Type(View + "/ConfirmBCFieldView/InputField", "abcdef");
		Click(View + "/UpdateButton");
		Assert.Equal("Mật khẩu cũ không đúng", Message());
		Type(View + "/OldPassword/InputField", "123456");
		Click(View + "/UpdateButton");
		Assert.Equal("Đổi mật khẩu thành công", Message());
		Assert.False(Play.Shown("BCViewHelper/PopupNotify/ChangePasswordView"));
		Assert.Equal("abcdef", server.Locked(s => s.FindAccount("player1").Password));
		// The saved login in prefs is rewritten with the new password.
		Assert.Contains("\"login_pass\":\"abcdef\"", ObscuredPrefs.GetString("login"));
	}

	[Fact]
	public void ChangeNickShowsTheNewNickAndRefusesATakenOne()
	{
		var server = OpenUserInfo();
		Click(Info + "/btnChangeNick");
		Type("ChangeNickView/inputNick", "Player Two");
		Click("ChangeNickView/btnUpdate");
		// "Player Two" is taken, so the name stays "Player One". The accepted "Captain" then shows
		// in the info tab, in the lobby and on player 1001 on the server.
		Assert.Equal("Tên nhân vật đã tồn tại", Message());
		Assert.Equal("Player One", Text(Info + "/txtName"));
		Type("ChangeNickView/inputNick", "Captain");
		Click("ChangeNickView/btnUpdate");
		Assert.True(Play.Until(() => Text(Info + "/txtName") == "Captain"));
		Assert.Equal("Captain", Text("Central/PlayerInfo/txtName"));
		Assert.Equal("Captain", server.Locked(s => s.FindPlayer(1001).Nick));
	}

	[Fact]
	public void ChangeAvatarShowsItAtOnceAndSavesItOnClose()
	{
		var server = OpenUserInfo();
		Click(Info + "/btnChangeAvatar");
		Assert.True(Play.Until(() => Play.Find("ChangeAvatarView/Scroller/_Container/_Line0/_Cell1/avatar_2") != null));
		// Cell2 carries the tick for the current avatar "3". Picking Cell1 changes the client's
		// model and tick at once, while the server keeps "3" until the view closes.
		Assert.True(Play.Shown("ChangeAvatarView/Scroller/_Container/_Line0/_Cell2/goTick"));
		Click("ChangeAvatarView/Scroller/_Container/_Line0/_Cell1/avatar_2");
		Assert.Equal("2", BCModel.Api.Player.InfoBase.Avatar);
		Assert.True(Play.Shown("ChangeAvatarView/Scroller/_Container/_Line0/_Cell1/goTick"));
		Assert.Equal("3", server.Locked(s => s.FindPlayer(1001).Avatar));
		Click("ChangeAvatarView/CloseButton");
		Assert.True(Play.Until(() => server.Locked(s => s.FindPlayer(1001).Avatar) == "2"));
		// Saving the avatar on close must not raise a message box.
		Assert.Null(Play.Find(Box));
	}

	// In a battle room: my seat's avatar opens the user info, the picked avatar shows at my seat at once; another player's
	// change (saved from their lobby) is pushed to the room and shows at their seat.
	[Fact]
	public void ChangeAvatarInBattleShowsAtTheSeatAndToTheRoom()
	{
		const string Seat = "BCViewHelper/Battle/Battle/UserInDeskList_";
		var server = Play.Start();
		LogIn("player1", "123456");
		Assert.True(Play.Until(CentralShown));
		CloseMessageBoxes();
		Wait(1.2f);
		Click("Central/BanCa/Feature");
		// Waits up to 60 s for player1 to sit ready in a battle room. Seat 0 is player1's own
		// seat.
		Assert.True(Play.Until(() => server.Locked(s => s.BattleRooms.Any(r => r.Users.Any(u => u.Name == "player1" && u.Ready))), 60));
		Func<int, string> avatar = seat => Play.Find(Seat + seat + "/AvatarImage").GetComponent<BCDynamicImage>().AssetName;
		Assert.Equal("avatar_3", avatar(0));
		Click(Seat + "0/AvatarImage");
		Assert.True(Play.Until(() => Play.Shown(Info)));
		Click(Info + "/btnChangeAvatar");
		Assert.True(Play.Until(() => Play.Find("ChangeAvatarView/Scroller/_Container/_Line0/_Cell1/avatar_2") != null));
		Click("ChangeAvatarView/Scroller/_Container/_Line0/_Cell1/avatar_2");
		Assert.Equal("avatar_2", avatar(0));
		Click("ChangeAvatarView/CloseButton");
		Assert.True(Play.Until(() => server.Locked(s => s.FindPlayer(1001).Avatar) == "2", 60));

		// Setting the token on the server lets the two SmartfoxServerClient objects log player2
		// into the battle and lobby zones without a web login, because zone login compares the
		// password with Account.Token.
		server.Locked(s => s.FindAccount("player2").Token = "token-2");
		var battle = new GameObject("player2").AddComponent<SmartfoxServerClient>();
		battle.Init("127.0.0.1", server.SfsPort, "player2", 1, "token-2", GameServer.Server.BattleZone, "", "vn", "1.0.0");
		var lobby = new GameObject("player2 lobby").AddComponent<SmartfoxServerClient>();
		lobby.Init("127.0.0.1", server.SfsPort, "player2", 1, "token-2", GameServer.Server.LobbyZone, "", "vn", "1.0.0");
		Assert.True(Play.Until(() => server.Locked(s => server.Battle.Find("player2") != null && server.Lobby.Find("player2") != null), 60));
		// QUICK_PLAY followed by BROADCAST_READY seats player2, whose avatar then shows at seat 1.
		battle.Send("QUICK_PLAY");
		battle.Send(d => { }, "BROADCAST_READY");
		Assert.True(Play.Until(() => Play.Shown(Seat + "1") && avatar(1) == "avatar_2", 60));
		// The change is sent on player2's lobby connection and must reach the battle room at seat
		// 1, leaving seat 0 as it was.
		lobby.Send("CHANGE_AVATAR", "id", "4");
		Assert.True(Play.Until(() => avatar(1) == "avatar_4", 60));
		Assert.Equal("avatar_2", avatar(0));
	}

	[Fact]
	public void GiftCodeWorksOnceAndGivesItsGold()
	{
		var server = OpenUserInfo();
		Click(Info + "/btnGiftCode");
		Type("GiftCodeView/GiftCodeInput", "BCGIFT2026");
		Click("GiftCodeView/ConfirmButton");
		Assert.Equal("Chúc mừng bạn đã nhận quà từ mã quà tặng", Message());
		// The gold label uses comma grouping. The gold reaches 550,000 after the code is used.
		Assert.True(Play.Until(() => Text(Info + "/txtGold") == "550,000"));
		Assert.Equal(550000, server.Locked(s => s.FindPlayer(1001).Gold));
		Click(Info + "/btnGiftCode");
		Type("GiftCodeView/GiftCodeInput", "BCGIFT2026");
		Click("GiftCodeView/ConfirmButton");
		Assert.Equal("Mã quà tặng đã được sử dụng", Message());
		Click(Info + "/btnGiftCode");
		Type("GiftCodeView/GiftCodeInput", "NOSUCHCODE");
		Click("GiftCodeView/ConfirmButton");
		Assert.Equal("Mã quà tặng không đúng", Message());
		// Neither the reused code nor the unknown code changes the gold.
		Assert.Equal(550000, server.Locked(s => s.FindPlayer(1001).Gold));
	}
}
