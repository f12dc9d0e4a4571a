/*
 * Drives the lobby's event center through the UI console: it logs in, switches tabs, clicks
 * milestones, days and quests, and reads back both the on-screen texts and the server-side player.
 * Each test starts with its own login, and LogIn waits until the daily-login track appears,
 * because the event center opens on its own after login. Rewards are checked in two places: on the
 * server player, read under the server's lock, and on the client model, polled until the server's
 * answer has arrived. Failed claims are checked through the message box that Refused closes again,
 * so the next step starts with no box open.
 */
using System;
using System.Linq;
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The event center and the daily login: from the start of the player, through the console and the
// GameServer stand-in (events seeded in seed.json "events"; player1 has logged in on 3 days, charged 600, 1500 fish points).
public class EventTests
{
	const string View = "BCViewHelper/Popup/EventView";
	const string Days = View + "/EventLogin/DailyLogin/ItemContent/PrefabItem";
	const string MessageBox = "BCViewHelper/System/MessageBox";

	/// <summary>
	/// Returns null when no object is found at the path, so a missing view reads as null and does
	/// not throw.
	/// </summary>
	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	/// <summary>
	/// The console's reply must start with "clicked"; any other reply, such as one for a button
	/// that is not interactable, fails the test at once.
	/// </summary>
	static void Click(string path) { Assert.StartsWith("clicked", Play.Do("click " + path)); }

	/// <summary>
	/// The predicate is never true, so this only lets the given seconds of frames run.
	/// </summary>
	static void Wait(float seconds = 0.5f) { Play.Until(() => false, seconds); }

	/// <summary>
	/// Reads the player under the server's lock, so the read never overlaps a request the server is
	/// handling.
	/// </summary>
	static GameServer.Player Player(GameServer.Server server, string user) { return server.Locked(s => s.FindAccount(user).Player); }

	// Logs in; the lobby opens the event center on its own, on the daily-login tab.
	static GameServer.Server LogIn(string user, Action<GameServer.GameState> seed = null, bool events = true)
	{
		// The optional seed is handed to Play.LogIn. The event tests use it to clear the events
		// before the client loads them.
		var server = Play.LogIn(user, seed);
		// Skipped when no event is expected, as in the test where the events are cleared and only
		// a message box appears.
		if (events) Assert.True(Play.Until(() => Play.Shown(Days)), "the daily-login track is not shown");
		return server;
	}

	/// <summary>
	/// Tab buttons are named by event type, for example Tab10 or Tab31. The short wait lets the
	/// chosen panel fill before it is read.
	/// </summary>
	static void Tab(int type) { Click(View + "/Container/Tab" + type + "/btnTab"); Wait(); }

	// Clicks, expects the server's refusal in a message box, closes it.
	static void Refused(string path, string message)
	{
		Click(path);
		Assert.True(Play.Until(() => Play.Shown(MessageBox)), "no message box");
		Assert.Equal(message, Text(MessageBox + "/MessageText"));
		Click(MessageBox + "/CloseButton");
	}

	[Fact]
	public void TheLobbyOpensTheEventCenterWithATabPerRunningEventOrSaysNoneIsHappening()
	{
		LogIn("player1");
		// The tabs are expected in this order, which is not sorted by type number. The daily-login
		// tab 30 comes first and is the one selected.
		Assert.Equal(new[] { "Tab30", "Tab10", "Tab31", "Tab15", "Tab32" },
			Play.Find(View + "/Container").GetComponentsInChildren<BCEventTabView>().Select(t => t.name).ToArray());
		Assert.Equal("Điểm cá", Text(View + "/Container/Tab32/txtName"));
		Assert.True(Play.Shown(View + "/Container/Tab30/SelectedGo"));
		Assert.False(Play.Shown(MessageBox));
		// The charge panel shows the player's 500000 gold with thousands separators.
		Assert.Equal("500,000", Text(View + "/Charge/Gold/txtValue"));

		// The second login clears every event in the seed. The lobby must then say that no event
		// is running, and it must never create the event view.
		LogIn("player1", s => s.Events.Clear(), false);
		Assert.True(Play.Until(() => Play.Shown(MessageBox)));
		Assert.Equal("Hiện chưa có sự kiện nào", Text(MessageBox + "/MessageText"));
		Assert.Null(Play.Find(View));
	}

	[Fact]
	public void SwitchingTabsShowsThatEventsPanel()
	{
		LogIn("player1");
		Tab(10);
		Assert.True(Play.Shown(View + "/Container/Tab10/SelectedGo"));
		// After switching to tab 10, the daily-login track must be hidden while the charge
		// milestones are shown.
		Assert.False(Play.Shown(View + "/EventLogin/DailyLogin"));
		Assert.Equal("Thời gian: 01/01/2026 00:00 - 31/12/2099 23:59", Text(View + "/txtEventDate"));
		Assert.Equal("Nhận", Text(View + "/EventLogin/DrawView/Container/MileStone1002/txtStatus"));
		Assert.Equal("Chưa đạt", Text(View + "/EventLogin/DrawView/Container/MileStone1003/txtStatus"));
		Tab(31);
		Assert.False(Play.Shown(View + "/EventLogin"));
		// The weekly cell shows the quest text followed by its progress, 40 of 100 fish.
		Assert.Equal("Bắt 100 con cá bất kỳ (40/100)", Text(View + "/WeeklyEvent/Scroller/_Container/_Line0/_Cell1/EventDesc"));
	}

	[Fact]
	public void ClaimingAChargeMilestoneGivesItsRewardsOnce()
	{
		var server = LogIn("player1");
		Tab(10);
		// Milestone 1002 is the one that reads as claimable in the tab-switching test.
		Click(View + "/EventLogin/DrawView/Container/MileStone1002/btnClaim");
		Assert.True(Play.Until(() => Play.Shown("EventRewardView/btnReceive")));
		// Polls until the reward view has built both item rows, because they come in after the
		// button shows.
		Assert.True(Play.Until(() => Play.Find("EventRewardView").GetComponentsInChildren<BCItemView>().Length == 2), "not two rewards");
		Click("EventRewardView/btnReceive");
		Assert.True(Play.Until(() => !Play.Shown("EventRewardView")));
		Assert.Equal("Đã nhận", Text(View + "/EventLogin/DrawView/Container/MileStone1002/txtStatus"));
		Assert.True(Play.Shown(View + "/EventLogin/DrawView/Container/MileStone1002/ReceivedGo"));
		Assert.True(Play.Until(() => Play.Shown(View + "/EventLogin/DrawView/Container/MileStone1002/gift_open")));
		// Gold 500000 plus the milestone's 1000 gives 501000 on the server. The client model is
		// then polled until it shows the same figure.
		Assert.Equal(501000, Player(server, "player1").Gold);
		Assert.True(Play.Until(() => BCModel.Api.Player.InfoBase.Gold == 501000));
		// The skill card with shop id 1 in group 2 ends at 6 after the claim. The purchase test
		// starts at 5, since buying 4 gives 9.
		Assert.Equal(6, Player(server, "player1").Items.Single(i => i.ShopId == 1 && i.Group == 2).Quantity);
	}

	[Fact]
	public void TheChargeEventsButtonClosesTheEventsAndOpensTheTopUp()
	{
		LogIn("player1");
		// The charge button is hidden on the daily-login tab and is only reachable from tab 10.
		Assert.False(Play.Shown(View + "/btnCharge"));
		Tab(10);
		Click(View + "/btnCharge");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/GemView")));
		Assert.Equal("NẠP KIM CƯƠNG", Text("BCViewHelper/PopupNotify/GemView/txtTitle"));
		Assert.False(Play.Shown(View));
	}

	[Fact]
	public void AWeeklyQuestDoneIsClaimedOnceAndOneNotDoneCannotBe()
	{
		var server = LogIn("player1");
		Tab(31);
		const string Quests = View + "/WeeklyEvent/Scroller/_Container/_Line0/";
		// The catch-fish quest at 40 of 100 is not done, so its button must refuse the click. The
		// play-times quest at 5 of 5 is done and can be claimed.
		Assert.Contains("not interactable", Play.Do("click " + Quests + "_Cell1/ID_GUI_EVENT_WEEKLY_LOGIN_CATCH_FISH_ALL_100_40_100"));
		Click(Quests + "_Cell0/ID_GUI_EVENT_WEEKLY_LOGIN_PLAY_TIMES_5_5_5");
		Assert.True(Play.Until(() => Text(Quests + "_Cell0/ReceiveText") == "Đã nhận"));
		// One claimed quest adds 2000 to the 500000 gold. Quest id 3101 is then recorded under
		// event 31.
		Assert.Equal(502000, Player(server, "player1").Gold);
		Assert.Equal(new[] { 3101 }, Player(server, "player1").EventReceived[31]);
	}

	[Fact]
	public void TheFirstChargeRewardIsClaimedAfterACharge()
	{
		var server = LogIn("player1");
		Tab(15);
		// Every dynamic image must have its Image enabled, meaning its asset loaded, before the
		// rewards are claimed.
		Assert.True(Play.Until(() => Play.Find(View + "/FirstCharge").GetComponentsInChildren<BCDynamicImage>().All(i => i.GetComponent<Image>().enabled)), "an icon without its asset");
		Click(View + "/FirstCharge/ReceiveButton");
		Assert.True(Play.Until(() => !Play.Find(View + "/FirstCharge/ReceiveButton").GetComponent<Button>().interactable));
		// After the claim the button stays disabled. Gem becomes 130 and consumable 101 ends at 4,
		// both on the server and in the client's inventory.
		Assert.Equal(130, Player(server, "player1").Gem);
		Assert.Equal(4, Player(server, "player1").Items.Single(i => i.ShopId == 101 && i.Group == 1).Quantity);
		Assert.True(Play.Until(() => BCModel.Api.Player.Inventory.ListConsumable.Single(i => i.ShopId == 101).Quantity == 4), "the client's inventory");

		// player2 has not charged, so no receive button is shown. The charge button leads to the
		// top-up view instead.
		LogIn("player2");
		Tab(15);
		Assert.False(Play.Shown(View + "/FirstCharge/ReceiveButton"));
		Click(View + "/FirstCharge/ChargeButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/PopupNotify/GemView")));
	}

	[Fact]
	public void TheFishPointEventShowsPointsRanksRewardsAndClaimsAMilestone()
	{
		var server = LogIn("player1");
		Tab(32);
		Assert.Equal("Điểm của bạn: 1500", Text(View + "/FishPoint/MinePoint"));
		// player1's 1500 fish points put them at rank 1, ahead of player2's 800. The leaderboard
		// below lists the same two players in that order.
		Assert.Equal("Hạng của bạn: 1", Text(View + "/FishPoint/MineRank"));
		Click(View + "/FishPoint/LeatherBoardButton");
		Assert.True(Play.Until(() => Play.Shown("FishPointLeatherBoardView")));
		Func<BCFishPointLeatherBoardItem[]> board = () => Play.Find("FishPointLeatherBoardView").GetComponentsInChildren<BCFishPointLeatherBoardItem>();
		Assert.True(Play.Until(() => board().Length == 2));
		var rows = board();
		Assert.Equal(new[] { "Player One 1500", "Player Two 800" }, rows.Select(r => r.Name.GetComponent<Text>().text + " " + r.Point.GetComponent<Text>().text).ToArray());
		Click("FishPointLeatherBoardView/CloseButton");
		Click(View + "/FishPoint/RewardBoardButton");
		Assert.True(Play.Until(() => Play.Shown("FishPointRewardBoardView")));
		// This wait is not asserted. The assertion that follows reads the rank labels and checks
		// that there are two.
		Play.Until(() => Play.Find("FishPointRewardBoardView").GetComponentsInChildren<BCFishPointRewardBoardItem>().Length == 2);
		Assert.Equal(new[] { "Hạng 1", "Hạng 2 - 10" }, Play.Find("FishPointRewardBoardView").GetComponentsInChildren<BCFishPointRewardBoardItem>()
			.Select(r => r.Rank.GetComponent<Text>().text).ToArray());
		Click("FishPointRewardBoardView/CloseButton");
		const string First = View + "/FishPoint/Scroller/_Container/_Line0/_Cell0/";
		Click(First + "ReceiveButton");
		Assert.True(Play.Until(() => Text(First + "ReceiveText") == "Đã nhận"));
		// The first milestone's claim adds 2000 gold. The second milestone is not reached, so its
		// button is not interactable.
		Assert.Equal(502000, Player(server, "player1").Gold);
		Assert.Contains("not interactable", Play.Do("click " + View + "/FishPoint/Scroller/_Container/_Line0/_Cell1/ReceiveButton"));
	}

	[Fact]
	public void TheDailyLoginTrackShowsTheDaysAndWhichCanBeClaimed()
	{
		var server = LogIn("player1");
		Assert.Equal(3, Player(server, "player1").LoginDays.Count);
		var days = Play.Find(View + "/EventLogin/DailyLogin/ItemContent").GetComponentsInChildren<BCDailyLoginItem>();
		// The player has logged in on 3 days. The track shows days 1, 2, 3 and 7, and only the
		// first three carry the selected effect.
		Assert.Equal(new[] { "Ngày 1", "Ngày 2", "Ngày 3", "Ngày 7" }, days.Select(d => d.ItemText.GetComponent<Text>().text).ToArray());
		Assert.Equal(new[] { true, true, true, false }, days.Select(d => d.Item.transform.Find("SelectedFX") != null).ToArray());
		// Polls because the gift_new marks are added after the rows appear. The three claimable
		// days also light the badge on tab 30.
		Assert.True(Play.Until(() => days.Count(d => d.Item.transform.Find("gift_new") != null) == 3));
		Assert.True(Play.Shown(View + "/Container/Tab30/NotifyGo"));
	}

	[Fact]
	public void ClaimingADayGivesItsRewardsAndMarksItReceived()
	{
		var server = LogIn("player1");
		// Day rows are named by their reward's loc id. Day 101 gives consumable 101 straight away,
		// with no reward view, and it ends at 4.
		Click(Days + "/locID: 101");
		Assert.True(Play.Until(() => Play.Shown(Days + "/isReceiptGameObject")));
		Assert.Equal(4, Player(server, "player1").Items.Single(i => i.ShopId == 101 && i.Group == 1).Quantity);

		Click(Days + "/locID: SKILL_1");
		Assert.True(Play.Until(() => Play.Shown("EventRewardView/btnReceive")));
		Assert.True(Play.Until(() => Play.Find("EventRewardView").GetComponentsInChildren<BCItemView>().Length == 2), "not two rewards");
		Click("EventRewardView/btnReceive");
		Assert.True(Play.Until(() => !Play.Shown("EventRewardView")));
		// The SKILL_1 day opens a reward view with two rewards. They add 2 skill cards, taking 5
		// to 7, and 1000 gold, taking 500000 to 501000. With day 101, two days are now marked
		// received.
		Assert.Equal(7, Player(server, "player1").Items.Single(i => i.ShopId == 1 && i.Group == 2).Quantity);
		Assert.Equal(501000, Player(server, "player1").Gold);
		Assert.Equal(2, Play.Find(View + "/EventLogin/DailyLogin/ItemContent").GetComponentsInChildren<BCDailyLoginItem>()
			.Count(d => d.isReceiptGameObject.activeSelf));
	}

	[Fact]
	public void ADayNotYetReachedCannotBeClaimed()
	{
		var server = LogIn("player1");
		Refused(Days + "/locID: 102", "Chưa đủ điều kiện nhận phần thưởng");
		Assert.Equal(0, Player(server, "player1").Items.Count(i => i.ShopId == 102 && i.Group == 1));
		// A refused day must change nothing: no item 102 is given and no received list is created
		// for event 30.
		Assert.False(Player(server, "player1").EventReceived.ContainsKey(30));
	}

	[Fact]
	public void ADayIsClaimedOnlyOnce()
	{
		var server = LogIn("player1");
		Click(Days + "/locID: 101");
		Assert.True(Play.Until(() => Play.Shown(Days + "/isReceiptGameObject")));
		Refused(Days + "/locID: 101", "Bạn đã nhận phần thưởng này rồi");
		// After the refused second claim, the quantity is still the 4 from the first claim.
		Assert.Equal(4, Player(server, "player1").Items.Single(i => i.ShopId == 101 && i.Group == 1).Quantity);
	}

	[Fact]
	public void TheDailyLoginHelpExplainsTheEvent()
	{
		LogIn("player1");
		Click(View + "/EventLogin/DailyLogin/HelpButton");
		Assert.True(Play.Until(() => Play.Shown(MessageBox)));
		Assert.Equal("Đăng nhập mỗi ngày để nhận quà theo số ngày đã đăng nhập.", Text(MessageBox + "/MessageText"));
	}
}
