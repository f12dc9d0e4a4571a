/*
 * End-to-end xUnit tests that drive the game client through its UI and then check both what it
 * shows and the local Server's GameState. Each test logs in, opens the challenge or tournament
 * popup through OpenMenu, and clicks or taps scene paths with Play.Do. It then polls the UI with
 * Play.Until and polls the server state under its lock with On. Fight prepares the server's fish
 * before entering challenge 101's battle, so the first hit catches. The nested Ext class opens a
 * second client on the external zone to send commands directly and record every reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The challenge and the tournament: the lobby side from the start through the console; the in-battle
// commands against the GameServer stand-in's external zone, as the battle would send them.
public class ChallengeTournamentTests : IDisposable
{
	// The game's statics outlive a test (one process for all tests): a test left in a challenge battle closes it.
	public void Dispose() { if (Play.Find(B) != null) { BCChallengeController.Api.QuitBattleChallenge(); Play.Until(() => Play.Find(B) == null, 5); } }

	/// <summary>
	/// Row prefix of the challenge list: these tests treat _Cell0 as challenge 101 and _Cell1 as
	/// challenge 102.
	/// </summary>
	const string Cells = "BCViewHelper/Popup/ChallengeView/Scroller/_Container/_Line0/";
	const string Tv = "BCViewHelper/Popup/TournamentView/";
	/// <summary>
	/// Message box root: CloseBox reads its MessageText and clicks its CloseButton.
	/// </summary>
	const string Box = "BCViewHelper/System/MessageBox/";

	/// <summary>
	/// Returns null when the object is absent, so a comparison inside Play.Until just stays false
	/// instead of throwing.
	/// </summary>
	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	/// <summary>
	/// Logs in through Play and clears any message box that appears right after login.
	/// </summary>
	static Server LogIn(string user)
	{
		var server = Play.LogIn(user);
		CloseBox();
		return server;
	}

	// Closes the message boxes (the lobby's own event popup answer too), once one says `text` when given.
	static bool CloseBox(string text = null)
	{
		// With no text it waits only half a second for any message; with text it waits up to Clock
		// for that exact message. The result tells whether the wait was met, and the boxes are
		// closed either way.
		bool seen = Play.Until(() => text == null ? Play.Find(Box + "MessageText") != null : Text(Box + "MessageText") == text, text == null ? 0.5f : Clock);
		// Several boxes can stack: up to five close clicks, each followed by a 0.1 s pause.
		// Play.Until with a condition that is always false serves as a plain wait of the given
		// time.
		for (int i = 0; i < 5 && Play.Find(Box + "CloseButton") != null; i++) { Play.Do("click " + Box + "CloseButton"); Play.Until(() => false, 0.1f); }
		return seen;
	}

	// The lobby opens its event popup on its own at first: retried until the non-battle menu stays up.
	static void OpenMenu(string item)
	{
		// At most three attempts, each closing boxes, clicking the feature and waiting 10 s for
		// the menu's first cell. If the menu never shows, the item click below does not return
		// "clicked" and the test fails there.
		for (int i = 0; i < 3 && !Play.Shown("NonBattleView/Scroller/_Container/_Line0/_Cell0"); i++)
		{
			CloseBox();
			Assert.StartsWith("clicked", Play.Do("click Central/ThachDau/Feature"));
			Play.Until(() => Play.Shown("NonBattleView/Scroller/_Container/_Line0/_Cell0"), 10);
		}
		Assert.StartsWith("clicked", Play.Do("click NonBattleView/Scroller/_Container/_Line0/" + item));
	}

	/// <summary>
	/// Waiting for _Cell1 makes sure both challenge rows have arrived before a test uses them.
	/// </summary>
	static Server OpenChallenge(string user = "player1")
	{
		var server = LogIn(user);
		OpenMenu("_Cell0/ChallengeView");
		Assert.True(Play.Until(() => Play.Shown(Cells + "_Cell1")));
		return server;
	}

	static Server OpenTournament()
	{
		var server = LogIn("player1");
		OpenMenu("_Cell1/TournamentView");
		// The third tier cell showing means the whole tier list is loaded.
		Assert.True(Play.Until(() => Play.Shown(Tv + "Scroller/_Container/_Line0/_Cell2")));
		return server;
	}

	// The server state the game's requests lead to (the lobby and external connections answer in their own time). A frame
	// is 1/30 s of game time but about 1 ms of real time: what the server's clock (real time) sends is waited for longer.
	const float Clock = 120;
	/// <summary>
	/// Repeatedly evaluates f under the server's lock until it is true or Clock seconds pass, and
	/// returns whether it became true.
	/// </summary>
	static bool On(Server server, Func<GameState, bool> f) { return Play.Until(() => server.Locked(f), Clock); }
	/// <summary>
	/// Single throws if no challenge, or more than one, has this id.
	/// </summary>
	static Challenge C(GameState st, int id) { return st.Challenges.Single(c => c.Id == id); }

	/// <summary>
	/// B is the battle root, which Dispose also uses to detect a battle left open; Q is the
	/// quick-buy popup.
	/// </summary>
	const string B = "BCViewHelper/Battle/Battle/", Q = "BCViewHelper/Popup/ChallengeQuickBuyView/";

	// Into challenge 101's battle from its lobby cell, with fish that fall at the first hit (or the sea given).
	static Server Fight(Action<GameState> sea = null)
	{
		var server = OpenChallenge();
		// The default sea keeps only kind-1 fish and sets the first one's rate to 100; it is
		// applied before the enter click so the battle's fish come from it.
		server.Locked(sea ?? (st => { st.Battle.Fish.RemoveAll(k => k.Kind != 1); st.Battle.Fish[0].Rate = 100; }));
		Assert.StartsWith("clicked", Play.Do("click " + Cells + "_Cell0/ID_GUI_ENTER_CHALLENGE"));
		// One more second of waiting after the fish appear lets the battle settle before the
		// caller taps.
		Assert.True(Play.Until(() => BCBattleController.Api != null && BCBattleController.Api.FishManager.Count > 0, Clock), "no fish");
		Play.Until(() => false, 1);
		return server;
	}

	[Fact]
	public void TheChallengeLobbyListsTheServersChallengesThroughTheExternalZone()
	{
		var server = OpenChallenge();
		Assert.True(Play.Shown(Cells + "_Cell0/ID_GUI_ENTER_CHALLENGE"));   // 101: running, registered
		Assert.Equal("2", Text(Cells + "_Cell0/txtUserCount"));
		Assert.True(Play.Shown(Cells + "_Cell1/ID_GUI_JOIN"));              // 102: later today, open for registration
		Assert.Equal("50000", Text(Cells + "_Cell1/txtCondition"));
		// The expected label depends on whether now plus 60 minutes is still today, so the check
		// also holds near midnight.
		Assert.Equal(DateTime.Now.AddMinutes(60).Date == DateTime.Today ? "Hôm nay" : "Ngày mai", Text(Cells + "_Cell1/txtDay"));
		Assert.Equal(GAME_STATE.CHALLENGE, BCConfig.Api.LobbyState);
		Play.Do("click Central/BanCa/Feature");
		// While the player is in the challenge lobby, another feature is refused with this
		// message.
		Assert.True(CloseBox("Bạn đang tham gia thách đấu"));
		// ExtendServer reads 2 in the challenge lobby; later tests expect 0 after leaving it and 6
		// in the tournament lobby.
		Assert.True(On(server, st => server.External.Find("player1") != null && st.FindPlayer(1001).ExtendServer == 2));
	}

	[Fact]
	public void RegisteringPaysTheFeeAndWithoutTheFeeIsRefused()
	{
		var server = OpenChallenge();
		Play.Do("click " + Cells + "_Cell1/ID_GUI_JOIN");
		Assert.True(CloseBox("Đăng ký thành công"));
		Assert.True(Play.Shown(Cells + "_Cell1/ID_GUI_REGISTRED"));
		Assert.Equal("2", Text(Cells + "_Cell1/txtUserCount"));
		// 500,000 starting gold minus the 50,000 fee leaves 450,000.
		Assert.True(On(server, st => C(st, 102).Registered.Contains(1001) && st.FindPlayer(1001).Gold == 450000));

		server = OpenChallenge("player2");                                  // 20,000 gold, the fee is 50,000
		Play.Do("click " + Cells + "_Cell1/ID_GUI_JOIN");
		Assert.True(CloseBox("Không đủ vàng"));
		Assert.True(Play.Shown(Cells + "_Cell1/ID_GUI_JOIN"));
		// A refused registration leaves both the registration list and the 20,000 gold unchanged.
		Assert.True(On(server, st => !C(st, 102).Registered.Contains(1002) && st.FindPlayer(1002).Gold == 20000));
	}

	[Fact]
	public void EnteringARunningChallengeShowsItsBattleWithFishAndCatchesPayPointsOnlyToTheRegistered()
	{
		// This client and its own Server are disposed before Fight logs in.
		using (var ext = new Ext("fb_100004"))                              // registered for 102 only
			Assert.Equal("ID_GUI_CHALLENGE_NOT_REGISTERED", ext.Ask("CHALLENGE_ENTER", "id", 101)["es"]);
		var server = Fight();
		Assert.Equal(GAME_STATE.CHALLENGE, BCConfig.Api.GameState);
		Assert.Equal("2", Text(B + "ChallengeTotalPlayerText"));
		Assert.Equal("10,000", Text(B + "UserInDeskList_0/GoldText"));             // the challenge's battle gold
		Assert.Matches("^00:0[45]:", Text(B + "ChallengeTimeLeft/TimeLeftText"));
		// The client's fish ids must equal the server's run fish ids, compared sorted so that
		// order does not matter.
		Assert.Equal(server.Locked(st => st.FindPlayer(1001).Run.Fish.Fish.Keys.OrderBy(k => k).ToList()), BCBattleController.Api.FishManager.Keys.OrderBy(k => k).ToList());
		var fish = BCBattleController.Api.FishManager.Values.First();
		Play.Do("tap " + Play.At(fish));
		Assert.True(Play.Until(() => !BCBattleController.Api.FishManager.ContainsKey(fish.FishId)), "not caught");
		Assert.True(Play.Until(() => Text(B + "ChallengeBattleGoldText") == "200"));   // bet 100 x the challenge's multiple 2
		// 10,000 battle gold minus one bet of 100 gives 9,900; the account's 500,000 stays
		// untouched.
		Assert.True(Play.Until(() => Text(B + "UserInDeskList_0/GoldText") == "9,900"));
		Assert.True(On(server, st => C(st, 101).Points[1001] == 200 && st.FindPlayer(1001).Run.Gold == 9900 && st.FindPlayer(1001).Gold == 500000));

		// the gun skill, as in the battle zone (a card): the fish its blast reaches pay points at the skill's bet 10 x 2, no gold
		Func<GameState, int> cards = st => st.FindPlayer(1001).Items.Where(i => i.Group == 2 && i.ShopId == 1).Sum(i => i.Quantity);
		// Counts gun-skill cards (group 2, shop 1) so the next check can see exactly one used.
		int before = server.Locked(cards);
		Assert.StartsWith("clicked", Play.Do("click SkillGroupsView/SkillItem/Skill_Gun"));
		Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First()));
		Assert.True(On(server, st => C(st, 101).Points[1001] > 200 && cards(st) == before - 1), "no skill catch");
		// Formatted with invariant "N0" so the thousands separator matches what the UI shows.
		Assert.True(Play.Until(() => Text(B + "ChallengeBattleGoldText") == server.Locked(st => C(st, 101).Points[1001]).ToString("N0", System.Globalization.CultureInfo.InvariantCulture)));
		// Skill catches add points in steps of 20 above the earlier 200 and leave battle and
		// account gold as they were.
		Assert.True(server.Locked(st => (C(st, 101).Points[1001] - 200) % 20 == 0 && st.FindPlayer(1001).Run.Gold == 9900 && st.FindPlayer(1001).Gold == 500000));
	}

	// A wheel fish spins as in the room; its drawn gold goes to the challenge's battle gold (the stand-in's rule), not the account.
	[Fact]
	public void AWheelFishCaughtInAChallengeSpinsForAnItemPaidToTheBattleGold()
	{
		// One kind-9 fish whose wheel holds a single drop: item 2 with 2,000 gold.
		var server = Fight(st => { st.Battle.Fish = new List<BattleFishKind> { new BattleFishKind { Kind = 9 } }; st.Battle.Wheels[9] = new List<BattleQuestDrop> { new BattleQuestDrop { Id = 2, Gold = 2000 } }; });
		Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First()));
		Assert.True(Play.Until(() => Play.Find(B + "UserInDeskList_0/WheelFX") != null), "no wheel");
		// The spin effect must carry the drawn drop, id 2.
		Assert.Equal(2, Play.Find(B + "UserInDeskList_0/WheelFX").GetComponent<BCSpinFishFxView>().dropItem.BaseID);
		Assert.True(Play.Until(() => Text(B + "UserInDeskList_0/GoldText") == "11,900"));   // 10,000 - the bet 100 + 2,000
		// The drawn gold lands only in the run; the account stays at 500,000.
		Assert.True(On(server, st => st.FindPlayer(1001).Run.Gold == 11900 && st.FindPlayer(1001).Gold == 500000));
	}

	[Fact]
	public void DetailsShowRewardsRulesAndTheLeaderboard()
	{
		var server = OpenChallenge();
		// Player 1002 gets 500 points before the details open, so the leaderboard lists them above
		// player 1001.
		server.Locked(st => C(st, 101).Points[1002] = 500);
		const string D = "BCViewHelper/PopupNotify/ChallengeDetailView/";
		Play.Do("click " + Cells + "_Cell0/Detail_101");
		Assert.True(Play.Until(() => Play.Shown(D + "Reward/Scroller/_Container/_Line0/_Cell1")));
		Assert.Equal("2-5", Text(D + "Reward/Scroller/_Container/_Line0/_Cell1/txtRank"));
		Play.Do("click " + D + "Tabs_1");
		Assert.Equal("3", Text(D + "Content/txtLimitJoin"));
		Play.Do("click " + D + "Tabs_2");
		Assert.True(Play.Until(() => Play.Shown(D + "Leaderboard/Scroller/_Container/_Line0/_Cell1")));
		Assert.Equal("Player Two", Text(D + "Leaderboard/Scroller/_Container/_Line0/_Cell0/txtName"));
		Assert.Equal("500", Text(D + "Leaderboard/Scroller/_Container/_Line0/_Cell0/txtAchievement"));
		// With 500 points ahead of player 1001, Player Two takes row 0 and player 1001 is ranked
		// 2.
		Assert.Equal("2", Text(D + "Leaderboard/Scroller/_Container/_Line0/_Cell1/txtRank"));
		// Switching away from the leaderboard tab and back must still show its rows.
		Play.Do("click " + D + "Tabs_0");
		Play.Do("click " + D + "Tabs_2");
		Assert.True(Play.Shown(D + "Leaderboard/Scroller/_Container/_Line0/_Cell1"));
	}

	[Fact]
	public void ClosingTheLobbyLeavesTheExternalZone()
	{
		var server = OpenChallenge();
		Play.Do("click BCViewHelper/Popup/ChallengeView/CloseButton");
		// The popup counts as closed when it is either destroyed or hidden.
		Assert.True(Play.Until(() => Play.Find("BCViewHelper/Popup/ChallengeView") == null || !Play.Shown("BCViewHelper/Popup/ChallengeView")));
		// Leaving the external zone resets ExtendServer to 0.
		Assert.True(On(server, st => server.External.Find("player1") == null && st.FindPlayer(1001).ExtendServer == 0));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.LobbyState);
	}

	[Fact]
	public void TheStartNoticeMarksTheChallengeActiveAndItsEnterJumpsIntoTheBattle()
	{
		var server = OpenChallenge();
		Play.Do("click " + Cells + "_Cell1/ID_GUI_JOIN");
		CloseBox("Đăng ký thành công");
		// Setting StartMs to the server's now starts challenge 102, which should raise the start
		// notice and turn the cell into an enter button.
		server.Locked(st => C(st, 102).StartMs = Server.NowMs());
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/ChallengeNotifyView/EnterButton"), Clock));
		Assert.True(Play.Until(() => Play.Shown(Cells + "_Cell1/ID_GUI_ENTER_CHALLENGE"), Clock));
		Play.Do("click BCViewHelper/PopupNotify/ChallengeNotifyView/EnterButton");
		Assert.True(Play.Until(() => BCBattleController.Api != null && BCBattleController.Api.FishManager.Count > 0, Clock));
		Assert.True(On(server, st => st.FindPlayer(1001).Run.Challenge.Id == 102));
		// A run that has just started on a 60 s battle shows 00:00 or 00:01 in its minutes field.
		Assert.Matches("^00:0[01]:", Text(B + "ChallengeTimeLeft/TimeLeftText"));    // 102's battle lasts 60 s
	}

	[Fact]
	public void OutOfBattleGoldOffersTheQuickBuyOnceThenOnlyTheQuit()
	{
		var server = Fight();
		// With 100 battle gold, a single bet of 100 empties it.
		server.Locked(st => st.FindPlayer(1001).Run.Gold = 100);
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Text(B + "UserInDeskList_0/GoldText") == "0"));
		Play.Until(() => false, 1);
		// A tap at zero gold opens the quick buy instead of firing.
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Play.Shown(Q + "PurchaseButton")));
		Play.Do("click " + Q + "PurchaseButton");
		Assert.True(Play.Until(() => Text(B + "UserInDeskList_0/GoldText") == "1,000"));
		// The purchase costs 500 account gold (500,000 to 499,500) and gives 1,000 battle gold,
		// and NumBuy counts it.
		Assert.True(On(server, st => st.FindPlayer(1001).Gold == 499500 && st.FindPlayer(1001).Run.NumBuy == 1));
		server.Locked(st => st.FindPlayer(1001).Run.Gold = 100);
		Play.Until(() => false, 1);
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Text(B + "UserInDeskList_0/GoldText") == "0"));
		Play.Until(() => false, 1);
		Play.Do("tap 640 700");
		// After one purchase, the popup offers only the quit.
		Assert.True(Play.Until(() => Play.Shown(Q + "QuitButton") && !Play.Shown(Q + "PurchaseButton")));
		Play.Do("click " + Q + "QuitButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && Play.Find(B) == null));
		// Quitting clears the run, and the earlier purchase is not refunded.
		Assert.True(On(server, st => st.FindPlayer(1001).Run == null && st.FindPlayer(1001).Gold == 499500));
	}

	[Fact]
	public void WhenTheTimeRunsOutTheEndShowsOverTheBattlePointsAndRankAndPaysTheReward()
	{
		var server = Fight();
		server.Locked(st =>
		{
			var c = C(st, 101);
			// Player 1001 leads with 300 points against 100; EndMs set to now ends challenge 101.
			st.FindPlayer(1001).Run.Points = 300;
			c.Points[1001] = 300; c.Points[1002] = 100;
			c.EndMs = Server.NowMs();
		});
		const string E = "BCViewHelper/PopupNotify/EndChallengeView/";
		Assert.True(Play.Until(() => Play.Shown(E + "EndChallengeText") && Text(E + "EndChallengeText") == "Thách đấu kết thúc! Điểm: 300 - Hạng: 1", Clock));
		// The end popup shows over the battle, which stays until the accept.
		Assert.True(Play.Shown(B));
		// First place pays 1,000 gold and 20 medals, and the run is cleared before the player
		// accepts.
		Assert.True(On(server, st => st.FindPlayer(1001).Gold == 501000 && st.FindPlayer(1001).Medal == 20 && st.FindPlayer(1001).Run == null));
		Play.Do("click " + E + "AcceptButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && Play.Find(B) == null));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.LobbyState);
	}

	[Fact]
	public void TheBattlesExitEndsItOnTheServerAndShowsTheListAgain()
	{
		var server = Fight();
		// Challenge 102 has one registrant at the start; adding a third player makes its count 2,
		// so seeing "2" proves that the list was fetched again after the exit.
		server.Locked(st => C(st, 102).Registered.Add(1003));
		Assert.StartsWith("clicked", Play.Do("click " + B + "ExitButton"));
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(On(server, st => st.FindPlayer(1001).Run == null));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && Play.Find(B) == null));
		Assert.True(Play.Until(() => Text(Cells + "_Cell1/txtUserCount") == "2", Clock));   // the list asked for again
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.GameState);
	}

	[Fact]
	public void TheTournamentLobbyShowsTheTiersAndOpensJoinOnlyInsideTheirWindow()
	{
		var server = OpenTournament();
		// The first tier is the one selected when the lobby opens.
		Assert.Equal("Giải đấu hạng Đồng", Text(Tv + "TitleText"));
		Assert.Equal("Phí tham gia: 1,000", Text(Tv + "FeeText"));
		Assert.Equal("0/3 người chơi", Text(Tv + "PlayerCountText"));
		Assert.Equal(GAME_STATE.TOURNAMENT, BCConfig.Api.LobbyState);
		Assert.True(On(server, st => st.FindPlayer(1001).ExtendServer == 6));

		Play.Do("click " + Tv + "Scroller/_Container/_Line0/_Cell2/ID_TOURNAMENT_3");
		Assert.Equal("Giải đấu hạng Vàng", Text(Tv + "TitleText"));
		// Tier 3 lies outside its time window, so its register button is disabled.
		Assert.False(Play.Find(Tv + "ID_GUI_TOURNAMENT_REGISTER").GetComponent<Button>().interactable);
		Play.Do("click " + Tv + "Scroller/_Container/_Line0/_Cell1/ID_TOURNAMENT_2");
		// Tier 2 needs two players and is open now.
		Assert.Equal("0/2 người chơi", Text(Tv + "PlayerCountText"));
		Assert.True(Play.Find(Tv + "ID_GUI_TOURNAMENT_REGISTER").GetComponent<Button>().interactable);
	}

	[Fact]
	public void RegisterCountsAndPaysMinimiseToTheFloatThenCancelRefunds()
	{
		var server = OpenTournament();
		Play.Do("click " + Tv + "ID_GUI_TOURNAMENT_REGISTER");
		Assert.True(CloseBox("Đăng ký thành công"));
		// Someone is already waiting in tier 1, so the player's registration brings the count to 2
		// of 3.
		Assert.True(Play.Until(() => Text(Tv + "PlayerCountText") == "2/3 người chơi", Clock));   // CHALLENGE_USER_COUNT
		// The 1,000 fee comes off the 500,000.
		Assert.True(On(server, st => st.FindPlayer(1001).Gold == 499000));

		// Closing the lobby while registered shrinks it to the floating view F instead of leaving.
		Play.Do("click " + Tv + "CloseButton");
		const string F = "BCViewHelper/PopupNotify/TournamentFloat(Clone)/";
		Assert.True(Play.Until(() => Play.Shown(F + "PlayerCountText")));
		Assert.Equal("2/3", Text(F + "PlayerCountText"));
		Assert.False(Play.Shown("BCViewHelper/Popup/TournamentView"));
		Play.Do("click Central/BanCa/Feature");
		// While the player is registered, other features are refused.
		Assert.True(CloseBox("Bạn đang tham gia giải đấu"));
		Play.Do("click " + F + "OpenButton");
		Assert.True(Play.Until(() => Play.Shown(Tv + "ID_GUI_TOURNAMENT_CANCEL_REGISTER")));

		Play.Do("click " + Tv + "ID_GUI_TOURNAMENT_CANCEL_REGISTER");
		Assert.True(CloseBox("Hủy đăng ký"));
		Assert.True(Play.Shown(Tv + "ID_GUI_TOURNAMENT_REGISTER"));
		// Cancelling refunds the fee and removes the player from tier 0's waiting list.
		Assert.True(On(server, st => st.FindPlayer(1001).Gold == 500000 && !st.TournamentTiers[0].Waiting.Contains(1001)));
	}

	[Fact]
	public void AFullRoomSendsTheStartNoticeAndTurnsTheButtonToJoin()
	{
		var server = OpenTournament();
		Play.Do("click " + Tv + "Scroller/_Container/_Line0/_Cell1/ID_TOURNAMENT_2");
		Play.Do("click " + Tv + "ID_GUI_TOURNAMENT_REGISTER");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/ChallengeNotifyView/EnterButton"), Clock));
		Assert.True(Play.Until(() => Play.Shown(Tv + "ID_GUI_TOURNAMENT_JOIN"), Clock));
		Assert.True(BCTournamentController.Api.IsJoined);
		// fb_100004 was already waiting in tier 2, so this registration fills the room: 1004
		// first, then 1001, with a tier-2 tournament notice stored for the player.
		Assert.True(On(server, st => st.TournamentRooms.Single().Players.SequenceEqual(new[] { 1004, 1001 })
			&& st.FindPlayer(1001).Notifies.Any(n => n.Type == NotifyType.Tournament && n.TournamentType == 2)));
	}

	[Fact]
	public void TheTournamentBattlePlaysWithAmmoRanksLiveAndEndsWithPrizes()
	{
		var server = OpenTournament();
		Loop.RealTime = true;   // the fish age by the server's clock: the game keeps pace with it from here
		server.Locked(st => { st.Battle.Fish.RemoveAll(k => k.Kind != 1); st.Battle.Fish[0].Rate = 100; });
		Play.Do("click " + Tv + "Scroller/_Container/_Line0/_Cell1/ID_TOURNAMENT_2");
		Play.Do("click " + Tv + "ID_GUI_TOURNAMENT_REGISTER");                // fb_100004 waits already: the room is full
		Assert.True(Play.Until(() => BCTournamentController.Api.IsJoined, Clock));
		Play.Do("click " + Tv + "ID_GUI_TOURNAMENT_JOIN");
		Assert.True(Play.Until(() => BCBattleController.Api != null && BCBattleController.Api.FishManager.Count > 0, Clock), "no fish");
		Play.Until(() => false, 1);
		Assert.Equal(GAME_STATE.TOURNAMENT, BCConfig.Api.GameState);
		// The battle counter starts at 300 ammo rather than gold.
		Assert.Equal("300", Text(B + "UserInDeskList_0/GoldText"));               // ammo, not gold
		Assert.False(Play.Shown(B + "RightScene_Skill"));                         // no skills in the tournament
		var fish = BCBattleController.Api.FishManager.Values.First();
		Play.Do("tap " + Play.At(fish));
		Assert.True(Play.Until(() => !BCBattleController.Api.FishManager.ContainsKey(fish.FishId)), "not caught");
		Assert.True(Play.Until(() => Text(B + "TournamentBattleGoldText") == "200"));   // bet 100 x the tier's multiple 2
		Assert.Equal("1", Text(B + "TournamentRankText"));
		// One shot spends one ammo: 300 to 299.
		Assert.Equal("299", Text(B + "UserInDeskList_0/GoldText"));

		Play.Do("click " + B + "RightScene_LeaderBoard/ShowLeaderBoardButton");
		const string L = B + "RightScene_LeaderBoard/ListPlayerContainer/PlayerSlotPrefab(Clone)/";
		Assert.True(Play.Until(() => Text(L + "Name") == "Player One", Clock));
		Assert.Equal("200", Text(L + "Score"));

		// With 1 ammo left, one shot empties it and the next tap opens the quick buy, which gives
		// 100 ammo here.
		server.Locked(st => st.FindPlayer(1001).Run.Gold = 1);
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Text(B + "UserInDeskList_0/GoldText") == "0"));
		Play.Until(() => false, 1);
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Play.Shown(Q + "PurchaseButton")));
		Play.Do("click " + Q + "PurchaseButton");
		Assert.True(Play.Until(() => Text(B + "UserInDeskList_0/GoldText") == "100"));

		// a re-entry takes the battle up where it was left: the ammo and the quick-buy spent, as the points
		Play.Do("click " + B + "ExitButton");
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && Play.Find(B) == null));
		OpenMenu("_Cell1/TournamentView");
		Assert.True(Play.Until(() => Play.Shown(Tv + "ID_GUI_TOURNAMENT_JOIN"), Clock));
		Play.Do("click " + Tv + "ID_GUI_TOURNAMENT_JOIN");
		Assert.True(Play.Until(() => BCBattleController.Api != null && BCBattleController.Api.FishManager.Count > 0 && Text(B + "UserInDeskList_0/GoldText") == "100", Clock), "not taken up");
		// After re-entry the points come back from the server's room, and the quick-buy count of 1
		// is kept.
		Assert.Equal(server.Locked(st => st.TournamentRooms[0].Points[1001]).ToString("N0", System.Globalization.CultureInfo.InvariantCulture), Text(B + "TournamentBattleGoldText"));
		Assert.Equal(1, BCConfig.Api.M_ChallengeQuickBuyNumber);

		// EndMs set to now ends the room and raises the summary.
		server.Locked(st => st.TournamentRooms[0].EndMs = Server.NowMs());
		const string E = "BCViewHelper/PopupNotify/TournamentSumaryView/";
		Assert.True(Play.Until(() => Play.Shown(E + "MyselfRank") && Text(E + "MyselfRank") == "1", Clock));
		// 2,000 and 500 paid out and the 6,000 prize paid in, for a net 503,500.
		Assert.True(On(server, st => st.FindPlayer(1001).Gold == 500000 - 2000 - 500 + 6000));
		Play.Until(() => false, 0.5f);                                          // its Start wires the back button
		Play.Do("click " + E + "BackButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && Play.Find(B) == null));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.GameState);
	}

	[Fact]
	public void TheTiersEventEndSendsTheWaitingHomeWithTheirFee()
	{
		var server = OpenTournament();
		Play.Do("click " + Tv + "ID_GUI_TOURNAMENT_REGISTER");
		CloseBox("Đăng ký thành công");
		// Setting tier 0's end to 0:00 places its window's end in the past, which ends the event.
		server.Locked(st => { st.TournamentTiers[0].EndHour = 0; st.TournamentTiers[0].EndMinute = 0; });
		Assert.True(Play.Until(() => Text(Box + "MessageText") == "Giải đấu đã kết thúc", Clock));
		Assert.True(Play.Shown(Tv + "ID_GUI_TOURNAMENT_REGISTER"));
		// Waiting players are sent home with their fee refunded, back to 500,000, and the list is
		// emptied.
		Assert.True(On(server, st => st.FindPlayer(1001).Gold == 500000 && st.TournamentTiers[0].Waiting.Count == 0));
	}

	// A second client on the external zone, as the battle would use it: every reply and push by command.
	sealed class Ext : IDisposable
	{
		public readonly Server Server;
		/// <summary>
		/// Every dispatched command with its payload, in arrival order; it is never cleared.
		/// </summary>
		readonly List<KeyValuePair<string, Dictionary<string, object>>> got = new List<KeyValuePair<string, Dictionary<string, object>>>();
		readonly SmartfoxServerClient client;

		public Ext(string user)
		{
			// Resets the loop before starting this client's own Server.
			Loop.Reset();
			Server = new Server();
			Server.Start();
			// Gives the account a token that matches the one Init sends.
			Server.Locked(st => st.FindAccount(user).Token = "t-" + user);
			client = new GameObject("ext").AddComponent<SmartfoxServerClient>();
			client.RegisterDispatchEvent((cmd, d, cb) => got.Add(new KeyValuePair<string, Dictionary<string, object>>(cmd, d)));
			client.Init("127.0.0.1", Server.SfsPort, user, 1, "t-" + user, Server.ExternalZone, "", "vn", "1.0.0");
			// GET_USER_INFO arriving marks the login as complete.
			Wait("GET_USER_INFO");
		}

		public Dictionary<string, object> Wait(string cmd, int from = 0)
		{
			// Searches only entries from index `from` onward and returns the first match, not the
			// latest.
			Assert.True(Loop.RunUntil(() => got.Skip(from).Any(g => g.Key == cmd), Clock), cmd);
			return got.Skip(from).First(g => g.Key == cmd).Value;
		}

		// CHALLENGE_ENTER is answered by LOGIN_BATTLE (or by its own name with an error)
		public Dictionary<string, object> Ask(string cmd, params object[] kv)
		{
			// Remembers the log length so only replies that arrive after this send are considered.
			int n = got.Count;
			client.Send(cmd, kv);
			// && binds tighter than ||, so LOGIN_BATTLE is accepted only as the answer to
			// CHALLENGE_ENTER.
			Assert.True(Loop.RunUntil(() => got.Skip(n).Any(g => g.Key == cmd || cmd == "CHALLENGE_ENTER" && g.Key == "LOGIN_BATTLE"), Clock), cmd);
			return got.Skip(n).First(g => g.Key == cmd || cmd == "CHALLENGE_ENTER" && g.Key == "LOGIN_BATTLE").Value;
		}

		public void Dispose() { Server.Dispose(); }
	}
}
