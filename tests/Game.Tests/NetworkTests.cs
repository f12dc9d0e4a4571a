/*
 * Checks that a request built from key/value pairs reaches the in-process game server's chat zone
 * as an SFS object and comes back to the client as a dictionary with the same values. The server's
 * ECHO handler keeps what it received and sends it back. The test then checks the wire type on the
 * server side and each value on the client side.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class NetworkTests
{
	[Fact]
	public void TheGamesRequestObjectSurvivesTheTripToTheServerAndBack()
	{
		Loop.Reset();
		using (var server = new GameServer.Server())
		{
			server.Start();
			// The token set on the account here must match the one passed to Init, or the login is
			// refused.
			server.Locked(st => st.FindAccount("player1").Token = "token-1");
			ISFSObject received = null;
			server.Chat.Handlers["ECHO"] = (s, p) => { received = p; s.Send("ECHO", p); };

			var client = new GameObject("client").AddComponent<SmartfoxServerClient>();
			client.Init("127.0.0.1", server.SfsPort, "player1", 1, "token-1", GameServer.Server.ChatZone, "", "vn", "1.0.0");
			// The request is sent only once the chat zone lists player1 as logged in.
			Assert.True(Loop.RunUntil(() => server.Chat.Find("player1") != null, 10));

			Dictionary<string, object> reply = null;
			// Send takes the reply callback, the command, then alternating keys and values.
			client.Send(d => reply = d, "ECHO", "gold", 1234567890123L, "nick", "Cá", "rate", 1.5, "ok", true,
				"ids", new List<object> { 1, 2 }, "gun", new Dictionary<string, object> { { "id", 3 } });
			Assert.True(Loop.RunUntil(() => reply != null, 10));

			// The 13-digit gold value must arrive on the server typed as LONG.
			Assert.Equal(SFSDataType.LONG, (SFSDataType)received.GetData("gold").Type);
			Assert.Equal(1234567890123L, reply["gold"]);
			Assert.Equal("Cá", reply["nick"]);
			Assert.Equal(1.5, reply["rate"]);
			Assert.Equal(true, reply["ok"]);
			Assert.Equal(new List<object> { 1, 2 }, reply["ids"]);
			Assert.Equal(3, ((Dictionary<string, object>)reply["gun"])["id"]);
		}
	}
}
