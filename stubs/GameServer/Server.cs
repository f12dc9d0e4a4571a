// Stand-in for the game's servers (not the real server): the entry point. Listens on 127.0.0.1 only, on free ports:
// HTTP for the service config (/mobile/api) and the web service (/Service/Services.aspx), TCP for the SmartFox-style zones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public partial class Server : IDisposable
	{
		public const string LobbyZone = "BCLobby", BattleZone = "BCBattle", ExternalZone = "BCExternal", PkZone = "BCPK", ChatZone = "BCChat", ChatRoom = "BCChatRoom";
		public const string Host = "127.0.0.1", ServiceConfigPath = "/mobile/api", WebPath = "/Service/Services.aspx";

		readonly string seedPath;
		HttpListener http;
		TcpListener tcp;
		readonly List<TcpClient> clients = new List<TcpClient>();
		volatile bool running;

		public GameState State { get; private set; }
		public readonly object Sync = new object();   // the one lock around state and sessions
		public int HttpPort { get; private set; }
		public int SfsPort { get; private set; }
		public string ServiceConfigUrl { get { return "http://" + Host + ":" + HttpPort + ServiceConfigPath; } }
		public string WebUrl { get { return "http://" + Host + ":" + HttpPort + WebPath; } }

		// Settings that change the service-config answer.
		public bool Maintenance;
		public string MaintenanceTitle = "Maintenance", MaintenanceMessage = "The server is under maintenance. Please come back later.";
		public bool ForceUpdate;
		public string ForceUpdateUrl = "https://play.google.com/store/apps/details?id=com.studio.bc", ForceUpdateMessage = "A new version is available. Please update the game.";
		public string ForceUpdateVersion;     // when set, only clients whose gameVersion is older must update
		public int ConfigCode;                // when set, the answer is only this error code

		public Action<string> Log;

		public Zone Lobby { get { return Zones[LobbyZone]; } }
		public Zone Battle { get { return Zones[BattleZone]; } }
		public Zone External { get { return Zones[ExternalZone]; } }
		public Zone Pk { get { return Zones[PkZone]; } }
		public Zone Chat { get { return Zones[ChatZone]; } }

		public Server(string seedPath = null)
		{
			this.seedPath = seedPath;
			State = new GameState();
			foreach (var z in new[] { LobbyZone, BattleZone, ExternalZone, PkZone, ChatZone }) Zones[z] = new Zone(z);
			Chat.RequireToken = false;
			Chat.AddRoom(ChatRoom);
			Lobby.CheckSecretKeys = true;
			InitWeb();
			InitLobby();
			InitAccount();
			InitLobbyFeatures();
			InitMailShop();
			InitEvents();
			InitExternal();
			InitPk();
			InitSocial();
			InitSkins();
			InitBattle();
			InitSkills();
		}

		// each feature's commands live in its own file
		partial void InitAccount();
		partial void InitLobbyFeatures();
		partial void InitMailShop();
		partial void InitEvents();
		partial void InitExternal();
		partial void InitPk();
		partial void InitSocial();
		partial void InitSkins();
		partial void InitBattle();
		partial void InitSkills();

		public void Start()
		{
			var path = seedPath ?? FindSeed();
			if (path != null) State = GameState.Load(path); else Trace("seed.json not found, starting empty");
			tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			SfsPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
			for (int attempt = 0; http == null; attempt++)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				var h = new HttpListener();
				h.Prefixes.Add("http://" + Host + ":" + port + "/");
				try { h.Start(); http = h; HttpPort = port; }
				catch (HttpListenerException) { h.Close(); if (attempt > 20) throw; }
			}
			running = true;
			new Thread(AcceptTcp) { IsBackground = true, Name = "GameServer TCP" }.Start();
			new Thread(AcceptHttp) { IsBackground = true, Name = "GameServer HTTP" }.Start();
			Trace("web " + WebUrl + ", zones on " + Host + ":" + SfsPort);
		}

		static string FindSeed()
		{
			foreach (var dir in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(Server).Assembly.Location) })
				if (!string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, "seed.json"))) return Path.Combine(dir, "seed.json");
			return null;
		}

		public void Dispose()
		{
			running = false;
			try { if (tcp != null) tcp.Stop(); } catch (Exception) { }
			try { if (http != null) http.Close(); } catch (Exception) { }
			lock (clients) { foreach (var c in clients) try { c.Close(); } catch (Exception) { } clients.Clear(); }
		}

		// Runs f on the state under the server's one lock (the handlers run under it too).
		public T Locked<T>(Func<GameState, T> f) { lock (Sync) return f(State); }
		public void Locked(Action<GameState> f) { lock (Sync) f(State); }

		// Pushes an extension response to a user logged in to the zone (by user name); false when not logged in there.
		public bool Push(string zone, string userName, string cmd, ISFSObject data) { lock (Sync) return Zones[zone].Push(userName, cmd, data); }
		public bool Push(string zone, int userId, string cmd, ISFSObject data) { lock (Sync) return Zones[zone].Push(userId, cmd, data); }

		// {ip, port, zone, name, room}: how a client reaches one of the zones (battle_config, chat_config, GET_*_INFO serverData).
		public Newtonsoft.Json.Linq.JObject ZoneAddress(string zone, string room = "")
		{
			return new Newtonsoft.Json.Linq.JObject { ["ip"] = Host, ["port"] = SfsPort, ["zone"] = zone, ["name"] = zone, ["room"] = room };
		}

		public static long NowMs() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

		void Trace(string text) { var l = Log; if (l != null) l("[GameServer] " + text); }

		void AcceptTcp()
		{
			while (running)
			{
				TcpClient c;
				try { c = tcp.AcceptTcpClient(); } catch (Exception) { return; }
				lock (clients) clients.Add(c);
				new Thread(() => { Serve(c); lock (clients) clients.Remove(c); }) { IsBackground = true, Name = "GameServer session" }.Start();
			}
		}

		void AcceptHttp()
		{
			while (running)
			{
				HttpListenerContext ctx;
				try { ctx = http.GetContext(); } catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => ServeHttp(ctx));
			}
		}

		void ServeHttp(HttpListenerContext ctx)
		{
			int status = 200;
			string body;
			try
			{
				string text;
				using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
				var path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
				if (string.Equals(path, ServiceConfigPath, StringComparison.OrdinalIgnoreCase))
					lock (Sync) body = ServiceConfig(ctx.Request.QueryString);
				else if (string.Equals(path, WebPath, StringComparison.OrdinalIgnoreCase))
					body = WebService(FormField(text, ctx.Request.QueryString));
				else { status = 404; body = "not found"; }
			}
			catch (Exception e) { Trace("HTTP " + ctx.Request.Url + " failed: " + e); status = 500; body = e.Message; }
			try
			{
				var bytes = Encoding.UTF8.GetBytes(body);
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = "text/plain; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception) { }
		}

		// The `param` field of a urlencoded form (or the query string, or a bare JSON body).
		static string FormField(string body, System.Collections.Specialized.NameValueCollection query)
		{
			foreach (var pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == "param") return WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return query["param"] ?? body;
		}
	}
}
