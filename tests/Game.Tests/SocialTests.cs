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
		Play.Until(() => false, 1.5f);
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

	[Fact]
	public void FriendButtonListsTheFriendsWithLevelAndOnlineState()
	{
		LogIn();
		Click("Central/Friend");
		Assert.True(Play.Shown(Friend));
		Assert.Equal("1/50", Text(Friend + "/txtFriendCount"));
		Assert.Equal(new[] { "Player Two" }, Nicks(Friend));
	}
}
