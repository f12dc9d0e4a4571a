using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as `dotnet run --project player` does (server stand-in in-process, scenes from player/), and drives
// it through the engine stand-in's console.
public static class Play
{
	/// <summary>
	/// Resets what a fresh process would start with: the loop, the previous server, the prefs, the
	/// logged errors and the game's singletons. Only then does it start a new server and game.
	/// </summary>
	public static GameServer.Server Start()
	{
		Loop.Reset();
		if (Program.Server != null) Program.Server.Dispose();
		// Each start gets its own prefs file, so nothing one test saves is read by the next.
		PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "bc-tests-" + Guid.NewGuid().ToString("N") + ".json");
		PlayerPrefs.DeleteAll();
		Debug.Errors.Clear();
		// a new process: the game's singletons start empty
		foreach (var type in typeof(Studio.BC.BCConfig).Assembly.GetTypes())
		{
			foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				// Clears only static fields typed as their own class. Consts and readonly fields
				// cannot be set, and fields of an open generic type cannot be set through
				// reflection.
				if (field.FieldType == type && !field.IsLiteral && !field.IsInitOnly && !type.ContainsGenericParameters) field.SetValue(null, null);
			}
		}
		return Program.Start();
	}

	// Starts the game (the server's state set up first, if asked) and logs in with the seeded password, up to the lobby.
	public static GameServer.Server LogIn(string user, Action<GameServer.GameState> setup = null)
	{
		var server = Start();
		if (setup != null) server.Locked(setup);
		Assert.True(Until(() => Shown("BCViewHelper/Main/Login/TapToStart")));
		Do("click Login/TapToStart");
		Do("type Login/LoginView/inputAccount " + user);
		Do("type Login/LoginView/inputPass 123456");
		Do("click Login/LoginView/LoginButton");
		Assert.True(Until(() => Shown("BCViewHelper/Main/Central")));
		return server;
	}

	// player2 seated in the console player's battle room, through a battle client of its own.
	public static SmartfoxServerClient SeatPlayer2(GameServer.Server server)
	{
		server.Locked(s => s.FindAccount("player2").Token = "token-2");
		var other = new GameObject("player2").AddComponent<SmartfoxServerClient>();
		other.Init("127.0.0.1", server.SfsPort, "player2", 1, "token-2", GameServer.Server.BattleZone, "", "vn", "1.0.0");
		// QUICK_PLAY is sent only once the battle zone knows player2.
		Assert.True(Until(() => server.Locked(s => server.Battle.Find("player2") != null)));
		other.Send("QUICK_PLAY");
		other.Send(d => { }, "BROADCAST_READY");
		return other;
	}

	// The screen point "x y" of a world position (the battle camera is the main camera), for the console's tap and hold.
	public static string At(Vector3 world)
	{
		var p = Camera.main.WorldToScreenPoint(world);
		// Invariant culture, so a comma decimal separator never gets into the "x y" text the
		// console splits on the space.
		return p.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + p.y.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public static string At(Studio.BC.BCFish fish) { return At(fish.transform.position); }

	public static string Do(string line)
	{
		return EngineConsole.Execute(line);
	}

	public static bool Until(Func<bool> condition, float seconds = 20)
	{
		return Loop.RunUntil(condition, seconds);
	}

	public static GameObject Find(string path)
	{
		return EngineConsole.Find(path);
	}

	public static bool Shown(string path)
	{
		var go = Find(path);
		// An object that exists but is inactive, or sits under an inactive parent, counts as not
		// shown.
		return go != null && go.activeInHierarchy;
	}
}
