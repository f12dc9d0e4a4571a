// The start: does Unity's part for the game. It starts the GameServer stand-in on loopback, registers the two scenes
// (their objects and the inspector values a scene would hold), loads BCLoading and runs the frame loop with the console.
using System;
using System.IO;
using Studio.BC;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static GameServer.Server Server;

	public static int Main(string[] args)
	{
		using (Start())
		{
			var input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
			Loop.RealTime = true;
			EngineConsole.Run(input, Console.Out, args.Length > 0);
		}
		return 0;
	}

	public static GameServer.Server Start()
	{
		Server = new GameServer.Server();
		Server.Start();
		// settings of the start (README "Settings"): the server's maintenance / force-update switches, a Facebook sign-in token
		Server.Maintenance = Env("BC_MAINTENANCE") == "1";
		Server.ForceUpdate = Env("BC_FORCE_UPDATE") == "1";
		Server.ForceUpdateVersion = Env("BC_FORCE_UPDATE_VERSION");
		if (Env("BC_FACEBOOK_TOKEN") != null) Facebook.Unity.FB.SetTestToken(null, Env("BC_FACEBOOK_TOKEN"));
		SceneManager.Register("BCLoading", () =>
		{
			var activator = UnityEngine.Object.Instantiate(Resources.Load<GameActivator>("GameActivator"));
			activator.name = "GameActivator";
			activator.ServiceConfigLink = Server.ServiceConfigUrl;
			if (Env("BC_RESOURCE") != "Internal") activator.Resource = EnumResourceType.Local;   // else the scene's own Internal
			activator.IsPreloadPrefabs = true;
		});
		SceneManager.Register("BC2D", () =>
		{
			UnityEngine.Object.Instantiate(Resources.Load<BCViewHelper>("BCViewHelper")).name = "BCViewHelper";
		});
		SceneManager.LoadScene("BCLoading");
		Loop.Frame();
		return Server;
	}

	static string Env(string name) { return Environment.GetEnvironmentVariable(name); }
}
