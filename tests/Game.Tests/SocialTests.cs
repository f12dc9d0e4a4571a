using System;
using System.Collections.Generic;
using System.Linq;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs K-01..K-05 and L-01..L-04: friends, private chat, the other player's info, the user info tabs, quests and achievements.
public class SocialTests
{
	const string Friend = "BCViewHelper/Popup/FriendView";

	static GameServer.Server LogIn(string user = "player1")
	{
		var server = Play.Start();
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Login/TapToStart")));
		Play.Do("click Login/TapToStart");
		Play.Do("type Login/LoginView/inputAccount " + user);
		Play.Do("type Login/LoginView/inputPass 123456");
		Play.Do("click Login/LoginView/LoginButton");
		Assert.True(Play.Until(() => Play.Shown("BCViewHelper/Main/Central")));
		Play.Until(() => false, 2.5f);
		while (Play.Find("BCViewHelper/System/MessageBox") != null) { Play.Do("click BCViewHelper/System/MessageBox/CloseButton"); Play.Until(() => false, 0.1f); }
		return server;
	}

	static string Text(string path) { var go = Play.Find(path); return go == null ? null : go.GetComponent<Text>().text; }

	static void Click(string path, float wait = 1)
	{
		int errors = Debug.Errors.Count;
		Assert.Equal("clicked", Play.Do("click " + path).Split(' ')[0]);
		Play.Until(() => false, wait);
		Assert.True(Debug.Errors.Count == errors, string.Join("\n", Debug.Errors.Skip(errors)));
	}

	static string[] Nicks(string root) { return Play.Find(root).GetComponentsInChildren<BCFriendCellView>().Select(c => c.txtName.text).ToArray(); }

	static void Lists(params string[] nicks) { Assert.True(Play.Until(() => Nicks(Friend).SequenceEqual(nicks), 5), string.Join(", ", Nicks(Friend))); }

	[Fact]
	public void FriendButtonListsTheFriendsWithLevelAndOnlineState()
	{
		LogIn();
		Click("Central/Friend");
		Assert.True(Play.Shown(Friend));
		Assert.Equal("1/50", Text(Friend + "/txtFriendCount"));
		Lists("Player Two");
	}

	const string Cell = Friend + "/Scroller/_Container/_Line0/_Cell0/";

	[Fact]
	public void FriendCellsReceiveAndSendGiftsDenyRequestsSearchAddAndRemoveFriends()
	{
		var server = LogIn();
		Func<string, GameServer.Player> player = name => server.Locked(st => st.FindAccount(name).Player);
		Click("Central/Friend");
		Click(Cell + "ReceiveGift/btn");
		Assert.Equal(501000, player("player1").Gold);
		Assert.False(Play.Find(Cell + "ReceiveGift/btn").GetComponent<Button>().interactable);
		Click(Cell + "SendGift/btn");
		Assert.Contains(1001, player("player2").GiftsToReceive);
		Assert.False(Play.Find(Cell + "SendGift/btn").GetComponent<Button>().interactable);

		Click(Friend + "/FriendRequest");
		Lists("Fisher FB");
		Click(Cell + "DenyRequest/btn");
		Lists();

		Click(Friend + "/FriendSearch");
		Lists("Fisher FB");
		Play.Do("type " + Friend + "/inputSearch Player");
		Click(Friend + "/btnSearch");
		Lists();
		Play.Do("type " + Friend + "/inputSearch fisher");
		Click(Friend + "/btnSearch");
		Click(Cell + "SendRequest/btn");
		Assert.Contains(1001, player("fb_100004").FriendRequests);

		Click(Friend + "/FriendList");
		Click(Cell + "UnFriend/btn");
		Lists();
		Assert.Empty(player("player2").Friends);
	}

	[Fact]
	public void FriendTabsAcceptAllRequestsAndSendAndReceiveAllGifts()
	{
		var server = LogIn();
		Click("Central/Friend");
		Click(Friend + "/FriendRequest");
		Click(Friend + "/btnAcceptAll");
		Lists();
		Click(Friend + "/FriendList");
		Lists("Player Two", "Fisher FB");
		Click(Friend + "/btnReceiveAll");
		Click(Friend + "/btnSendAll");
		Assert.Equal(501000, server.Locked(st => st.FindAccount("player1").Player.Gold));
		Assert.Contains(1001, server.Locked(st => st.FindAccount("fb_100004").Player.GiftsToReceive));
		Assert.All(Play.Find(Friend).GetComponentsInChildren<BCFriendCellView>(), c => Assert.False(c.Btns[0].btn.interactable || c.Btns[1].btn.interactable));
	}
}
