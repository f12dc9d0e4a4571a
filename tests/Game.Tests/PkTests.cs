/*
 * Plays PK matches end to end. The game, logged in through Play, presses the PK button and pays
 * the fee, while extra players join as their own SmartFox clients wrapped in Other. The server's
 * state is read under its lock to check gold, seats, rooms and the queue. Other records each
 * pushed command in order, so Wait and Ask can look for a reply after a given index. PkBattle
 * chains login, pairing, the room start and entering the battle for the battle tests, and Dispose
 * disconnects the extra clients and leaves any shown battle so the next test starts in the lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// PK (player against player) from the start of the player, through the PK zone of the GameServer stand-in.
// The game plays player1 (player2 when alone); the other players are SmartFox clients of the test in the PK zone.
public class PkTests : IDisposable
{
	/// <summary>
	/// Static so the Other instances made inside helpers can register their clients; xUnit calls
	/// Dispose after each test, which empties it again.
	/// </summary>
	static readonly List<SmartfoxServerClient> Clients = new List<SmartfoxServerClient>();

	// The other players' connections end with the test, and the game leaves a PK battle still shown (a test ending inside
	// it leaves the next test's battle-zone login hanging).
	public void Dispose()
	{
		foreach (var c in Clients) c.Disconnect();
		Clients.Clear();
		// The battle controller being present means a PK battle is still up; after leaving, it
		// waits for the lobby's central view to show and the battle to hide.
		if (BCBattleController.Api != null) { BCPKController.Api.Leave(); Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && !Play.Shown(Battle)); }
	}

	const string PkButton = "BCViewHelper/Main/Central/PK", Room = "BCViewHelper/Popup/PKWaitingRoomView", Box = "BCViewHelper/System/MessageBox";

	/// <summary>
	/// Returns null when the path is not found, so assertions can compare against null; the found
	/// object must carry a Text component.
	/// </summary>
	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	static GameServer.Server LogIn(string user, Action<GameServer.GameState> setup = null)
	{
		var server = Play.LogIn(user, setup);
		// An always-false condition just runs the loop for one second, giving the login pushes and
		// their message boxes time to arrive before they are closed.
		Play.Until(() => false, 1);
		CloseBoxes();
		return server;
	}

	static void CloseBoxes()
	{
		// Closes at most five stacked message boxes, running 0.1 s after each click so that a box
		// queued behind can appear.
		for (int i = 0; i < 5 && Play.Find(Box) != null; i++) { Play.Do("click " + Box + "/CloseButton"); Play.Until(() => false, 0.1f); }
	}

	// The PK button, the fee confirm, accept: the game joins the PK zone and match-making.
	static void JoinPk()
	{
		// The console answers with a string starting with "clicked" when the button was hit.
		Assert.StartsWith("clicked", Play.Do("click " + PkButton + "/PkButton"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Popup/PKConfirm")));
		Assert.StartsWith("clicked", Play.Do("click PKConfirm/AccepButton"));
	}

	/// <summary>
	/// Reads the account's gold under the server's lock.
	/// </summary>
	static long Gold(GameServer.Server server, string user) { return server.Locked(s => s.FindAccount(user).Player.Gold); }

	// Another player: a SmartFox client of its own in the PK zone.
	sealed class Other
	{
		/// <summary>
		/// Every dispatched command with its data, in arrival order; Wait's from and Ask's count
		/// are indices into this list.
		/// </summary>
		public readonly List<KeyValuePair<string, Dictionary<string, object>>> Got = new List<KeyValuePair<string, Dictionary<string, object>>>();
		public readonly SmartfoxServerClient Client;

		public Other(GameServer.Server server, string user)
		{
			server.Locked(s => s.FindAccount(user).Token = "token-" + user);
			Client = new GameObject(user).AddComponent<SmartfoxServerClient>();
			Clients.Add(Client);
			// Registered before Init so the PK_EVENT_INFO sent on joining is caught.
			Client.RegisterDispatchEvent((cmd, d, cb) => Got.Add(new KeyValuePair<string, Dictionary<string, object>>(cmd, d)));
			Client.Init("127.0.0.1", server.SfsPort, user, 1, "token-" + user, GameServer.Server.PkZone, "", "vn", "1.0.0");
			// The constructor returns only once the PK zone has sent its event info, so the client
			// is logged in.
			Assert.NotNull(Wait("PK_EVENT_INFO"));
		}

		/// <summary>
		/// Gives null when the command never arrived, since the default pair has a null Value.
		/// </summary>
		public Dictionary<string, object> Last(string cmd) { return Got.LastOrDefault(x => x.Key == cmd).Value; }
		public Dictionary<string, object> Wait(string cmd, int from = 0)
		{
			// Waits up to 120 s in 1 ms frames; on timeout FirstOrDefault gives null, which
			// callers assert on or index into.
			Real(() => Got.Skip(from).Any(x => x.Key == cmd), 120);
			return Got.Skip(from).FirstOrDefault(x => x.Key == cmd).Value;
		}
		/// <summary>
		/// The count is taken before sending so only a reply after this request matches; for
		/// example, the second PK_USER_CATCH_FISH reply is found past the first one.
		/// </summary>
		public Dictionary<string, object> Ask(string cmd, params object[] kv) { int n = Got.Count; Client.Send(cmd, kv); return Wait(cmd, n); }
	}

	// The texts of the shown cells of a DynamicScroller.
	static string[] Cells(string scroller, string text)
	{
		// Only the first four cells of the first line are read, and hidden ones are dropped, so
		// the length is the number of cells shown.
		return Enumerable.Range(0, 4).Select(i => scroller + "/_Container/_Line0/_Cell" + i + "/" + text).Where(Play.Shown).Select(Text).ToArray();
	}

	// Frames of 1 ms: the game clock keeps to the server's real time (the fish are timed by it: one born over 5 s ago is gone).
	static bool Real(Func<bool> condition, float seconds) { return Loop.RunUntil(condition, seconds, 0.001f); }

	/// <summary>
	/// Convert accepts whichever numeric type the decoded data holds, such as int or long.
	/// </summary>
	static int Int(Dictionary<string, object> d, string key) { return Convert.ToInt32(d[key]); }
	static long Long(Dictionary<string, object> d, string key) { return Convert.ToInt64(d[key]); }

	[Fact]
	public void PkButtonAppearsWhenThePkEventStarts()
	{
		// With the event cleared at setup, no PK button shows after login.
		var server = LogIn("player1", s => s.PkEvent = null);
		Assert.False(Play.Shown(PkButton));
		server.Locked(s => s.PkEvent = new GameServer.PkEvent { Id = 1, Fee = 1000 });
		// Push reports whether player1 in the lobby zone was sent the start.
		Assert.True(server.Push(GameServer.Server.LobbyZone, "player1", "PK_EVENT_START", GameServer.Sfs.Obj("ec", 0, "id", 1)));
		Assert.True(Play.Until(() => Play.Shown(PkButton)));
		Assert.Equal(1000, BCPKController.Api.CurrentPKData.Fee);

		LogIn("player1");   // the seeded event: pushed at the lobby login
		Assert.True(Play.Until(() => Play.Shown(PkButton)));
	}

	[Fact]
	public void ConfirmingTheFeeStartsMatchMakingWithACountdownThatTheButtonCancels()
	{
		var server = LogIn("player1", s => s.PkEvent.BotSeconds = 60);   // the offline player2 would fill in only after BotSeconds
		Assert.StartsWith("clicked", Play.Do("click " + PkButton + "/PkButton"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Popup/PKConfirm")));
		// The 1000 fee is shown with a group separator.
		Assert.Equal("1,000", Text("PKConfirm/Money"));
		Assert.Equal(new[] { "1,800", "900", "0" }, new[] { "1", "2", "3" }.Select(r => Text("PKConfirm/PricePool/" + r + "/PriceText")));
		Assert.StartsWith("clicked", Play.Do("click PKConfirm/AccepButton"));
		Assert.True(Play.Until(() => Play.Shown(PkButton + "/PKFindingMatch")));
		// Right after joining, the countdown reads between 00:20 and 00:39.
		Assert.Matches("^Đang tìm trận 00:[23][0-9]$", Text(PkButton + "/PKFindingMatch/CountingText"));
		Assert.Equal(GAME_STATE.PK, BCConfig.Api.LobbyState);
		// player1's 500000 less the 1000 fee is 499000; the server deducts first, and the game's
		// own copy catches up on the next line.
		Assert.Equal(499000, Gold(server, "player1"));
		Assert.True(Play.Until(() => BCModel.Api.Player.InfoBase.Gold == 499000));

		Assert.StartsWith("clicked", Play.Do("click " + PkButton + "/PkButton"));   // cancel
		Assert.False(Play.Shown(PkButton + "/PKFindingMatch"));
		// Cancelling removes player1 from the PK zone and refunds the fee back to 500000.
		Assert.True(Play.Until(() => server.Pk.Find("player1") == null && Gold(server, "player1") == 500000));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.LobbyState);
	}

	[Fact]
	public void MatchMakingAloneTimesOutWithNotEnoughUsers()
	{
		var server = LogIn("player2");
		JoinPk();
		Assert.True(Play.Until(() => Play.Shown(PkButton + "/PKFindingMatch")));
		// Alone, matchmaking ends with the not-enough-players box within 40 s, and player2's 20000
		// gold is refunded.
		Assert.True(Play.Until(() => Play.Find(Box) != null, 40));
		Assert.Equal("Không đủ người chơi, vui lòng thử lại sau", Text(Box + "/MessageText"));
		Assert.False(Play.Shown(PkButton + "/PKFindingMatch"));
		Assert.True(Play.Until(() => server.Pk.Find("player2") == null && Gold(server, "player2") == 20000));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.LobbyState);
	}

	[Fact]
	public void JoiningWithoutTheFeeIsRefused()
	{
		// 999 is below the 1000 fee.
		var server = LogIn("player2", s => s.FindAccount("player2").Player.Gold = 999);
		JoinPk();
		Assert.True(Play.Until(() => Play.Find(Box) != null));
		Assert.Equal("Không đủ phí tham gia PK", Text(Box + "/MessageText"));
		Assert.True(Play.Until(() => server.Pk.Find("player2") == null));
		Assert.Equal(999, Gold(server, "player2"));
		// A refused join never reaches the queue.
		Assert.Empty(server.Locked(s => s.PkQueue));
		Assert.False(Play.Shown(PkButton + "/PKFindingMatch"));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.LobbyState);
	}

	[Fact]
	public void WaitingRoomPairsThePlayersShowsJoinsAndLeavesAndIsCancelledWhenTooFewStay()
	{
		var server = LogIn("player1", s => s.PkEvent.RoomSeconds = 60);
		var two = new Other(server, "player2");
		// The first player to join matchmaking is told 30 seconds are left.
		Assert.Equal(30, Int(two.Ask("PK_JOIN_MATCH_MAKING"), "timeLeft"));
		JoinPk();
		Assert.True(Play.Until(() => Play.Shown(Room)));
		Func<string[]> names = () => Cells(Room + "/Scroller", "Name");
		Assert.True(Play.Until(() => names().Length == 2));
		// player2 is listed first because it joined first.
		Assert.Equal(new[] { "Player Two", "Player One" }, names());
		Assert.Equal("Người chơi 2/3", Text(Room + "/PlayerCountText"));
		Assert.Equal("Sẵn sàng", Text(Room + "/Scroller/_Container/_Line0/_Cell1/Status"));
		Assert.Equal(new[] { "1,800", "900", "0" }, Enumerable.Range(0, 3).Select(i => Text(Room + "/PriceView/Scroller/_Container/_Line0/_Cell" + i + "/PriceText")));
		// Wait scans from the start of the list, so the join notice is found whenever it came.
		Assert.Equal("Player One", two.Wait("PK_ROOM_WAIT_USER_JOIN")["nick"]);

		var three = new Other(server, "fb_100004");
		Assert.NotNull(three.Ask("PK_JOIN_MATCH_MAKING"));
		Assert.Equal(3, ((List<object>)three.Wait("PK_ROOM_WAIT_INFO")["playerinfo"]).Count);
		Assert.True(Play.Until(() => names().Length == 3));
		Assert.Equal("Fisher FB", names()[2]);
		// Dropping the connection in the waiting room removes fb_100004 from the list and leaves
		// its gold at 80000.
		three.Client.Disconnect();
		Assert.True(Play.Until(() => names().Length == 2));
		Assert.Equal(80000, Gold(server, "fb_100004"));

		Assert.StartsWith("clicked", Play.Do("click " + Room + "/HelpButton"));
		Assert.Equal("Người có nhiều điểm PK nhất khi hết giờ hoặc hết đạn sẽ thắng giải", Text(Box + "/MessageText"));
		CloseBoxes();
		// Closing the room as player1 leaves only player2, too few, so the room is cancelled and
		// both fees come back.
		Assert.StartsWith("clicked", Play.Do("click " + Room + "/CloseButton"));
		Assert.False(Play.Shown(Room));
		Assert.NotNull(two.Wait("PK_ROOM_WAIT_CANCEL"));
		Assert.True(Play.Until(() => Gold(server, "player1") == 500000 && Gold(server, "player2") == 20000));
		Assert.Empty(server.Locked(s => s.PkRooms));
	}

	const string Battle = "BCViewHelper/Battle/Battle", Mine = Battle + "/UserInDeskList_1";   // player2 sat first: player1 at station 1

	// player1 (the game) and player2 (a client) paired; the room starts the battle; both enter it; fish come.
	static GameServer.Server PkBattle(out Other two, double battleSeconds = 60)
	{
		// RoomSeconds of 0.5 starts the battle almost as soon as the two are paired.
		var server = LogIn("player1", s => { s.PkEvent.RoomSeconds = 0.5; s.PkEvent.BattleSeconds = battleSeconds; });
		two = new Other(server, "player2");
		two.Ask("PK_JOIN_MATCH_MAKING");
		JoinPk();
		// player2 enters the battle id it was sent, and the reply must name the same id.
		int id = Int(two.Wait("PK_BATTLE_START"), "id");
		Assert.Equal(id, Int(two.Ask("PK_ENTER", "id", id), "id"));
		// Checked in 1 ms frames so the fish timed by the server's clock are still alive; 30 s
		// without fish fails with "no fish".
		Assert.True(Real(() => !Play.Shown("BCViewHelper/Main/Central") && BCBattleController.Api != null && BCBattleController.Api.FishManager.Count > 0, 30), "no fish");
		return server;
	}

	/// <summary>
	/// Single throws unless there is exactly one room and one matching seat, so this also checks
	/// that one PK room exists; 1001 is player1 and 1002 player2 as used below.
	/// </summary>
	static GameServer.PkSeat Seat(GameServer.Server server, int user) { return server.Locked(s => s.PkRooms.Single().Seats.Single(x => x.Player.Id == user)); }

	[Fact]
	public void PkBattleShowsTheAmmoAndPkPointsAndScoresTheFishCaughtUntilOutOfBullets()
	{
		Other two;
		var server = PkBattle(out two);
		Assert.Equal(GAME_STATE.PK, BCConfig.Api.GameState);
		Assert.Equal("Player One", Text(Mine + "/NameText"));
		// In PK the seat's gold text shows the ammo, 100 bullets at the start.
		Assert.Equal("100", Text(Mine + "/GoldText"));
		Assert.False(Play.Shown(Battle + "/RightScene_Skill"));   // no skills in PK
		Assert.True(Play.Until(() => Text(Battle + "/UserInDeskList_0/NameText") == "Player Two"));
		Assert.Equal("2", Text(Battle + "/ChallengeTotalPlayerText"));
		Assert.False(Play.Shown(Battle + "/UserInDeskList_2") || Play.Shown(Battle + "/UserInDeskList_3"));   // only the seats taken
		Assert.Equal("0", Text(Battle + "/ChallengeBattleGoldText"));
		// The game's fish ids must equal those in the server's sea.
		Assert.Equal(server.Locked(s => s.PkRooms.Single().Sea.Fish.Keys.OrderBy(k => k).ToList()), BCBattleController.Api.FishManager.Keys.OrderBy(k => k).ToList());

		// the game fires at a fish: one bullet of the ammo; the catch scores PK points
		for (int i = 0; i < 5 && !Play.Until(() => Seat(server, 1001).Points > 0, 3); i++) Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First()));
		Assert.True(Seat(server, 1001).Points > 0, "no catch");
		Assert.True(Play.Until(() => Text(Battle + "/ChallengeBattleGoldText") == Seat(server, 1001).Points.ToString()));
		// Between 95 and 99 bullets: at least one shot and at most five taps.
		Assert.InRange(Seat(server, 1001).Bullets, 95, 99);
		Assert.Equal(Seat(server, 1001).Bullets.ToString(), Text(Mine + "/GoldText"));
		// player2 has no points yet, so it ranks second of two.
		Assert.Equal(2, Int(two.Wait("PK_BATTLE_INFO"), "rank"));   // player2: no points yet

		// the other player: a fish of the sea it was sent, the bullet spent on it
		var fish = (Dictionary<string, object>)((List<object>)two.Wait("SPAWN_FISH")["ListFish"]).First(f => server.Locked(s => s.PkRooms.Single().Sea.Fish.ContainsKey(Int((Dictionary<string, object>)f, "FishID"))));
		// One fire spends one bullet: 100 becomes 99.
		Assert.Equal(99, Long(two.Ask("PK_USER_FIRE", "GunID", 1, "BulletMultiple", 2, "Angle", 0.5f, "LockedFishID", 0), "bullet_left"));
		// The catch with multiple 2 scores 20 points; the repeat scores 0 because the one bullet
		// in flight was already used.
		Assert.Equal(20, Long(two.Ask("PK_USER_CATCH_FISH", "FishID", Int(fish, "FishID"), "BulletMultiple", 2, "GunID", 1), "pk_point_reward"));
		Assert.Equal(0, Long(two.Ask("PK_USER_CATCH_FISH", "FishID", Int(fish, "FishID"), "BulletMultiple", 2, "GunID", 1), "pk_point_reward"));   // caught already, no bullet in flight
		Assert.Equal(20, Long(two.Last("PK_UPDATE_RESOURCE"), "pk_point"));

		// out of bullets: the last one fired, the next tap is refused by the game
		server.Locked(s => s.PkRooms.Single().Seats.First(x => x.Player.Id == 1001).Bullets = 1);
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Text(Mine + "/GoldText") == "0"));
		// Half a second lets the last shot settle before the tap that should be refused.
		Play.Until(() => false, 0.5f);
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Play.Find(Box) != null));
		Assert.Equal("Bạn đã hết đạn", Text(Box + "/MessageText"));
		Assert.Equal(0, Seat(server, 1001).Bullets);
		server.Locked(s => s.PkRooms.Single().Seats.First(x => x.Player.Id == 1002).Bullets = 0);
		// The server refuses the out-of-bullets fire with an error key in "es".
		Assert.Equal("ID_GUI_PK_OUT_OF_BULLET", two.Ask("PK_USER_FIRE", "GunID", 1, "BulletMultiple", 1, "Angle", 0f, "LockedFishID", 0)["es"]);
	}

	[Fact]
	public void PkBattleEndRanksByPointsPaysThePoolAndShowsThePkEndViewOverTheBattle()
	{
		Other two;
		// A 4-second battle, so it ends on time.
		var server = PkBattle(out two, 4);
		var fish = (Dictionary<string, object>)((List<object>)two.Wait("SPAWN_FISH")["ListFish"]).First();
		two.Ask("PK_USER_FIRE", "GunID", 1, "BulletMultiple", 1, "Angle", 0f, "LockedFishID", 0);
		// With multiple 1 the catch scores the 10 points shown below.
		two.Ask("PK_USER_CATCH_FISH", "FishID", Int(fish, "FishID"), "BulletMultiple", 1, "GunID", 1);
		// Waits up to 600 s of loop time for the end view.
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/PKEndView"), 600));
		Assert.True(Play.Shown(Battle));
		const string end = "BCViewHelper/PopupNotify/PKEndView/Scroller";
		Assert.True(Play.Until(() => Cells(end, "Name").Length == 2), Play.Do("show PopupNotify"));
		Assert.Equal(new[] { "Player Two", "Player One" }, Cells(end, "Name"));
		Assert.Equal(new[] { "10", "0" }, Cells(end, "PKPoint"));
		Assert.Equal(new[] { "Hạng 1", "Hạng 2" }, Cells(end, "Rank"));
		Assert.Equal(2, ((List<object>)two.Wait("PK_BATTLE_END")["items"]).Count);
		// player2 ranks first and gets 1200, player1 second gets 600; each paid the 1000 fee.
		Assert.Equal(20000 - 1000 + 1200, Gold(server, "player2"));
		Assert.Equal(500000 - 1000 + 600, Gold(server, "player1"));

		// Accepting closes the end view and takes player1 out of the PK zone.
		Assert.StartsWith("clicked", Play.Do("click PKEndView/AcceptButton"));
		Assert.False(Play.Shown("BCViewHelper/PopupNotify/PKEndView"));
		Assert.True(Play.Until(() => server.Pk.Find("player1") == null));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && !Play.Shown(Battle)), Play.Do("show BCViewHelper"));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.LobbyState);
	}

	[Fact]
	public void ExitQuitsThePkBattleBackToTheLobbyAndTheLastQuitEndsIt()
	{
		Other two;
		var server = PkBattle(out two);
		Assert.StartsWith("clicked", Play.Do("click " + Battle + "/ExitButton"));
		Assert.Equal("Bạn có muốn rời phòng?", Text("BCViewHelper/System/ConfirmBox/MessageText"));
		// Confirming the leave box sends the quit.
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(Play.Until(() => server.Pk.Find("player1") == null));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && !Play.Shown(Battle)), Play.Do("show BCViewHelper"));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.GameState);
		// The quitter's seat stays in the room, marked Quit, while player2 plays on.
		Assert.True(Seat(server, 1001).Quit);

		// The last quit ends the battle: the room is removed and the pool is paid as at a normal
		// end.
		Assert.NotNull(two.Ask("PK_USER_QUIT_BATTLE"));
		Assert.Empty(server.Locked(s => s.PkRooms));
		Assert.Equal(20000 - 1000 + 1200, Gold(server, "player2"));   // no catches: ranked by seat, player2 sat first
		Assert.Equal(500000 - 1000 + 600, Gold(server, "player1"));
	}
}
