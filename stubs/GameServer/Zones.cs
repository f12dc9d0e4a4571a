// Stand-in for the game's servers (not the real server): the SmartFox-style zones over TCP, one JSON message a line
// (protocol at the top of stubs/Engine/Sfs2X/SmartFox.cs). Zone login with user name + web-service token, extension
// requests dispatched to each zone's handler table, private messages, rooms, ping, logout, kick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace GameServer
{
	public delegate void ExtHandler(Session session, ISFSObject request);

	public class Zone
	{
		public readonly string Name;
		public readonly Dictionary<string, ExtHandler> Handlers = new Dictionary<string, ExtHandler>();
		public readonly Dictionary<string, ZoneRoom> Rooms = new Dictionary<string, ZoneRoom>();
		public readonly List<Session> Users = new List<Session>();
		public bool RequireToken = true;     // chat logs in with an empty password
		public bool CheckSecretKeys;         // requests carrying key1..key3 must match the player's keys
		public Action<Session> OnLogin, OnLogout;

		public Zone(string name) { Name = name; }
		public Session Find(string userName) { return Users.FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase)); }
		public Session Find(int userId) { return Users.FirstOrDefault(u => u.Id == userId); }
		public Session FindPlayer(int playerId) { return Users.FirstOrDefault(u => u.Player != null && u.Player.Id == playerId); }
		public ZoneRoom AddRoom(string name) { var r = new ZoneRoom(name); Rooms[name] = r; return r; }

		// Push an extension response to a logged-in user; false when that user is not here.
		public bool Push(string userName, string cmd, ISFSObject data) { var s = Find(userName); if (s != null) s.Send(cmd, data); return s != null; }
		public bool Push(int userId, string cmd, ISFSObject data) { var s = Find(userId); if (s != null) s.Send(cmd, data); return s != null; }
	}

	public class ZoneRoom
	{
		static int nextId;
		public readonly int Id = System.Threading.Interlocked.Increment(ref nextId);
		public readonly string Name;
		public readonly List<Session> Users = new List<Session>();
		public ZoneRoom(string name) { Name = name; }
		public JObject ToJson() { return new JObject { ["id"] = Id, ["name"] = Name, ["groupId"] = "default", ["isGame"] = false, ["maxUsers"] = 1000, ["users"] = new JArray(Users.Select(u => u.UserJson())) }; }
	}

	// One TCP connection; a user once logged in to a zone.
	public class Session
	{
		static int nextId;
		public readonly int Id = System.Threading.Interlocked.Increment(ref nextId);
		public string Name;
		public Zone Zone;
		public Account Account;
		public Player Player { get { return Account == null ? null : Account.Player; } }
		public bool Ready;                   // sent BROADCAST_READY
		public readonly List<ZoneRoom> Rooms = new List<ZoneRoom>();
		public bool LoggedIn { get { return Zone != null; } }
		internal TcpClient Client;
		internal StreamWriter Writer;

		public JObject UserJson() { return new JObject { ["id"] = Id, ["name"] = Name }; }

		public void Write(string type, JObject p)
		{
			var line = new JObject { ["t"] = type, ["params"] = p ?? new JObject() }.ToString(Formatting.None);
			try { lock (Writer) Writer.WriteLine(line); } catch (Exception) { }
		}

		// extensionResponse to this user.
		public void Send(string cmd, ISFSObject data) { Write("extensionResponse", new JObject { ["cmd"] = cmd, ["params"] = SFSJson.ToJToken(data ?? new SFSObject()) }); }

		// The `ec`/`es` error convention: ec != 0, es = localisation key.
		public void Error(string cmd, string es, int ec = 1) { Send(cmd, Sfs.Obj("ec", ec, "es", es)); }

		// Low level: says goodbye and closes; Server.Kick also takes the user out of its zone at once.
		internal void Bye(string reason)
		{
			Write("bye", new JObject { ["reason"] = reason });
			try { Client.Close(); } catch (Exception) { }
		}
	}

	// Builds SFSObjects: Sfs.Obj("key", value, ...). int INT, long LONG, float FLOAT, double DOUBLE, bool BOOL, string UTF_STRING,
	// int[]/long[]/string[] typed arrays, ISFSObject/ISFSArray nested, any other IEnumerable an SFS_ARRAY of its items.
	public static class Sfs
	{
		public static SFSObject Obj(params object[] kv)
		{
			var o = new SFSObject();
			for (int i = 0; i + 1 < kv.Length; i += 2) o.Put((string)kv[i], Wrap(kv[i + 1]));
			return o;
		}

		public static SFSArray Arr(IEnumerable items) { var a = new SFSArray(); foreach (var x in items) a.Add(Wrap(x)); return a; }

		public static SFSDataWrapper Wrap(object v)
		{
			switch (v)
			{
				case null: return new SFSDataWrapper(SFSDataType.NULL, null);
				case SFSDataWrapper w: return w;
				case bool b: return new SFSDataWrapper(SFSDataType.BOOL, b);
				case int i: return new SFSDataWrapper(SFSDataType.INT, i);
				case long l: return new SFSDataWrapper(SFSDataType.LONG, l);
				case float f: return new SFSDataWrapper(SFSDataType.FLOAT, f);
				case double d: return new SFSDataWrapper(SFSDataType.DOUBLE, d);
				case string s: return new SFSDataWrapper(SFSDataType.UTF_STRING, s);
				case int[] ia: return new SFSDataWrapper(SFSDataType.INT_ARRAY, ia);
				case long[] la: return new SFSDataWrapper(SFSDataType.LONG_ARRAY, la);
				case string[] sa: return new SFSDataWrapper(SFSDataType.UTF_STRING_ARRAY, sa);
				case ISFSObject o: return new SFSDataWrapper(SFSDataType.SFS_OBJECT, o);
				case ISFSArray a: return new SFSDataWrapper(SFSDataType.SFS_ARRAY, a);
				case IEnumerable e: return new SFSDataWrapper(SFSDataType.SFS_ARRAY, Arr(e));
			}
			throw new ArgumentException("No SFS type for " + v.GetType().Name);
		}
	}

	public partial class Server
	{
		public readonly Dictionary<string, Zone> Zones = new Dictionary<string, Zone>(StringComparer.OrdinalIgnoreCase);

		void Serve(TcpClient client)
		{
			var s = new Session { Client = client };
			try
			{
				client.NoDelay = true;
				var stream = client.GetStream();
				s.Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
				var reader = new StreamReader(stream, new UTF8Encoding(false));
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Trim().Length == 0) continue;
					JObject msg;
					try { msg = SFSJson.Parse(line) as JObject; } catch (Exception e) { Trace("bad message: " + e.Message); continue; }
					if (msg != null) lock (Sync) Handle(s, msg);
				}
			}
			catch (Exception) { }
			lock (Sync) LeaveZone(s, false);
			try { client.Close(); } catch (Exception) { }
		}

		void Handle(Session s, JObject m)
		{
			var t = (string)m["t"];
			if (t == "ping") { s.Write("pingPong", null); return; }
			if (t == "login") { Login(s, m); return; }
			if (!s.LoggedIn) { Trace("'" + t + "' before login dropped"); return; }
			switch (t)
			{
				case "logout": LeaveZone(s, true); break;
				case "ext": Extension(s, (string)m["cmd"], SFSJson.FromJToken(m["params"]) ?? new SFSObject()); break;
				case "privmsg":
					var to = s.Zone.Find((int?)m["to"] ?? -1);
					if (to != null) to.Write("privateMessage", new JObject { ["sender"] = s.UserJson(), ["message"] = (string)m["msg"], ["data"] = m["params"] ?? new JObject() });
					else Trace("privmsg to unknown user " + m["to"]);
					break;
				case "join": Join(s, m); break;
				case "leave": var r = s.Rooms.FirstOrDefault(x => x.Id == ((int?)m["room"] ?? -1)); if (r != null) LeaveRoom(s, r); break;
				default: Trace("'" + t + "' not handled by the stand-in"); break;
			}
		}

		void Login(Session s, JObject m)
		{
			Zone zone;
			string name = (string)m["user"] ?? "", pass = (string)m["pass"];
			var p = SFSJson.FromJToken(m["params"]) ?? new SFSObject();
			if (s.LoggedIn) { LoginError(s, 6, "Already logged in"); return; }
			if (!Zones.TryGetValue((string)m["zone"] ?? "", out zone)) { LoginError(s, 1, "Zone " + m["zone"] + " does not exist"); return; }
			var account = State.FindAccount(name);
			if (account == null || account.Token == null) { LoginError(s, 2, "Unknown user " + name); return; }
			if (string.IsNullOrEmpty(pass) && p.ContainsKey("token")) pass = p.GetUtfString("token");
			if (zone.RequireToken && pass != account.Token) { LoginError(s, 3, "Wrong token"); return; }
			if (p.ContainsKey("serverId") && p.GetInt("serverId") != State.ServerId) { LoginError(s, 2, "Unknown server " + p.GetInt("serverId")); return; }
			var old = zone.Find(account.Username);
			if (old != null) Kick(old);
			s.Zone = zone; s.Account = account; s.Name = account.Username; s.Ready = false;
			zone.Users.Add(s);
			s.Write("login", new JObject { ["user"] = s.UserJson(), ["data"] = new JObject(), ["zone"] = zone.Name, ["reconnectionSeconds"] = 0 });
			if (zone.OnLogin != null) zone.OnLogin(s);
		}

		// Sends {"t":"bye","reason":..} and closes the connection (the client then reports CONNECTION_LOST with that reason).
		public void Kick(Session s, string reason = "kick")
		{
			lock (Sync) { LeaveZone(s, false); s.Bye(reason); }
		}

		void LoginError(Session s, int code, string message) { s.Write("loginError", new JObject { ["errorMessage"] = message, ["errorCode"] = code }); }

		void LeaveZone(Session s, bool answer)
		{
			if (!s.LoggedIn) return;
			foreach (var r in s.Rooms.ToList()) LeaveRoom(s, r);
			var zone = s.Zone;
			zone.Users.Remove(s);
			s.Zone = null;
			if (zone.OnLogout != null) zone.OnLogout(s);
			if (answer) s.Write("logout", null);
		}

		void Join(Session s, JObject m)
		{
			var id = m["room"];
			var room = id == null ? null : id.Type == JTokenType.Integer ? s.Zone.Rooms.Values.FirstOrDefault(r => r.Id == (int)id) : s.Zone.Rooms.GetValueOrDefault((string)id);
			if (room == null) { s.Write("roomJoinError", new JObject { ["errorMessage"] = "Room " + id + " does not exist", ["errorCode"] = 19 }); return; }
			var leave = s.Rooms.FirstOrDefault(r => r.Id == ((int?)m["leave"] ?? -1));
			if (leave != null && leave != room) LeaveRoom(s, leave);
			if (!room.Users.Contains(s))
			{
				foreach (var u in room.Users) u.Write("userEnterRoom", new JObject { ["room"] = room.Id, ["user"] = s.UserJson() });
				room.Users.Add(s);
				s.Rooms.Add(room);
			}
			s.Write("roomJoin", new JObject { ["room"] = room.ToJson() });
		}

		void LeaveRoom(Session s, ZoneRoom room)
		{
			foreach (var u in room.Users) u.Write("userExitRoom", new JObject { ["room"] = room.Id, ["user"] = s.UserJson() });
			room.Users.Remove(s);
			s.Rooms.Remove(room);
		}

		void Extension(Session s, string cmd, ISFSObject p)
		{
			ExtHandler h;
			if (string.IsNullOrEmpty(cmd)) return;
			if (s.Zone.CheckSecretKeys && s.Player != null && s.Player.Keys != null && p.ContainsKey("key1")
				&& (p.GetUtfString("key1") != s.Player.Keys[0] || p.GetUtfString("key2") != s.Player.Keys[1] || p.GetUtfString("key3") != s.Player.Keys[2]))
			{ s.Error(cmd, "ID_SERVICE_GET_INFO_ERROR"); return; }
			if (!s.Zone.Handlers.TryGetValue(cmd, out h)) { Trace(s.Zone.Name + ": no handler for " + cmd); s.Error(cmd, "ID_SERVICE_UNKNOWN_COMMAND"); return; }
			try { h(s, p); }
			catch (Exception e) { Trace(s.Zone.Name + " " + cmd + " failed: " + e); s.Error(cmd, "ID_SERVICE_GET_INFO_ERROR"); }
		}
	}
}
