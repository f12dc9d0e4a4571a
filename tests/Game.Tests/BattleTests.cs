/*
 * Runs the game client end to end against an in-process GameServer.Server. Each test logs in
 * through Play.LogIn, with an optional setup action that edits the seeded GameState, and usually
 * clicks into the fish room. It then acts with Play.Do taps and clicks and polls with Play.Until,
 * which returns whether its condition came true before its time ran out. Every assertion on the
 * server's side reads through server.Locked, under the same lock the server's handlers take.
 * Several tests also change the server directly (Locked writes, KickFromBattle, Kick,
 * PushBattleResources) or send commands as a second player from Play.SeatPlayer2, to check how the
 * client reacts.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The normal "Bắn cá" room from the lobby (with the bomb, king, black-hole, lighting and wheel fish, and the lobby's preload of its resources; not the fish-testing view, nothing opens "BattleTest"), through the GameServer stand-in's battle zone.
public class BattleTests
{
	/// <summary>
	/// Prefix of a seat's view; the tests append the seat index. Seat 0 is where the logged-in
	/// player shows, and seat 1 is where the player from Play.SeatPlayer2 shows.
	/// </summary>
	const string Seat = "BCViewHelper/Battle/Battle/UserInDeskList_";

	/// <summary>
	/// Gives null when nothing is at the path, so a Play.Until that compares the text keeps polling
	/// instead of failing while a view is still missing.
	/// </summary>
	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	/// <summary>
	/// Expects the account to exist. FindAccount giving null would throw inside the lock.
	/// </summary>
	static GameServer.Player Player(GameServer.Server server, string user) { return server.Locked(s => s.FindAccount(user).Player); }

	/// <summary>
	/// A user counts as seated only when they are in some battle room with Ready set. Being in a
	/// room without Ready is not enough.
	/// </summary>
	static bool Seated(GameServer.Server server, string user)
	{
		return server.Locked(s => s.BattleRooms.Any(r => r.Users.Any(u => u.Name == user && u.Ready)));
	}

	// From the start to the lobby as `user`, with the lobby's own message boxes closed.
	static GameServer.Server Lobby(string user = "player1", System.Action<GameServer.GameState> setup = null)
	{
		var server = Play.LogIn(user, setup);
		Play.Until(() => false, 1.2f);   // a feature button takes clicks one second after it shows
		// Closes at most five message boxes and stops as soon as none is shown, so a box that
		// keeps coming back cannot hang the test.
		for (int i = 0; i < 5 && Play.Find("BCViewHelper/System/MessageBox") != null; i++) Play.Do("click BCViewHelper/System/MessageBox/CloseButton");
		return server;
	}

	/// <summary>
	/// The setup must leave the player able to pay the smallest bet, or the "not seated" assertion
	/// fails. The test without enough gold goes through Lobby instead.
	/// </summary>
	static GameServer.Server Enter(string user = "player1", System.Action<GameServer.GameState> setup = null)
	{
		var server = Lobby(user, setup);
		Assert.StartsWith("clicked", Play.Do("click Central/BanCa/Feature"));
		Assert.True(Play.Until(() => Seated(server, user) && !Play.Shown("BCViewHelper/Main/Central"), 120), "not seated");   // the preload takes real time
		// Waits for the first wave, so a test can pick fish from FishManager right after Enter
		// returns.
		Assert.True(Play.Until(() => BCBattleController.Api.FishManager.Count > 0), "no fish");
		// A condition that never holds makes Until just run out its one second before the test
		// acts.
		Play.Until(() => false, 1);
		return server;
	}

	/// <summary>
	/// Checks the seat, quest and board right after entering with the seeded player.
	/// </summary>
	[Fact]
	public void BanCaEntersTheRoomAfterThePreloadAndTakesASeatWithGoldGemAndRoomQuest()
	{
		var server = Enter();
		Assert.Equal(GAME_STATE.BATTLE, BCConfig.Api.GameState);
		// ExtendServer is 1 while the player sits in battle; the exit test waits for it to drop
		// back to 0.
		Assert.Equal(1, Player(server, "player1").ExtendServer);
		Assert.Equal("Player One", Text(Seat + "0/NameText"));
		// The seeded 500,000 gold, shown with group separators.
		Assert.Equal("500,000", Text(Seat + "0/GoldText"));
		Assert.Equal("120", Text(Seat + "0/GemText"));
		// The player is alone, so the second seat stays hidden.
		Assert.False(Play.Shown(Seat + "1"));
		Assert.Equal("<color=yellow>0/10</color>", Text("BCViewHelper/Battle/Battle/RoomQuest/QuestProcessText"));
		Assert.Equal("Bắt Cá nhỏ", Text("BCViewHelper/Battle/Battle/RoomQuest/QuestText"));
		// Both id lists are sorted first because dictionary key order is not compared. The client
		// must show exactly the server's fish in room 0.
		Assert.Equal(server.Locked(s => s.BattleRooms[0].Fish.Keys.OrderBy(k => k).ToList()), BCBattleController.Api.FishManager.Keys.OrderBy(k => k).ToList());
	}

	/// <summary>
	/// Stops at the lobby, so everything checked here was loaded without entering a room.
	/// </summary>
	[Fact]
	public void TheLobbyPreloadsTheBattleResourcesInTheBackground()
	{
		Lobby();
		var loading = Play.Find("BCViewHelper/System/InGameLoading").GetComponent<BCIngameLoading>();
		// All six resource loads report done.
		Assert.True(loading.ResourceComplete.Count == 6 && loading.ResourceComplete.Values.All(done => done));
		Assert.True(BCViewHelper.Api.isLoadedIngameResource);
		Assert.False(loading.BackgroundImage.enabled);
		Assert.NotEmpty(BCCache.Api.DataConfig.SkillHint);
		// Bullets come first and nets second, two of each.
		Assert.Equal(new[] { "bul_1", "bul_2", "web_1", "web_2" }, BCCache.Api.Bullets.Concat(BCCache.Api.Nets).Select(go => go.name));
		Assert.True(Play.Shown("BCViewHelper/Main/Central"));
	}

	// Gun 3 (group 2) shoots bullet 2 into net 2, which catch as gun 1's do.
	[Fact]
	public void GunThreesBulletsFlyAndCatch()
	{
		// The setup gives the player gun group 2 and gun 3 and makes both active. It keeps only
		// fish kind 1, with Rate 100, on which the test expects its first tap to catch.
		var server = Enter("player1", s =>
		{
			var p = s.FindAccount("player1").Player;
			p.GunGroups.Add(2); p.Guns.Add(new GameServer.Equip { Id = 3 }); p.ActiveGunGroup = 2; p.ActiveGun = 3;
			s.Battle.Fish.RemoveAll(k => k.Kind != 1); s.Battle.Fish[0].Rate = 100;
		});
		var fish = BCBattleController.Api.FishManager.Values.First();
		Play.Do("tap " + Play.At(fish));
		Assert.True(Play.Until(() => !BCBattleController.Api.FishManager.ContainsKey(fish.FishId)), "the fish is not caught");
		// Any gain over 500,000 shows that the catch paid more than the bet.
		Assert.True(Player(server, "player1").Gold > 500000);
		// The catch must log no exception through Debug.Errors.
		Assert.DoesNotContain(Debug.Errors, e => e.Contains("Exception"));
	}

	/// <summary>
	/// Uses Lobby rather than Enter, since Enter would fail its seating assertion with only 50
	/// gold.
	/// </summary>
	[Fact]
	public void WithoutGoldForTheSmallestBetBanCaOffersTheGemShopInstead()
	{
		var server = Lobby("player1", s => s.FindAccount("player1").Player.Gold = 50);
		Play.Do("click Central/BanCa/Feature");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/ConfirmBox")));
		Assert.Equal("Bạn không đủ vàng để bắn. Nạp thêm kim cương?", Text("BCViewHelper/System/ConfirmBox/MessageText"));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.GameState);
		// The refusal happens before any seat is taken on the server.
		Assert.False(Seated(server, "player1"));
	}

	[Fact]
	public void TapAndHoldFireBulletsThatCostTheBet()
	{
		var server = Enter("player1", s => s.Battle.Fish.ForEach(k => k.Rate = 0));   // nothing caught: the bets only
		Play.Do("tap 640 700");
		// One tap costs the 100 bet: 500,000 - 100 = 499,900 on the seat.
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == "499,900"));
		Assert.Equal(499900, Player(server, "player1").Gold);
		Play.Do("hold 640 700 30");
		// Holding fires repeatedly: gold at or below 499,700 means at least two more shots after
		// the tap.
		Assert.True(Play.Until(() => Player(server, "player1").Gold <= 499700));
		Play.Do("wait 1");
		long gold = Player(server, "player1").Gold;
		// After a one-second pause, the total spent is a whole number of 100 bets. For example,
		// 499,600 means four shots.
		Assert.True((500000 - gold) % 100 == 0);
		// The seat catches up with the server's gold, formatted the same invariant way.
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == gold.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)));
		Assert.StartsWith("clicked", Play.Do("click " + Seat + "0/MultipleButtons/IncreaseButton"));   // the bet steps to gun 2's next multiple
		Play.Do("tap 640 700");
		// The next shot costs 500, so the raised bet is 500.
		Assert.True(Play.Until(() => Player(server, "player1").Gold == gold - 500));
	}

	/// <summary>
	/// Traces one catch through the gold, the coin effect, the seat, the server's board and the
	/// room quest.
	/// </summary>
	[Fact]
	public void ABulletOnAFishCatchesItPaysTheBetTimesItsMultipleAndCountsForTheRoomQuest()
	{
		// Only kind 1 stays, with Rate 100, so the tapped fish is expected to die.
		var server = Enter("player1", s => { s.Battle.Fish.RemoveAll(k => k.Kind != 1); s.Battle.Fish[0].Rate = 100; });
		var fish = BCBattleController.Api.FishManager.Values.First();
		int id = fish.FishId;
		Play.Do("tap " + Play.At(fish));
		Assert.True(Play.Until(() => !BCBattleController.Api.FishManager.ContainsKey(id)), "the fish is not caught");
		Assert.Equal(500000 - 100 + 100 * 2, Player(server, "player1").Gold);
		Assert.True(Play.Until(() => Text("BCViewHelper/Battle/Battle/EffectContent/SmallFishFX/CoinText") == "+200"));
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == "500,100"));
		// The server drops the caught fish from room 0.
		Assert.False(server.Locked(s => s.BattleRooms[0].Fish.ContainsKey(id)));
		// One catch moves the quest from 0/10 to 1/10.
		Assert.True(Play.Until(() => Text("BCViewHelper/Battle/Battle/RoomQuest/QuestProcessText") == "<color=yellow>1/10</color>"));

		// A catch of a fish that is gone pays nothing.
		BCBattleController.Api.SendCatchFish(id, 100, 2);
		// Gives a late payment half a second to arrive before the gold is checked again.
		Play.Until(() => false, 0.5f);
		Assert.Equal(500100, Player(server, "player1").Gold);
	}

	[Fact]
	public void ALightingFishStrikesTwoFishOfAnotherKindThatPayWithIt()
	{
		// the seeded room's first wave: three fish of kind 1 (never caught by a bullet) and the lighting fish (kind 8, a chain of two)
		var server = Enter("player1", s => s.Battle.Fish = new List<GameServer.BattleFishKind> { new GameServer.BattleFishKind { Kind = 8, MultipleMin = 5, MultipleMax = 5, Special = true }, new GameServer.BattleFishKind { Kind = 1, Rate = 0, MultipleMin = 2, MultipleMax = 2 } });
		// Takes the board at entry: one kind-8 fish and the kind-1 fish, counted below.
		var board = BCBattleController.Api.FishManager.Values.ToList();
		var light = board.Single(f => f.FishKind == 8);
		var others = board.Where(f => f.FishKind == 1).Select(f => f.FishId).ToList();
		Assert.Equal(3, others.Count);
		int taps = 0;
		// Taps the lighting fish until it dies or ten taps are spent. Each wait lasts at most one
		// second, and taps counts the bets paid.
		while (!Play.Until(() => light == null || light.CurrentState == FISH_STATE.DIE, 1) && taps < 10) { Play.Do("tap " + Play.At(light)); taps++; }
		// Expected gold is 500,000 - 100 x taps + 500 (5 x the bet) + 2 x 200 (two kind-1 fish at
		// 2 x 100). For example, three taps give 500,600.
		Assert.True(Play.Until(() => Player(server, "player1").Gold == 500000 - 100 * taps + 500 + 2 * 200), "gold " + Player(server, "player1").Gold + " after " + taps);
		// Of the three kind-1 fish, exactly one is left on the server.
		Assert.Single(server.Locked(s => s.BattleRooms[0].Fish.Keys.Where(others.Contains).ToList()));
		Assert.True(Play.Until(() => BCBattleController.Api.FishManager.Keys.Count(others.Contains) == 1));
		// Two LightingFX effects sit in the pool, one per fish struck.
		Assert.True(Play.Until(() => BCObjectPool.Api.EffectPool.ContainsKey("LightingFX") && BCObjectPool.Api.EffectPool["LightingFX"].Count == 2), "no lightning drawn");
	}

	[Fact]
	public void AWheelFishSpinsForAnItemOfItsSuiteThatFliesToTheSeat()
	{
		// The three drop golds differ, so the gold after the catch identifies which drop the wheel
		// gave.
		var drops = new List<GameServer.BattleQuestDrop> { new GameServer.BattleQuestDrop { Id = 1, Gold = 1000 }, new GameServer.BattleQuestDrop { Id = 2, Gold = 2000 }, new GameServer.BattleQuestDrop { Id = 3, Gold = 5000 } };
		var server = Enter("player1", s => { s.Battle.Fish = new List<GameServer.BattleFishKind> { new GameServer.BattleFishKind { Kind = 9, MultipleMin = 3, MultipleMax = 3 } }; s.Battle.Wheels[9] = drops; });
		Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First()));
		Assert.True(Play.Until(() => Player(server, "player1").Gold > 500000), "no catch");
		// The gold must equal 500,000 - 100 + 300 (kind 9 at x3 on a 100 bet) + the drop's gold.
		// Drop 2 gives 502,200. Single throws if no drop, or more than one, matches.
		var drop = drops.Single(d => Player(server, "player1").Gold == 500000 - 100 + 300 + d.Gold);
		Assert.True(Play.Until(() => Play.Find(Seat + "0/WheelFX") != null), "no wheel");
		// The wheel shown on the seat carries the same drop as the server paid.
		Assert.Equal(drop.Id, Play.Find(Seat + "0/WheelFX").GetComponent<BCSpinFishFxView>().dropItem.BaseID);
		Assert.True(Play.Until(() => Play.Find(Seat + "0/FishItemDelivery") != null, 10), "no delivery");
		// The delivered item shows its gold as a quantity, for example "x2,000".
		Assert.Equal("x" + drop.Gold.ToString("N0", System.Globalization.CultureInfo.InvariantCulture), Text(Seat + "0/FishItemDelivery/itemView/QuantityText"));
		Assert.True(Play.Until(() => Play.Find(Seat + "0/WheelFX") == null), "the wheel stays");   // flown to the gun, shown, back to the pool
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == Player(server, "player1").Gold.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)));
	}

	/// <summary>
	/// With ParadeEvery 2, the test checks that the first catch brings a parade in place of the
	/// whole board.
	/// </summary>
	[Fact]
	public void EveryFewWavesTheRoomIsClearedForAParade()
	{
		var server = Enter("player1", s => { s.Battle.Fish.RemoveAll(k => k.Kind != 1); s.Battle.Fish[0].Rate = 100; s.Battle.ParadeEvery = 2; });
		var first = BCBattleController.Api.FishManager.Keys.ToList();
		// The first wave is four fish.
		Assert.Equal(4, first.Count);
		Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First()));
		// The parade is five fish whose ids follow the first wave's highest. After ids 1 to 4, the
		// parade is 5 to 9, with no other fish made in between.
		var parade = Enumerable.Range(first.Max() + 1, 5).ToList();
		Assert.True(Play.Until(() => BCBattleController.Api.FishManager.Keys.OrderBy(k => k).SequenceEqual(parade)), "no parade");
		Assert.Equal(parade, server.Locked(s => s.BattleRooms[0].Fish.Keys.OrderBy(k => k).ToList()));
		// The path object named 3 has exactly five bones holding one child each, matching the five
		// parade fish.
		Assert.Equal(5, Play.Find("BCViewHelper/Battle/Battle/FishContent/3").GetComponent<BCFishPath>().ListBone.Count(b => b.childCount == 1));
	}

	[Fact]
	public void ABombFishTakesTheOtherFishOnTheBoardWithIt()
	{
		// Every fish on the board is kind 3, at x5.
		var server = Enter("player1", s => s.Battle.Fish = new List<GameServer.BattleFishKind> { new GameServer.BattleFishKind { Kind = 3, MultipleMin = 5, MultipleMax = 5, Special = true } });
		var board = BCBattleController.Api.FishManager.Keys.ToList();
		Assert.Equal(4, board.Count);
		Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First()));
		// 500,000 - 100 + 4 x 500 = 501,900: the tapped fish and the three others each pay 5 x
		// 100. The failure message works the count back from the gain.
		Assert.True(Play.Until(() => Player(server, "player1").Gold == 500000 - 100 + 4 * 500), "the bomb took " + (Player(server, "player1").Gold - 499900) / 500 + " fish");
		Assert.False(server.Locked(s => s.BattleRooms[0].Fish.Keys.Any(board.Contains)));
		Assert.True(Play.Until(() => !BCBattleController.Api.FishManager.Keys.Any(board.Contains)));
	}

	[Fact]
	public void AKingFishWearsACrownAndTakesTheFishOfItsChildKindWithIt()
	{
		// Six fish of kinds 1, 2 and the kind-6 king; only the king can die from a bullet. The
		// test treats kind 1 as the king's child kind.
		var server = Enter("player1", s => { s.Battle.WaveSize = 6; s.Battle.Fish = new List<GameServer.BattleFishKind> { new GameServer.BattleFishKind { Kind = 1, Rate = 0 }, new GameServer.BattleFishKind { Kind = 2, Rate = 0 }, new GameServer.BattleFishKind { Kind = 6, MultipleMin = 10, MultipleMax = 10, Special = true } }; });
		var king = BCBattleController.Api.FishManager.Values.First(f => f.FishKind == 6);
		int kingId = king.FishId;
		// A crown object is attached to the king's transform.
		Assert.NotNull(king.transform.Find("Crown(Clone)"));
		var children = BCBattleController.Api.FishManager.Values.Where(f => f.FishKind == 1).Select(f => f.FishId).ToList();
		var others = BCBattleController.Api.FishManager.Keys.Except(children).Where(id => id != kingId).ToList();
		// The random wave must hold both child fish and other fish, or the check below proves
		// nothing.
		Assert.True(children.Count > 0 && others.Count > 0);
		// Lock mode makes the tap lock on the king.
		BCBattleController.Api.CheckLockFish(true);
		Play.Do("tap " + Play.At(king));
		// Every kind-1 fish leaves the server's board with the king.
		Assert.True(Play.Until(() => !server.Locked(s => s.BattleRooms[0].Fish.Keys.Any(children.Contains))), "the king's children stay");
		// The fish of other kinds all stay.
		Assert.True(server.Locked(s => others.All(s.BattleRooms[0].Fish.ContainsKey)));
		Assert.True(Play.Until(() => !BCBattleController.Api.FishManager.Keys.Any(children.Contains)));
	}

	[Fact]
	public void ABlackHoleSucksInTheFishWithinItsRangeAtEachCheck()
	{
		// Kind 7 is the only fish a bullet can kill, at x10 with Seconds 20. Seed, WaveSize and
		// ParadeEvery are set here for this test's board.
		var server = Enter("player1", s => { s.Battle.Seed = 1; s.Battle.WaveSize = 6; s.Battle.ParadeEvery = 0; s.Battle.Fish = new List<GameServer.BattleFishKind> { new GameServer.BattleFishKind { Kind = 1, Rate = 0 }, new GameServer.BattleFishKind { Kind = 1 }, new GameServer.BattleFishKind { Kind = 1 }, new GameServer.BattleFishKind { Kind = 7, MultipleMin = 10, MultipleMax = 10, Special = true, Seconds = 20 } }; });
		var fish = BCBattleController.Api.FishManager;
		var hole = fish.Values.Single(f => f.FishKind == 7);
		var at = hole.transform.position;
		System.Func<int, bool> near = id => fish.ContainsKey(id) && fish[id] != null && (fish[id].transform.position - at).magnitude <= 3;   // BlackHoleFX's effect_value
		// Splits the other fish by distance to the hole at the moment of the tap: board[true]
		// within 3 units, board[false] beyond.
		var board = fish.Keys.Where(id => id != hole.FishId).ToLookup(near);
		int last = fish.Keys.Max();
		// The board must have fish on both sides of the range, or the test proves nothing.
		Assert.True(board[true].Any() && board[false].Any());
		Loop.RealTime = true;   // the later fish age by the server's clock: the game keeps pace with it from here
		Play.Do("tap " + Play.At(hole));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Battle/Battle/NetContent/BlackHoleFX")), "no black hole");
		// All fish near the hole leave the server.
		Assert.True(Play.Until(() => !server.Locked(s => s.BattleRooms[0].Fish.Keys.Any(board[true].Contains))), "the fish near the hole stay");
		// The far ones all stay.
		Assert.True(server.Locked(s => board[false].All(s.BattleRooms[0].Fish.ContainsKey)));
		// the next checks take the fish that come near after the first
		List<int> late = null;
		// Server ids above last that the client shows within range. late is assigned inside the
		// lambda so that the next assertion can use the last list found.
		Assert.True(Play.Until(() => (late = server.Locked(s => s.BattleRooms[0].Fish.Keys.Where(id => id > last).ToList()).Where(near).ToList()).Count > 0), "no fish came near");
		// Later checks must take those late fish as well.
		Assert.True(Play.Until(() => !server.Locked(s => s.BattleRooms[0].Fish.Keys.Any(late.Contains))), "the later checks take nothing");
	}

	[Fact]
	public void TheRoomQuestSummonsABossThatDiesForTheWholeRoom()
	{
		// Quantity 1 makes the first catch complete the room quest.
		var server = Enter("player1", s => { s.Battle.Fish.RemoveAll(k => k.Kind != 1); s.Battle.Fish[0].Rate = 100; s.Battle.Quest.Quantity = 1; });
		Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First()));
		Assert.True(Play.Until(() => BCBattleController.Api.FishManager.Values.Any(f => f.IsBoss)), "no boss");
		var boss = BCBattleController.Api.FishManager.Values.Single(f => f.IsBoss);
		// The boss that the quest summons is kind 2.
		Assert.Equal(2, boss.FishKind);
		// Lock mode makes the tap aim at the boss itself.
		BCBattleController.Api.CheckLockFish(true);
		Play.Do("tap " + Play.At(boss));
		Assert.True(Play.Until(() => boss == null || boss.CurrentState == FISH_STATE.DIE), "the boss is not caught");
		// The server drops the boss once it dies.
		Assert.False(server.Locked(s => s.BattleRooms[0].Fish.ContainsKey(boss.FishId)));
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == Player(server, "player1").Gold.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)));
	}

	// The fish that have swum for a while when I sit down show on their paths.
	[Fact]
	public void FishAlreadySwimmingInTheRoomShowWhenISitDown()
	{
		var server = Lobby();
		// The second player seats first, so the room and its fish exist before player1 comes.
		Play.SeatPlayer2(server);
		Assert.True(Play.Until(() => server.Locked(s => s.BattleRooms.Count == 1 && s.BattleRooms[0].Fish.Count > 0)));
		// Moves every fish's BornMs 10,000 ms back under the lock, so each one has already swum
		// for ten seconds. Returns the sorted ids to compare against.
		var fish = server.Locked(s => { foreach (var f in s.BattleRooms[0].Fish.Values) f.BornMs -= 10000; return s.BattleRooms[0].Fish.Keys.OrderBy(k => k).ToList(); });
		Play.Do("click Central/BanCa/Feature");
		Assert.True(Play.Until(() => Seated(server, "player1") && !Play.Shown("BCViewHelper/Main/Central"), 120), "not seated");
		Assert.True(Play.Until(() => BCBattleController.Api.FishManager.Count == fish.Count), "the fish are not shown");
		Assert.Equal(fish, BCBattleController.Api.FishManager.Keys.OrderBy(k => k).ToList());
	}

	[Fact]
	public void AnotherPlayersCatchShowsOnTheirSeatAndLeavesMyGold()
	{
		var server = Enter("player1", s => s.Battle.Fish.RemoveAll(k => k.Kind != 1));
		var other = Play.SeatPlayer2(server);
		// Waits until the second seat shows player2's 20,000.
		Assert.True(Play.Until(() => Text(Seat + "1/GoldText") == "20,000"));
		// Sends the catch as player2 with the fish id, a bet of 10 and gun 1, given as name-value
		// pairs.
		other.Send("USER_CATCH_FISH", "FishID", BCBattleController.Api.FishManager.Keys.First(), "BulletMultiple", 10, "GunID", 1);
		Assert.True(Play.Until(() => Text(Seat + "1/GoldText") != "20,000"), "player2's catch not shown");
		// player1's own gold in the client stays 500,000.
		Assert.Equal(500000, BCBattleController.Api.MySelfInfo.Gold);
	}

	[Fact]
	public void WhenTheBossDiesTheOtherPlayersWhoHitItGetTheirShareFirst()
	{
		var server = Enter("player1", s => { s.Battle.Fish.RemoveAll(k => k.Kind != 1); s.Battle.Fish[0].Rate = 100; s.Battle.Quest.Quantity = 1; });
		var other = Play.SeatPlayer2(server);
		Assert.True(Play.Until(() => Text(Seat + "1/GoldText") == "20,000"));
		Play.Do("tap " + Play.At(BCBattleController.Api.FishManager.Values.First()));
		Assert.True(Play.Until(() => BCBattleController.Api.FishManager.Values.Any(f => f.IsBoss)), "no boss");
		var boss = BCBattleController.Api.FishManager.Values.Single(f => f.IsBoss);
		// Hit points of 2 let player2's one hit leave the boss at 1, so player1's next hit kills
		// it.
		server.Locked(s => s.BattleRooms[0].Fish[boss.FishId].Hp = 2);
		other.Send("USER_CATCH_FISH", "FishID", boss.FishId, "BulletMultiple", 10, "GunID", 1);   // player2's bullet hits it
		// Hp 1 shows that the server counted player2's hit.
		Assert.True(Play.Until(() => server.Locked(s => s.BattleRooms[0].Fish[boss.FishId].Hp == 1)));
		BCBattleController.Api.CheckLockFish(true);
		Play.Do("tap " + Play.At(boss));
		Assert.True(Play.Until(() => Text("BCViewHelper/Battle/Battle/EffectContent/GoldFishFX/CoinText") == "+10"), "no share shown on the boss");   // bet 10 x the boss's multiple 1
		// player2's share is added to their 20,000: 20,000 + 10 = 20,010.
		Assert.True(Play.Until(() => Text(Seat + "1/GoldText") == "20,010"));
		Assert.Equal(20010, Player(server, "player2").Gold);
		Assert.True(Play.Until(() => boss == null || boss.CurrentState == FISH_STATE.DIE), "the boss is not caught");
	}

	[Fact]
	public void ALockedFishDrawsTheGunsFireOnItself()
	{
		var server = Enter("player1", s => { s.Battle.Fish.RemoveAll(k => k.Kind != 1); s.Battle.Fish[0].Rate = 100; });
		// Takes the last fish, so that the lock test aims past the first one on the board.
		var fish = BCBattleController.Api.FishManager.Values.Last();
		int id = fish.FishId;
		BCBattleController.Api.CheckLockFish(true);
		Play.Do("tap " + Play.At(fish));
		// Tapping in lock mode locks that fish and turns auto fire on.
		Assert.Equal(id, BCBattleController.Api.LockFishId);
		Assert.True(BCBattleController.Api.IsAutoFire);
		// Auto fire alone, with no more taps, must catch the locked fish.
		Assert.True(Play.Until(() => !server.Locked(s => s.BattleRooms[0].Fish.ContainsKey(id))), "the locked fish is not caught");
		// The lock moves off the dead fish.
		Assert.True(Play.Until(() => BCBattleController.Api.LockFishId != id));
	}

	[Fact]
	public void TheSettingButtonSlidesTheSideMenuInAndOut()
	{
		Enter();
		const string Menu = "BCViewHelper/Battle/Battle/SettingPanelGo";
		// The side menu starts hidden, and each click on the setting button flips it.
		Assert.False(Play.Shown(Menu));
		Assert.StartsWith("clicked", Play.Do("click BCViewHelper/Battle/Battle/SettingButton"));
		Assert.True(Play.Shown(Menu));
		Play.Do("click BCViewHelper/Battle/Battle/SettingButton");
		Assert.False(Play.Shown(Menu));
	}

	[Fact]
	public void TheMenuButtonsOpenTheSettingsTheFishWikiAndTheShop()
	{
		Enter();
		Assert.StartsWith("clicked", Play.Do("click BCViewHelper/Battle/Battle/OptionButton"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Popup/SettingView")));
		Play.Do("click BCViewHelper/Popup/SettingView/CloseButton");
		Assert.StartsWith("clicked", Play.Do("click BCViewHelper/Battle/Battle/HelpButton"));
		// The wiki row for fish 3 shows its x5 multiple and its name.
		Assert.True(Play.Until(() => Text("BCViewHelper/PopupNotify/FishWikiView/Content/Fish_3") == "x5 Cá bom"));
		Play.Do("click BCViewHelper/PopupNotify/FishWikiView/btnClose");
		Assert.StartsWith("clicked", Play.Do("click BCViewHelper/Battle/Battle/ShoppingButton"));
		// The shop opens on the player's gold.
		Assert.True(Play.Until(() => Text("BCViewHelper/Popup/ShopView/Charge/Gold/txtValue") == "500,000"));
	}

	[Fact]
	public void TheWorldBossCountdownBringsTheJackpotBossWhosePotTheShotsFillAndItsCatcherWins()
	{
		const string View = "BCViewHelper/Battle/Battle/";
		var server = Enter("player1", s => { s.Battle.WorldBossSeconds = 600; s.Battle.JackpotShare = 50; s.Battle.Fish.RemoveAll(k => k.Kind != 1 && k.Kind != 105); });   // the boss's seeded row: hit points, x50 - x100
		Assert.Equal("x50 - x100", Text(View + "WorldBoss/MultipleText"));
		Assert.Matches("^(10|09):", Text(View + "WorldBoss/TimeText"));   // the next world boss in ten minutes
		server.Locked(s => s.BattleRooms[0].NextWorldBossMs = GameServer.Server.NowMs());   // its time comes (the client's clock of the server runs ahead)
		Assert.True(Play.Until(() => BCBattleController.Api.FishManager.Values.Any(f => f.IsBoss)), "no world boss");
		var boss = BCBattleController.Api.FishManager.Values.Single(f => f.IsBoss);
		Assert.Equal(105, boss.FishKind);
		Assert.DoesNotContain(BCBattleController.Api.FishManager.Values, f => f.FishKind == 105 && !f.IsBoss);   // it comes by the clock only, never in a wave
		// Each poll fires a tap at the top of the screen until the jackpot counter replaces
		// TopScene, for up to 20 seconds.
		Assert.True(Play.Until(() => { Play.Do("tap 640 100"); return Play.Shown(View + "TopScene_Jackpot") && !Play.Shown(View + "TopScene"); }, 20), "no jackpot counter");
		// Keeps firing until the room's pot tops 100,000.
		Assert.True(Play.Until(() => { Play.Do("tap 640 100"); return server.Locked(s => s.BattleRooms[0].Jackpot) > 100000; }, 20), "the shots fill no pot");
		// The pot as it stands before the boss is taken.
		long pot = server.Locked(s => s.BattleRooms[0].Jackpot);
		// The counter shows the pot, unless the pot has moved on since it was read.
		Assert.True(Play.Until(() => Text(View + "TopScene_Jackpot/JackpotGoldText") == pot.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) || server.Locked(s => s.BattleRooms[0].Jackpot) != pot));
		// Gold before the boss is taken, to measure the win.
		long gold = Player(server, "player1").Gold;
		BCBattleController.Api.CheckLockFish(true);
		Play.Do("tap " + Play.At(boss));
		Assert.True(Play.Until(() => boss == null || boss.CurrentState == FISH_STATE.DIE), "the jackpot boss is not caught");
		Assert.True(Play.Until(() => server.Locked(s => s.BattleRooms[0].Jackpot) == 0 && Player(server, "player1").Gold - gold > pot - 1000), "no pot paid");   // less a few shots
		// The counter hides once the pot is paid.
		Assert.True(Play.Until(() => !Play.Shown(View + "TopScene_Jackpot")));
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == Player(server, "player1").Gold.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)));
	}

	[Fact]
	public void TheSeaBehindTheFishScrollsAndItsDimmerFadesAway()
	{
		Enter();
		var back = BCBattleController.Api.BattleView.BackGround;
		// The first background image's x before the sea has had time to move.
		float x = back.BackList[0].rectTransform.localPosition.x;
		Assert.True(Play.Until(() => !back.Fader.gameObject.activeSelf), "the dimmer stays");
		// A larger x shows the sea scrolled.
		Assert.True(back.BackList[0].rectTransform.localPosition.x > x, "the sea stands still");
	}

	[Fact]
	public void IdlingTooLongQuitsTheRoomWithAMessage()
	{
		var server = Enter();
		// Sets the idle timer straight to the threshold instead of idling in real time.
		BCBattleController.Api.AFKKickTimer = BCConfig.Api.AFKKickThreshHold;
		Assert.True(Play.Until(() => Text("BCViewHelper/System/MessageBox/MessageText") == "Bạn đã không hoạt động quá lâu"));
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central")));
		// The server no longer seats the player after the kick.
		Assert.False(Seated(server, "player1"));
	}

	[Fact]
	public void TheServersKickLogsOutAndALostConnectionGoesBackToTheLobby()
	{
		var server = Enter();
		// KickFromBattle reports true for a seated player, and its text shows in the client's
		// confirm box.
		Assert.True(server.KickFromBattle(Player(server, "player1"), "Kicked by admin"));
		Assert.True(Play.Until(() => Text("BCViewHelper/System/ConfirmBox/MessageText") == "Kicked by admin"));
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		// Confirming returns to the tap-to-start login screen.
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Login/TapToStart")));
		Assert.False(Seated(server, "player1"));

		// Enters again, with a new server from Play.LogIn, for the second case.
		server = Enter();
		// Kick drops the battle session found by user name, and the client reports the lost
		// connection.
		server.Kick(server.Battle.Find("player1"));
		Assert.True(Play.Until(() => Text("BCViewHelper/System/MessageBox/MessageText") == "Bạn đã bị ngắt kết nối khỏi máy chủ"));
		// The battle view is gone and the lobby shows.
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && Play.Find("BCViewHelper/Battle/Battle") == null));
	}

	[Fact]
	public void ABetAboveTheGoldIsRefusedAndTheSeatShowsTheServersGold()
	{
		var server = Enter();
		// The server's gold drops to 50 after seating, while the client still holds 500,000.
		server.Locked(s => s.FindAccount("player1").Player.Gold = 50);
		Play.Do("tap 640 700");
		// The 100 bet is refused, and the seat takes the server's 50.
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == "50"));
		// The refused bet costs nothing.
		Assert.Equal(50, Player(server, "player1").Gold);
	}

	[Fact]
	public void RunningOutOfGoldInBattleConfirmsAndQuitsTheRoom()
	{
		// 150 gold pays one 100 bet and leaves 50, below the next bet.
		var server = Enter("player1", s => s.FindAccount("player1").Player.Gold = 150);
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == "50"));
		// Waits half a second, so that the client holds the 50 before the second tap.
		Play.Until(() => false, 0.5f);
		Play.Do("tap 640 700");
		// The second tap asks for the gem shop instead of firing.
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/ConfirmBox")));
		Assert.Equal("Bạn không đủ vàng để bắn. Nạp thêm kim cương?", Text("BCViewHelper/System/ConfirmBox/MessageText"));
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central")));
		Assert.False(Seated(server, "player1"));
		// Still 50, so the refused second shot was never charged.
		Assert.Equal(50, Player(server, "player1").Gold);
	}

	[Fact]
	public void ExitConfirmsThenLeavesTheSeatAndShowsTheLobby()
	{
		var server = Enter();
		Play.Do("tap 640 700");
		Assert.True(Play.Until(() => Text(Seat + "0/GoldText") == "499,900"));
		Assert.StartsWith("clicked", Play.Do("click BCViewHelper/Battle/Battle/ExitButton"));
		Assert.Equal("Bạn có muốn rời phòng?", Text("BCViewHelper/System/ConfirmBox/MessageText"));
		Play.Do("click BCViewHelper/System/ConfirmBox/ConfirmButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central") && Play.Find("BCViewHelper/Battle/Battle") == null));
		Assert.False(Seated(server, "player1"));
		// ExtendServer drops back to 0 after leaving.
		Assert.True(Play.Until(() => Player(server, "player1").ExtendServer == 0));
		// The lobby's gold shows the server's gold after the shot.
		Assert.True(Play.Until(() => Text("Central/ChargeGold/txtValue") == Player(server, "player1").Gold.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)));
		Assert.Equal(GAME_STATE.LOBBY, BCConfig.Api.GameState);
	}

	[Fact]
	public void OtherPlayersJoinFireAndLeaveTheRoom()
	{
		var server = Enter();
		var other = Play.SeatPlayer2(server);
		// The joining player shows on seat 1 with their name.
		Assert.True(Play.Until(() => Play.Shown(Seat + "1") && Text(Seat + "1/NameText") == "Player Two"));
		Assert.Equal("20,000", Text(Seat + "1/GoldText"));

		// player2 fires with a bet of 10, and their seat shows 20,000 - 10 = 19,990.
		other.Send("USER_FIRE", "GunID", 1, "BulletMultiple", 10, "Angle", 80f, "LockedFishID", 0);
		Assert.True(Play.Until(() => Text(Seat + "1/GoldText") == "19,990"));

		other.Send("USER_QUIT_BATTLE");
		// Quitting hides seat 1, while the player's own seat 0 stays.
		Assert.True(Play.Until(() => !Play.Shown(Seat + "1")));
		Assert.True(Play.Shown(Seat + "0"));
	}

	[Fact]
	public void ResourcePushesUpdateTheSeat()
	{
		var server = Enter();
		var p = Player(server, "player1");
		// Changes the Player read above, under the lock, without any client request.
		server.Locked(s => { p.Gem = 300; p.Gold = 123456; });
		// The push alone must bring 300 gems and 123,456 gold to the seat.
		Assert.True(server.PushBattleResources(p));
		Assert.True(Play.Until(() => Text(Seat + "0/GemText") == "300" && Text(Seat + "0/GoldText") == "123,456"));
	}
}
