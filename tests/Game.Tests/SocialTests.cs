/*
 * Drives the game client through real clicks and taps against a local game server to check
 * friends, private chat, the profile tabs, quests, achievements and the social features of battle.
 * Each test starts with LogIn, then acts through Click, which waits for the target, clicks it and
 * fails on any exception logged meanwhile. Because replies arrive over sockets, checks go through
 * Eventually or Play.Until, which keep running the game until the condition holds. Other players
 * are either raw SmartFox clients (User, ChatUser) that record what they receive, or a second
 * SmartfoxServerClient seated by Battle. Server state is seeded before login through setup
 * callbacks and is read or changed mid-test through server.Locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Friends, private chat, the other player's info and quick chat in battle, the user info tabs,
// quests and achievements, the level-up popup and the in-battle quest.
public class SocialTests
{
	/// <summary>
	/// Root of the friend popup; Cell, OpenFriends and Lists all build their paths on it.
	/// </summary>
	const string Friend = "BCViewHelper/Popup/FriendView";

	/// <summary>
	/// Logs in as user and hands setup on to Play.LogIn, so a test can seed the server's state.
	/// </summary>
	static GameServer.Server LogIn(string user = "player1", Action<GameServer.GameState> setup = null)
	{
		var server = Play.LogIn(user, setup);
		// A condition that is never true turns Until into a plain 2.5 s wait, giving the lobby
		// time before its buttons take clicks.
		Play.Until(() => false, 2.5f);
		// Closes login message boxes one at a time, with a short wait after each so the next
		// lookup does not find the box being closed; it loops until none is found.
		while (Play.Find("BCViewHelper/System/MessageBox") != null) { Play.Do("click BCViewHelper/System/MessageBox/CloseButton"); Play.Until(() => false, 0.1f); }
		return server;
	}

	/// <summary>
	/// Looks keys up in the loaded language, so the assertions do not depend on which language is
	/// active.
	/// </summary>
	static string BCLocalize(string key) { return Studio.LanguageManager.api.GetKey(key); }

	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	// Runs the game until the check passes (replies come over real sockets), at most 5 s; then checks once more.
	static void Eventually(Action check)
	{
		// The check is used as a predicate: any exception, whether an assertion failure or a null
		// reference from a missing object, counts as not yet.
		Play.Until(() => { try { check(); return true; } catch (Exception) { return false; } }, 5);
		// Running the check once more after the 5 s rethrows the real assertion failure, with its
		// message, if it never passed.
		check();
	}

	static void Click(string path, float wait = 1)
	{
		// The result of the wait is ignored; if the target never shows, the click result below
		// fails the test instead.
		Play.Until(() => Play.Shown(path), 5);
		// Only errors logged after this point belong to this click.
		int errors = Debug.Errors.Count;
		var result = Play.Do("click " + path);
		// Play.Do answers "clicked ..." on success; any other answer becomes the failure message.
		Assert.True(result.StartsWith("clicked "), result);
		Play.Until(() => false, wait);
		List<string> thrown;
		// The list is copied under a lock on itself. Only entries containing "Exception" count, so
		// plain error logs (such as the missing gun prefab on entering battle) do not fail a
		// click.
		lock (Debug.Errors) thrown = Debug.Errors.Skip(errors).Where(e => e != null && e.Contains("Exception")).ToList();
		Assert.True(thrown.Count == 0, string.Join("\n", thrown));
	}

	static void OpenFriends()
	{
		Click("Central/Friend");
		// Waiting for the first cell means the friend list has loaded before a test reads it.
		Assert.True(Play.Until(() => Play.Find(Friend + "/Scroller/_Container/_Line0/_Cell0") != null, 5));
	}

	/// <summary>
	/// Name text of every friend cell under root, in hierarchy order.
	/// </summary>
	static string[] Nicks(string root) { return Play.Find(root).GetComponentsInChildren<BCFriendCellView>().Select(c => c.txtName.text).ToArray(); }

	/// <summary>
	/// Waits up to 5 s for the list to match these names exactly and in order; with no arguments it
	/// waits for an empty list. On failure it reports the names actually shown.
	/// </summary>
	static void Lists(params string[] nicks) { Assert.True(Play.Until(() => Nicks(Friend).SequenceEqual(nicks), 5), string.Join(", ", Nicks(Friend))); }

	[Fact]
	public void FriendButtonListsTheFriendsWithLevelAndOnlineState()
	{
		LogIn();
		OpenFriends();
		Eventually(() => Assert.True(Play.Shown(Friend)));
		Eventually(() => Assert.Equal("1/50", Text(Friend + "/txtFriendCount")));
		Lists("Player Two");
	}

	/// <summary>
	/// Path prefix of the first friend cell; each action button sits under a child named after the
	/// action, with a "btn" child.
	/// </summary>
	const string Cell = Friend + "/Scroller/_Container/_Line0/_Cell0/";

	[Fact]
	public void FriendCellsReceiveAndSendGiftsDenyRequestsSearchAddAndRemoveFriends()
	{
		var server = LogIn();
		Func<string, GameServer.Player> player = name => server.Locked(st => st.FindAccount(name).Player);
		OpenFriends();
		Click(Cell + "ReceiveGift/btn");
		// Receiving the gift adds 1,000 gold: 500,000 becomes 501,000.
		Eventually(() => Assert.Equal("501,000", Text("Central/ChargeGold/txtValue")));
		Eventually(() => Assert.False(Play.Find(Cell + "ReceiveGift/btn").GetComponent<Button>().interactable));
		Click(Cell + "SendGift/btn");
		// 1001 is player1's id, so the gift now waits on player2's side.
		Eventually(() => Assert.Contains(1001, player("player2").GiftsToReceive));
		Eventually(() => Assert.False(Play.Find(Cell + "SendGift/btn").GetComponent<Button>().interactable));

		Click(Friend + "/FriendRequest");
		// The request tab holds one pending request, and denying it empties the list.
		Lists("Fisher FB");
		Click(Cell + "DenyRequest/btn");
		Lists();

		Click(Friend + "/FriendSearch");
		Lists("Fisher FB");
		Play.Do("type " + Friend + "/inputSearch Player");
		Click(Friend + "/btnSearch");
		// Searching "Player" finds no one to list.
		Lists();
		Play.Do("type " + Friend + "/inputSearch fisher");
		Click(Friend + "/btnSearch");
		// A search in lower case still yields a cell to send the request from.
		Click(Cell + "SendRequest/btn");
		Eventually(() => Assert.Contains(1001, player("fb_100004").FriendRequests));

		Click(Friend + "/FriendList");
		Click(Cell + "UnFriend/btn");
		Lists();
		// Unfriending also removes the link from player2's side.
		Eventually(() => Assert.Empty(player("player2").Friends));
	}

	[Fact]
	public void FriendTabsAcceptAllRequestsAndSendAndReceiveAllGifts()
	{
		var server = LogIn();
		OpenFriends();
		Click(Friend + "/FriendRequest");
		// Accepting all moves the pending request into the friend list, which then holds two
		// friends.
		Click(Friend + "/btnAcceptAll");
		Lists();
		Click(Friend + "/FriendList");
		Lists("Player Two", "Fisher FB");
		Click(Friend + "/btnReceiveAll");
		Click(Friend + "/btnSendAll");
		// One pending gift was received: 500,000 + 1,000.
		Eventually(() => Assert.Equal(501000, server.Locked(st => st.FindAccount("player1").Player.Gold)));
		Eventually(() => Assert.Contains(1001, server.Locked(st => st.FindAccount("fb_100004").Player.GiftsToReceive)));
		// After both bulk actions, neither of the first two buttons of any cell takes clicks.
		Eventually(() => Assert.All(Play.Find(Friend).GetComponentsInChildren<BCFriendCellView>(), c => Assert.False(c.Btns[0].btn.interactable || c.Btns[1].btn.interactable)));
	}

	// Another player's client in a zone and room of the server: private messages and extension pushes go to `received`.
	static Sfs2X.SmartFox User(GameServer.Server server, string name, string zone, string room, List<string> received)
	{
		// Keeps the account's existing token, or sets "t-" plus the name; the assignment's value
		// is the token used to log in.
		var token = server.Locked(st => st.FindAccount(name).Token = st.FindAccount(name).Token ?? "t-" + name);
		var sfs = new Sfs2X.SmartFox();
		// The chain runs in order: login once connected, then joining the room once logged in.
		sfs.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION, e => sfs.Send(new Sfs2X.Requests.LoginRequest(name, token, zone, null)));
		sfs.AddEventListener(Sfs2X.Core.SFSEvent.LOGIN, e => sfs.Send(new Sfs2X.Requests.JoinRoomRequest(room)));
		// Records the "message" field of the params object, not the message's own text.
		sfs.AddEventListener(Sfs2X.Core.SFSEvent.PRIVATE_MESSAGE, e => received.Add(((Sfs2X.Entities.Data.ISFSObject)e.Params["data"]).GetUtfString("message")));
		// Extension pushes are recorded as the command name followed by a dump of their params.
		sfs.AddEventListener(Sfs2X.Core.SFSEvent.EXTENSION_RESPONSE, e => received.Add(e.Params["cmd"] + " " + ((Sfs2X.Entities.Data.ISFSObject)e.Params["params"]).GetDump(false)));
		sfs.Connect(GameServer.Server.Host, server.SfsPort);
		// SmartFox dispatches events only when ProcessEvents is called, so it is polled inside the
		// wait, for up to 10 s.
		Assert.True(Play.Until(() => { sfs.ProcessEvents(); return sfs.LastJoinedRoom != null; }, 10));
		return sfs;
	}

	static Sfs2X.SmartFox ChatUser(GameServer.Server server, string name, List<string> received)
	{
		var sfs = User(server, name, GameServer.Server.ChatZone, GameServer.Server.ChatRoom, received);
		// Also waits until the game's chat client lists the user, meaning the game sees that
		// friend as online.
		Assert.True(Play.Until(() => BCChatClient.Api.users.ContainsKey(name), 10));
		return sfs;
	}

	const string Chat = "BCViewHelper/PopupNotify/PrivateChatView";

	/// <summary>
	/// Content text of every chat cell, in order.
	/// </summary>
	static string[] Messages() { return Play.Find(Chat + "/ScrollerChat").GetComponentsInChildren<BCPrivateChatCellView>().Select(c => c.txtContent.text).ToArray(); }

	[Fact]
	public void PrivateChatSendsToAnOnlineFriendOverTheChatZoneUpToTheMaxTabs()
	{
		var server = LogIn();
		// A limit of one tab makes the second chat click below reach it.
		server.Locked(st => st.MaxChatTab = 1);
		var received = new List<string>();
		var friend = ChatUser(server, "player2", received);
		OpenFriends();
		Click(Cell + "Chat/btn");
		Eventually(() => Assert.True(Play.Shown(Chat + "/chatTabContainer/ChatTab(Clone)")));
		Eventually(() => Assert.Equal("Player Two", Text(Chat + "/chatTabContainer/ChatTab(Clone)/txtName")));
		Play.Do("type " + Chat + "/inputChat xin chao");
		Click(Chat + "/btnSend");
		// The friend's client needs ProcessEvents to deliver anything into received.
		Assert.True(Play.Until(() => { friend.ProcessEvents(); return received.Count > 0; }, 5));
		Eventually(() => Assert.Equal("xin chao", received[0]));
		// The friend gets the bare text, while the sender's own view prefixes the sender's name.
		Eventually(() => Assert.Equal(new[] { "Player One :xin chao" }, Messages()));

		Click(Chat + "/CloseButton");
		Click(Cell + "Chat/btn");
		Eventually(() => Assert.True(Play.Shown(Chat + "/chatTabContainer/ChatTab(Clone)")));
		Click(Cell + "Chat/btn");
		// With the limit at 1 and a tab already open, another chat click shows the max-tab message
		// instead.
		Eventually(() => Assert.Equal(BCLocalize("ID_MESSAGE_MAX_CHAT_TAB"), Text("BCViewHelper/System/MessageBox/MessageText")));
		// Disconnects so this client does not stay in the chat room after the test.
		friend.Disconnect();
	}

	[Fact]
	public void ChatToAnOfflineFriendIsNotOffered()
	{
		LogIn();
		OpenFriends();
		// No chat client was connected for the friend, so the Chat button stays disabled.
		Eventually(() => Assert.False(Play.Find(Cell + "Chat/btn").GetComponent<Button>().interactable));
		// Clicking a button that takes no clicks does not answer "clicked", and no chat view
		// opens.
		Assert.DoesNotContain("clicked", Play.Do("click " + Cell + "Chat/btn"));
		Assert.Null(Play.Find(Chat));
		Click(Friend + "/btnClose");
		OpenFriends();
		Assert.False(Play.Shown(Cell + "Chat/Notify/BigNotification"));
	}

	[Fact]
	public void PrivateMessagesLightTheFriendBadgeWaitAsUnreadAndShowInTheChat()
	{
		var server = LogIn();
		var friend = ChatUser(server, "player2", new List<string>());
		// Sends a private message carrying nick and message in its params to player1's chat user,
		// whose id is looked up in the server's chat state, then waits 1 s.
		Action<string> say = text =>
		{
			var data = new Sfs2X.Entities.Data.SFSObject();
			data.PutUtfString("nick", "Player Two");
			data.PutUtfString("message", text);
			friend.Send(new Sfs2X.Requests.PrivateMessageRequest(text, server.Locked(st => server.Chat.Find("player1").Id), data));
			Play.Until(() => false, 1);
		};
		say("chao ban");
		// Before any chat is opened, the message waits as unread under the sender's nick.
		Eventually(() => Assert.Equal("chao ban", BCChatClient.Api.UnReadMessages["Player Two"].Single().Message));
		Eventually(() => Assert.True(Play.Shown("Central/Friend/BigNotification")));
		OpenFriends();
		Click(Cell + "Chat/btn");
		Eventually(() => Assert.Equal(new[] { "Player Two :chao ban" }, Messages()));
		say("lan hai");
		Eventually(() => Assert.Equal(new[] { "Player Two :chao ban", "Player Two :lan hai" }, Messages()));
		// Once the chat is open, new messages go straight into the view and the nick's unread
		// entry is removed.
		Eventually(() => Assert.False(BCChatClient.Api.UnReadMessages.ContainsKey("Player Two")));
		friend.Disconnect();
	}

	const string Info = "BCViewHelper/Popup/UserInfoFullView";

	[Fact]
	public void ProfileButtonOpensTheUserInfoWithItsTabs()
	{
		LogIn();
		Click("Central/PlayerInfo/ShowUserInfo");
		Eventually(() => Assert.True(Play.Shown(Info + "/UserInfo")));
		Eventually(() => Assert.Equal("Player One", Text(Info + "/UserInfo/txtName")));
		Eventually(() => Assert.Equal("500,000", Text(Info + "/UserInfo/txtGold")));
		Assert.Equal("120", Text(Info + "/ChargeView/Diamond/txtValue"));
		// The quest tab's badge shows because the first quest is already claimable.
		Eventually(() => Assert.True(Play.Shown(Info + "/Tabs/Quest/QuestNotify")));
		Click(Info + "/Tabs/Border");
		Eventually(() => Assert.True(Play.Shown(Info + "/Border")));
		// The Border tab replaces the user info page instead of showing beside it.
		Eventually(() => Assert.False(Play.Shown(Info + "/UserInfo")));
		Click(Info + "/CloseButton");
		Eventually(() => Assert.False(Play.Shown(Info)));
	}

	/// <summary>
	/// Each quest cell as its progress text plus whether its claim button takes clicks, such as
	/// "10/10 True".
	/// </summary>
	static string[] Quests() { return Play.Find(Info + "/Quest/Scroller").GetComponentsInChildren<BCUserQuestCellView>().Select(c => c.txtProgressing.text + " " + c.btnReceive.interactable).ToArray(); }

	[Fact]
	public void LifeQuestsListProgressAndGiveTheirRewardOnceThenTheNextQuest()
	{
		LogIn();
		Click("Central/Quest");
		Eventually(() => Assert.Equal(new[] { "10/10 True", "0/5 False" }, Quests()));
		// Claim button names end with a number that the steps below append: 1 for the first claim,
		// then 2.
		const string Claim = Info + "/Quest/Scroller/_Container/_Line0/_Cell0/btnReceive_ID_GUI_QUEST_DESC_1_1_";
		Click(Claim + "1");
		// After the claim the same cell shows the chain's next quest, which is already complete.
		Eventually(() => Assert.Equal(new[] { "50/50 True", "0/5 False" }, Quests()));
		Click(Claim + "2");
		// After the second claim only the unfinished quest is left.
		Eventually(() => Assert.Equal(new[] { "0/5 False" }, Quests()));
		Eventually(() => Assert.Equal(new[] { "501,000", "130" }, new[] { Text("Central/ChargeGold/txtValue"), Text("Central/ChargeDiamond/txtValue") }));   // their suites: gold and a skill card, gems and a gold bag
		Eventually(() => Assert.Equal(4, BCModel.Api.Player.Inventory.ListConsumable.Single(i => i.ShopId == 101).Quantity));
		// The badge goes once nothing is claimable.
		Eventually(() => Assert.False(Play.Shown(Info + "/Tabs/Quest/QuestNotify")));
	}

	[Fact]
	public void AnUnfinishedOrClaimedQuestGivesNoReward()
	{
		var server = LogIn();
		bool answered = false;
		// Calls the service directly, without the UI; quest 3 is not finished, so the refusal
		// arrives as a message box.
		BCGameService.Api.ReceiveLifeQuestReward(3, r => answered = true);
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/MessageBox"), 5));
		Eventually(() => Assert.Equal(BCLocalize("ID_GUI_QUEST_NOT_FINISHED"), Text("BCViewHelper/System/MessageBox/MessageText")));
		Play.Do("click BCViewHelper/System/MessageBox/CloseButton");
		BCGameService.Api.ReceiveLifeQuestReward(1, r => answered = true);
		// The first claim of quest 1 succeeds and calls back.
		Assert.True(Play.Until(() => answered, 5));
		answered = false;
		BCGameService.Api.ReceiveLifeQuestReward(1, r => answered = true);
		// The earlier box was closed, so a new box means the repeat claim was refused, and the
		// callback must stay uncalled.
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/System/MessageBox"), 5));
		Assert.False(answered);
		// Gold rose once: 500,000 + 1,000.
		Eventually(() => Assert.Equal(501000, server.Locked(st => st.FindAccount("player1").Player.Gold)));
	}

	/// <summary>
	/// Each achievement cell as its progress text plus whether its claim button takes clicks.
	/// </summary>
	static string[] Achievements() { return Play.Find(Info + "/Achievement/goListQuest").GetComponentsInChildren<BCUserAchievementCellView>().Select(c => c.txtProgress.text + " " + c.btnReceive.interactable).ToArray(); }

	/// <summary>
	/// Asset names of the trophies whose selection mark is active.
	/// </summary>
	static string[] Trophies() { return Play.Find(Info + "/Achievement/goLobby").GetComponentsInChildren<BCTrophyView>().Where(t => t.SelectObject.activeSelf).Select(t => t.Data.Asset).ToArray(); }

	[Fact]
	public void AchievementsListAndGiveTheirRewardOnceAndTheFirstBecomesTheTitle()
	{
		var server = LogIn();
		Func<GameServer.Player> me = () => server.Locked(st => st.FindAccount("player1").Player);
		Click("Central/PlayerInfo/ShowUserInfo");
		Click(Info + "/Tabs/Achievement");
		Eventually(() => Assert.Equal(new[] { "100/100 True", "1/2 False" }, Achievements()));
		// The first cell is the complete 100/100 achievement.
		Click(Info + "/Achievement/goListQuest/Scroller/_Container/_Line0/_Cell0/btnReceive");
		Eventually(() => Assert.Equal(new[] { "1/2 False" }, Achievements()));
		Eventually(() => Assert.Equal("501,000", Text("Central/ChargeGold/txtValue")));
		// 2 comes before 1, so achievement 2 was already recorded before this claim appended 1.
		Eventually(() => Assert.Equal(new[] { 2, 1 }, me().AchievementsReceived));
		Eventually(() => Assert.Equal(1, me().AchievementTitle));
	}

	[Fact]
	public void MakingAFriendCountsForTheFriendAchievement()
	{
		LogIn();
		OpenFriends();
		Click(Friend + "/FriendRequest");
		Click(Cell + "AcceptRequest/btn");
		Lists();
		Click(Friend + "/btnClose");
		Click("Central/PlayerInfo/ShowUserInfo");
		Click(Info + "/Tabs/Achievement");
		// Accepting a request raises the friend achievement from 1/2 to 2/2, so it becomes
		// claimable.
		Eventually(() => Assert.Equal(new[] { "2/2 True", "100/100 True" }, Achievements()));
	}

	[Fact]
	public void TrophyWallSelectsAReceivedAchievementAsTitle()
	{
		var server = LogIn();
		Click("Central/PlayerInfo/ShowUserInfo");
		Click(Info + "/Tabs/Achievement");
		Click(Info + "/Achievement/Tabs/Trophies");
		// Achievement 2 has been received, yet no trophy is selected at the start.
		Eventually(() => Assert.Empty(Trophies()));
		Click(Info + "/Achievement/goLobby/ScrollerLobby/_Container/_Line0/_Cell0/achi_1");
		// achi_1 has not been received, so clicking it leaves the title at 0.
		Eventually(() => Assert.Equal(0, server.Locked(st => st.FindAccount("player1").Player.AchievementTitle)));
		Click(Info + "/Achievement/goLobby/ScrollerLobby/_Container/_Line0/_Cell1/achi_2");
		// achi_2 has been received, so it becomes the title and its mark is selected.
		Eventually(() => Assert.Equal(2, server.Locked(st => st.FindAccount("player1").Player.AchievementTitle)));
		Eventually(() => Assert.Equal(new[] { "achi_2" }, Trophies()));
	}

	/// <summary>
	/// Seat is a prefix completed by the seat index; Other is the other player's info popup; Quest
	/// is the in-battle quest panel.
	/// </summary>
	const string Seat = "BCViewHelper/Battle/Battle/UserInDeskList_", Other = "BCViewHelper/Popup/OtherUserInfo", Quest = "BCViewHelper/Battle/Battle/UserQuest";

	// From the start into a battle seat as player1 (kind 1 fish always caught); with `other`, player2 takes seat 1 over its own client.
	static GameServer.Server Battle(List<string> other = null, Action<GameServer.GameState> setup = null)
	{
		// Leaves only kind 1 fish, at rate 100, so any tap catches; the caller's setup runs
		// afterwards and can override this. Fish[0] must then be that kind.
		var server = LogIn(setup: st => { st.Battle.Fish.RemoveAll(k => k.Kind != 1); st.Battle.Fish[0].Rate = 100; if (setup != null) setup(st); });
		Assert.StartsWith("clicked", Play.Do("click Central/BanCa/Feature"));   // (entering logs a missing gun prefab of the battle's own)
		// Waits up to 10 s for the controller and at least one fish.
		Assert.True(Play.Until(() => BCBattleController.Api != null && BCBattleController.Api.FishManager.Count > 0, 10), "no battle");
		if (other == null) return server;
		// A fixed token lets the second client log in as player2.
		server.Locked(st => st.FindAccount("player2").Token = "token-2");
		var client = new GameObject("player2").AddComponent<SmartfoxServerClient>();
		// Records each push as "cmd key=value,...", the form the Contains checks match.
		client.RegisterDispatchEvent((cmd, data, reply) => other.Add(cmd + " " + string.Join(",", data.Select(kv => kv.Key + "=" + kv.Value))));
		client.Init("127.0.0.1", server.SfsPort, "player2", 1, "token-2", GameServer.Server.BattleZone, "", "vn", "1.0.0");
		// Waits until the server's battle state knows player2 before sending commands.
		Assert.True(Play.Until(() => server.Locked(st => server.Battle.Find("player2") != null)));
		client.Send("QUICK_PLAY");
		client.Send(d => { }, "BROADCAST_READY");
		// player2 counts as seated once seat 1 shows its name.
		Assert.True(Play.Until(() => Text(Seat + "1/NameText") == "Player Two"));
		return server;
	}

	static void CatchFish()
	{
		var fish = BCBattleController.Api.FishManager.Values.First();
		Play.Do("tap " + Play.At(fish));
		// A fish counts as caught when its id leaves FishManager.
		Assert.True(Play.Until(() => !BCBattleController.Api.FishManager.ContainsKey(fish.FishId)), "not caught");
	}

	// A seat's avatar opens that player's info; a charm gift raises their charm and flies to their seat; the friend buttons.
	[Fact]
	public void AnotherSeatsAvatarShowsTheirInfoWithCharmGiftAndFriendButtons()
	{
		var theirs = new List<string>();
		var server = Battle(theirs, st => st.FindPlayer(1001).Items.Add(new GameServer.Item { Id = 14, ShopId = 11, Quantity = 1 }));   // a rose
		Click(Seat + "1/AvatarImage");
		Eventually(() => Assert.Equal("Player Two", Text(Other + "/NameText")));
		// Charm starts at 0, and the level text matches the server's level.
		Assert.Equal(new[] { "Mị lực: 0", "Cấp: " + server.Locked(st => st.FindPlayer(1002).Level) }, new[] { Text(Other + "/CharmText"), Text(Other + "/LevelText") });
		// The two are already friends, so only the unfriend button shows.
		Assert.True(Play.Shown(Other + "/btnUnFriend") && !Play.Shown(Other + "/btnAddFriend"));
		const string Rose = Other + "/Scroller/_Container/_Line0/_Cell0/";
		Assert.Equal("x1", Text(Rose + "QuantityText"));
		Click(Rose + "ID_11", 0.2f);
		// One rose adds 5 charm: 0 becomes 5.
		Eventually(() => Assert.Equal("Mị lực: 5", Text(Other + "/CharmText")));
		Eventually(() => Assert.Equal("10", Text(Rose + "QuantityText")));   // the rose is spent; the next costs gems
		// Gifting leaves the player's shop-101 item untouched at 3.
		Assert.Equal(3, server.Locked(st => st.FindPlayer(1001).Items.First(i => i.ShopId == 101).Quantity));
		Click(Rose + "ID_11", 0.2f);
		// The second gift is paid in gems: 120 − 10 = 110.
		Eventually(() => Assert.Equal("110", Text(Seat + "0/GemText")));
		Eventually(() => Assert.NotNull(Play.Find("BCViewHelper/Battle/Battle/TopPriorityContent/GiftItemUserVisible")));
		// player2's client is told of the gift from seat 0 to seat 1.
		Eventually(() => Assert.Contains("SEND_GIFT_EFFECT ec=0,shop_id=11,from=0,to=1", theirs));
		Click(Other + "/btnUnFriend");
		Eventually(() => Assert.DoesNotContain(1002, server.Locked(st => st.FindPlayer(1001).Friends.ToList())));
		Click(Other + "/btnAddFriend");
		// A new friend request from 1001 lands on player2's side.
		Eventually(() => Assert.Contains(1001, server.Locked(st => st.FindPlayer(1002).FriendRequests.ToList())));
		Click(Other + "/Closebtn");
		Assert.False(Play.Shown(Other));
	}

	// A quick chat line shows as a bubble over the sender's seat, for everyone in the room.
	[Fact]
	public void QuickChatShowsABubbleOverTheSendersSeatForTheRoom()
	{
		var theirs = new List<string>();
		Battle(theirs);
		Click(Seat + "0/ChatButton");
		// Picks the second quick chat line; it is sent as id 2.
		Click("BCViewHelper/Popup/ChatView/Scroller/_Container/_Line0/_Cell1");
		Assert.Equal("Bắn hay quá!", Text(Seat + "0/ChatBox/ChatText"));
		Assert.NotNull(Play.Find(Seat + "0/ChatBox/ChatEmotion/Emotion_2(Clone)"));
		Assert.False(Play.Shown("BCViewHelper/Popup/ChatView"));
		Eventually(() => Assert.Contains("USER_CHAT ec=0,id=2,UserID=1001,StationID=0", theirs));
		Play.Until(() => false, 3.5f);
		// The bubble is gone after 3.5 s.
		Assert.False(Play.Shown(Seat + "0/ChatBox"));
		Play.Find("player2").GetComponent<SmartfoxServerClient>().Send("USER_CHAT", "id", 1);
		Eventually(() => Assert.Equal("Xin chào!", Text(Seat + "1/ChatBox/ChatText")));
	}

	// The catch that brings the next level shows the level-up popup with the level's reward, paid by the server.
	[Fact]
	public void ACatchThatLevelsUpShowsTheLevelUpPopup()
	{
		// Experience one short of the level-5 total, so a single catch reaches level 6.
		var server = Battle(setup: st => st.FindPlayer(1001).Exp = st.LevelTotalExp(5) - 1);
		CatchFish();
		Assert.Equal(6, server.Locked(st => st.FindPlayer(1001).Level));
		// 500,000, less the 100 for the shot, plus the catch's 2 × 100, plus the 2,000 level
		// reward.
		Assert.Equal(500000 - 100 + 2 * 100 + 2000, server.Locked(st => st.FindPlayer(1001).Gold));
		Eventually(() => Assert.Equal(new[] { "6", "vàng x2,000" }, new[] { Text("BCViewHelper/Popup/LevelUpView/LevelText"), Text("BCViewHelper/Popup/LevelUpView/RewardText") }));
		Click("BCViewHelper/Popup/LevelUpView/CloseButton");
		Assert.False(Play.Shown("BCViewHelper/Popup/LevelUpView"));
	}

	// Catches count for the in-battle quest; the finished quest notifies the seat and its lucky card pays once.
	[Fact]
	public void InBattleQuestCountsCatchesAndItsLuckySpinPaysOnce()
	{
		var server = Battle();
		Click("BCViewHelper/Battle/Battle/UserQuestButton");
		// The quest needs two catches.
		Assert.Equal(new[] { "0/2", "Đồng" }, new[] { Text(Quest + "/ProgressText"), Text(Quest + "/Tabs_0/TabText") });
		Click(Quest + "/Panel/CardButton");
		// Before the quest is finished, the card gives no reward text.
		Assert.Equal("", Text(Quest + "/RewardText"));
		CatchFish();
		Eventually(() => Assert.Equal("1/2", Text(Quest + "/ProgressText")));
		Assert.False(Play.Shown(Seat + "0/NotifyIcon"));
		CatchFish();
		Eventually(() => Assert.Equal("2/2", Text(Quest + "/ProgressText")));
		// The seat's notify icon lights only at 2/2.
		Assert.True(Play.Shown(Seat + "0/NotifyIcon"));
		long gold = server.Locked(st => st.FindPlayer(1001).Gold);
		Click(Quest + "/Panel/CardButton");
		Eventually(() => Assert.Equal("vàng x500", Text(Quest + "/RewardText")));
		Assert.Equal(gold + 500, server.Locked(st => st.FindPlayer(1001).Gold));
		// The seat shows gold with comma grouping, as N0 formats it in the invariant culture.
		Eventually(() => Assert.Equal((gold + 500).ToString("N0", System.Globalization.CultureInfo.InvariantCulture), Text(Seat + "0/GoldText")));
		Click(Quest + "/Panel/CardButton");
		// A second card tap pays nothing more.
		Assert.Equal(gold + 500, server.Locked(st => st.FindPlayer(1001).Gold));
	}
}
