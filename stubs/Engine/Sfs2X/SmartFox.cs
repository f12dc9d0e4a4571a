// Stand-in for the SmartFoxServer 2X C# client API (Sfs2X.dll): the SmartFox client.
// Instead of SFS2X's binary protocol it speaks line-delimited JSON over TCP to the GameServer stand-in.
//
// WIRE PROTOCOL: one JSON object per line ("\n"), UTF-8, both ways. {SFSObject} = SFSJson form {"key":[typeCode,value],...}
// (type codes = SFSDataType: NULL 0, BOOL 1, BYTE 2, SHORT 3, INT 4, LONG 5, FLOAT 6, DOUBLE 7, UTF_STRING 8, BOOL_ARRAY 9,
//  BYTE_ARRAY 10 (base64), SHORT_ARRAY 11, INT_ARRAY 12, LONG_ARRAY 13, FLOAT_ARRAY 14, DOUBLE_ARRAY 15, UTF_STRING_ARRAY 16,
//  SFS_ARRAY 17 ([[typeCode,value],...]), SFS_OBJECT 18 (nested {SFSObject}), CLASS 19 (plain JSON), TEXT 20). See Sfs2X.Util.SFSJson.
//
// client -> server
//   {"t":"login","zone":"<zone>","user":"<name>","pass":"<password>","params":{SFSObject}}
//   {"t":"logout"}
//   {"t":"join","room":"<name>"|<id>[,"pass":"<pw>"][,"leave":<roomIdToLeave>][,"spectator":true]}
//   {"t":"leave","room":<id>}
//   {"t":"ext","cmd":"<cmd>","params":{SFSObject}[,"room":<id>]}
//   {"t":"pubmsg","msg":"<text>","room":<id>,"params":{SFSObject}}
//   {"t":"privmsg","msg":"<text>","to":<userId>,"params":{SFSObject}}
//   {"t":"uvars","vars":{SFSObject: variable name -> [typeCode,value]; NULL deletes}[,"room":<id>]}
//   {"t":"ping"}                                   (lag monitor, every `interval` s once logged in; answer {"t":"pingPong"})
//
// server -> client: {"t":"<SFSEvent value>","params":{...}}. Entities inside params:
//   U (user) = {"id":<int>,"name":"<name>"[,"playerId":<int>][,"privilegeId":<int>][,"vars":{SFSObject}]}  (a bare <id> refers to a known user)
//   R (room) = {"id":<int>,"name":"<name>"[,"groupId":".."][,"isGame":bool][,"maxUsers":<int>][,"users":[U,...]][,"vars":{SFSObject}]} (or a bare <id>)
//   "login"               {"user":U,"data":{SFSObject}[,"zone":".."][,"reconnectionSeconds":<int>]} -> Params user (User, IsItMe), data (SFSObject)
//   "loginError"          {"errorMessage":"..","errorCode":<int>}                -> Params errorMessage (string), errorCode (short)
//   "logout"              {}
//   "roomJoin"            {"room":R}                                             -> Params room (Room; becomes LastJoinedRoom)
//   "roomJoinError"       {"errorMessage":"..","errorCode":<int>}
//   "userEnterRoom"       {"room":R,"user":U}                                    -> Params room, user
//   "userExitRoom"        {"room":R,"user":U}        (user = me: the room is left) -> Params room, user
//   "extensionResponse"   {"cmd":"..","params":{SFSObject}[,"room":<id>]}        -> Params cmd (string), params (SFSObject)[, sourceRoom (int)]
//   "publicMessage"       {"room":R,"sender":U,"message":"..","data":{SFSObject}} -> Params room, sender (User), message, data (ISFSObject)
//   "privateMessage"      {"sender":U,"message":"..","data":{SFSObject}}          -> Params sender (User), message, data (ISFSObject)
//   "userVariablesUpdate" {"user":U with the changed "vars"[,"changedVars":[names]]} -> Params user, changedVars (List<string>)
//   "proximityListUpdate" {"room":R,"addedUsers":[U..],"removedUsers":[U..]}    -> Params room, addedUsers, removedUsers (List<User>), addedItems, removedItems (empty)
//   "pingPong"            {}  (answer to ping)                                     -> Params lagValue (int ms, mean of the last queueSize round trips)
//   "bye"                 {"reason":"kick"|"ban"|"idle"} sent just before the server closes; not dispatched, sets the CONNECTION_LOST reason
//   any other "t"         dispatched as that event type with params as plain values (Dictionary<string,object>, List<object>, long, double, bool, string)
// raised by the client itself: "connection" {success (bool)[, errorMessage]} when the TCP connect ends;
//   "connectionLost" {reason}: ClientDisconnectionReason.MANUAL after Disconnect(), else the "bye" reason, else UNKNOWN.
// Reading runs on a background thread; every event is queued and dispatched only inside ProcessEvents() on the caller's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
	public class SmartFox
	{
		private class Connection
		{
			public TcpClient Client;
			public StreamWriter Writer;
			public volatile bool Manual;
			public volatile string ServerReason;
			public int Generation;
		}

		private readonly object sync = new object();
		private readonly Queue<JObject> inbox = new Queue<JObject>();
		private readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
		private readonly Dictionary<int, SFSUser> users = new Dictionary<int, SFSUser>();
		private readonly Dictionary<int, SFSRoom> rooms = new Dictionary<int, SFSRoom>();
		private readonly List<Room> joinedRooms = new List<Room>();
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static long lastSentMs = -1, lastReceivedMs = -1;
		// stand-in only: a request went out and nothing has come back yet (the engine's frame loop waits for it in real time)
		public static bool Awaiting { get { return lastSentMs > lastReceivedMs && clock.ElapsedMilliseconds - lastSentMs < 500; } }
		private Connection conn;
		private int generation;
		private volatile bool connected;
		private int reconnectionSeconds;
		private bool lagMonitor;
		private int lagInterval = 4, lagQueueSize = 10;
		private long nextPingMs = -1, pingSentMs = -1;
		private readonly Queue<int> lags = new Queue<int>();

		public SmartFox() { Logger = new Logger(); ThreadSafeMode = true; }
		public SmartFox(bool debug) : this() { Debug = debug; }

		public string Version { get { return "1.7.0 (JSON loopback stand-in)"; } }
		public Logger Logger { get; private set; }
		public bool ThreadSafeMode { get; set; }
		public bool Debug
		{
			get { return Logger.LoggingLevel == LogLevel.DEBUG; }
			set { Logger.LoggingLevel = value ? LogLevel.DEBUG : LogLevel.INFO; }
		}
		public bool IsConnected { get { return connected; } }
		public string CurrentIp { get; private set; }
		public int CurrentPort { get; private set; }
		public string CurrentZone { get; private set; }
		public User MySelf { get; set; }
		public Room LastJoinedRoom { get; set; }
		public List<Room> JoinedRooms { get { return new List<Room>(joinedRooms); } }
		public int GetReconnectionSeconds() { return reconnectionSeconds; }

		public void EnableLagMonitor(bool enabled, int interval = 4, int queueSize = 10)
		{
			lagMonitor = enabled; lagInterval = Math.Max(1, interval); lagQueueSize = Math.Max(1, queueSize);
			nextPingMs = enabled ? clock.ElapsedMilliseconds + lagInterval * 1000L : -1;
			if (!enabled) lags.Clear();
		}

		#region listeners
		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			EventListenerDelegate d;
			listeners.TryGetValue(eventType, out d);
			listeners[eventType] = d + listener;
		}

		public void RemoveEventListener(string eventType, EventListenerDelegate listener)
		{
			EventListenerDelegate d;
			if (!listeners.TryGetValue(eventType, out d)) return;
			d -= listener;
			if (d == null) listeners.Remove(eventType); else listeners[eventType] = d;
		}

		public void RemoveAllEventListeners() { listeners.Clear(); }
		#endregion

		#region connection
		public void Connect(string host, int port)
		{
			lock (sync)
			{
				if (conn != null) { Logger.Warn("Connect: already connected or connecting to " + CurrentIp + ":" + CurrentPort); return; }
				CurrentIp = host; CurrentPort = port;
				conn = new Connection { Generation = ++generation };
				lastSentMs = clock.ElapsedMilliseconds;
				var c = conn;
				new Thread(() => Run(c, host, port)) { IsBackground = true, Name = "SFS2X " + host + ":" + port }.Start();
			}
		}

		public void Disconnect()
		{
			Connection c;
			lock (sync) { c = conn; conn = null; connected = false; }
			if (c == null) return;
			c.Manual = true;
			try { if (c.Client != null) c.Client.Close(); } catch (Exception) { }
		}

		private void Run(Connection c, string host, int port)
		{
			try
			{
				c.Client = new TcpClient { NoDelay = true };
				c.Client.Connect(host, port);
			}
			catch (Exception e)
			{
				lock (sync) if (conn == c) conn = null;
				if (!c.Manual) Enqueue(Event(c, SFSEvent.CONNECTION, new JObject { ["success"] = false, ["errorMessage"] = e.Message }));
				try { c.Client.Close(); } catch (Exception) { }
				return;
			}
			var stream = c.Client.GetStream();
			c.Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
			lock (sync)
			{
				if (c.Manual || conn != c) { c.Client.Close(); return; }
				connected = true;
			}
			Enqueue(Event(c, SFSEvent.CONNECTION, new JObject { ["success"] = true }));
			try
			{
				var reader = new StreamReader(stream, new UTF8Encoding(false));
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Trim().Length == 0) continue;
					JObject msg;
					try { msg = SFSJson.Parse(line) as JObject; }
					catch (Exception e) { Logger.Warn("Bad message from server: " + e.Message); continue; }
					if (msg == null) continue;
					if ((string)msg["t"] == "bye") { c.ServerReason = (string)(msg["params"]?["reason"] ?? msg["reason"]); continue; }
					if ((string)msg["t"] == SFSEvent.PING_PONG) msg["_rx"] = clock.ElapsedMilliseconds;
					Enqueue(msg);
				}
			}
			catch (Exception) { }
			lock (sync) { if (conn == c) { conn = null; connected = false; } }
			try { c.Client.Close(); } catch (Exception) { }
			var reason = c.Manual ? ClientDisconnectionReason.MANUAL : (string.IsNullOrEmpty(c.ServerReason) ? ClientDisconnectionReason.UNKNOWN : c.ServerReason);
			Enqueue(Event(c, SFSEvent.CONNECTION_LOST, new JObject { ["reason"] = reason }));
		}

		private static JObject Event(Connection c, string type, JObject p) { return new JObject { ["t"] = type, ["params"] = p, ["_local"] = c.Generation }; }
		private void Enqueue(JObject msg) { lastReceivedMs = clock.ElapsedMilliseconds; lock (inbox) inbox.Enqueue(msg); }
		#endregion

		public void Send(IRequest request)
		{
			Connection c;
			lock (sync) c = connected ? conn : null;
			if (c == null || c.Writer == null) { Logger.Warn("Send: not connected, request dropped: " + request.GetType().Name); return; }
			JObject msg;
			try { msg = request.ToMessage(this); }
			catch (InvalidOperationException e) { Logger.Error(e.Message); return; }
			var text = msg.ToString(Formatting.None);
			Logger.Debug(">> " + text);
			if (!(request is PingRequest)) lastSentMs = clock.ElapsedMilliseconds;
			try { lock (c.Writer) c.Writer.WriteLine(text); }
			catch (Exception e) { Logger.Warn("Send failed: " + e.Message); }
		}

		public void ProcessEvents()
		{
			if (lagMonitor && connected && MySelf != null && nextPingMs >= 0 && clock.ElapsedMilliseconds >= nextPingMs)
			{
				nextPingMs = clock.ElapsedMilliseconds + lagInterval * 1000L;
				pingSentMs = clock.ElapsedMilliseconds;
				Send(new PingRequest());
			}
			JObject[] batch;
			lock (inbox) { batch = inbox.ToArray(); inbox.Clear(); }
			foreach (var msg in batch)
			{
				BaseEvent evt;
				try { evt = ToEvent(msg); }
				catch (Exception e) { Logger.Error("Cannot read server message " + msg.ToString(Formatting.None) + ": " + e.Message); continue; }
				if (evt == null) continue;
				EventListenerDelegate d;
				if (listeners.TryGetValue(evt.Type, out d) && d != null) d(evt);
			}
		}

		private class PingRequest : IRequest { public JObject ToMessage(SmartFox sfs) { return new JObject { ["t"] = "ping" }; } }

		#region server message -> event
		private BaseEvent ToEvent(JObject msg)
		{
			var type = (string)msg["t"];
			var p = msg["params"] as JObject ?? new JObject();
			if (msg["_local"] == null) Logger.Debug("<< " + msg.ToString(Formatting.None));
			var h = new Hashtable();
			switch (type)
			{
				case SFSEvent.CONNECTION:
					h["success"] = (bool)p["success"];
					if (p["errorMessage"] != null) h["errorMessage"] = (string)p["errorMessage"];
					break;
				case SFSEvent.CONNECTION_LOST:
					if ((int?)msg["_local"] == generation) ResetState(); // a lost older connection leaves the current session alone
					h["reason"] = (string)p["reason"];
					break;
				case SFSEvent.LOGIN:
					ResetState();
					var me = UserRef(p["user"]);
					me.IsItMe = true;
					MySelf = me;
					CurrentZone = (string)p["zone"];
					reconnectionSeconds = (int?)p["reconnectionSeconds"] ?? 0;
					h["user"] = me;
					h["data"] = SFSJson.FromJToken(p["data"]) ?? new SFSObject();
					break;
				case SFSEvent.LOGIN_ERROR:
				case SFSEvent.ROOM_JOIN_ERROR:
					h["errorMessage"] = (string)p["errorMessage"] ?? "";
					h["errorCode"] = (short)((int?)p["errorCode"] ?? 0);
					break;
				case SFSEvent.LOGOUT:
					ResetState();
					h["zoneName"] = CurrentZone;
					break;
				case SFSEvent.ROOM_JOIN:
					var room = RoomRef(p["room"]);
					room.IsJoined = true;
					if (!joinedRooms.Contains(room)) joinedRooms.Add(room);
					LastJoinedRoom = room;
					h["room"] = room;
					break;
				case SFSEvent.USER_ENTER_ROOM:
				{
					var r = RoomRef(p["room"]); var u = UserRef(p["user"]);
					r.AddUser(u);
					h["room"] = r; h["user"] = u;
					break;
				}
				case SFSEvent.USER_EXIT_ROOM:
				{
					var r = RoomRef(p["room"]); var u = UserRef(p["user"]);
					r.RemoveUser(u);
					if (u.IsItMe) LeaveRoom(r);
					h["room"] = r; h["user"] = u;
					break;
				}
				case SFSEvent.EXTENSION_RESPONSE:
					h["cmd"] = (string)p["cmd"];
					h["params"] = SFSJson.FromJToken(p["params"]) ?? new SFSObject();
					if (p["room"] != null && p["room"].Type == JTokenType.Integer) h["sourceRoom"] = (int)p["room"];
					break;
				case SFSEvent.PUBLIC_MESSAGE:
				case SFSEvent.PRIVATE_MESSAGE:
					if (type == SFSEvent.PUBLIC_MESSAGE) h["room"] = p["room"] == null ? LastJoinedRoom : RoomRef(p["room"]);
					h["sender"] = UserRef(p["sender"]);
					h["message"] = (string)p["message"];
					h["data"] = SFSJson.FromJToken(p["data"]) ?? new SFSObject();
					break;
				case SFSEvent.USER_VARIABLES_UPDATE:
					h["user"] = UserRef(p["user"]);
					var changed = new List<string>();
					if (p["changedVars"] is JArray names) foreach (var n in names) changed.Add((string)n);
					else if (p["user"]?["vars"] is JObject vars) foreach (var prop in vars.Properties()) changed.Add(prop.Name);
					h["changedVars"] = changed;
					break;
				case SFSEvent.PROXIMITY_LIST_UPDATE:
					h["room"] = p["room"] == null ? LastJoinedRoom : RoomRef(p["room"]);
					h["addedUsers"] = UserList(p["addedUsers"]);
					h["removedUsers"] = UserList(p["removedUsers"]);
					h["addedItems"] = new List<object>();
					h["removedItems"] = new List<object>();
					break;
				case SFSEvent.PING_PONG:
					int lag;
					if (p["lagValue"] != null) lag = (int)p["lagValue"];
					else
					{
						if (pingSentMs < 0) return null;
						lags.Enqueue((int)Math.Max(0, ((long?)msg["_rx"] ?? clock.ElapsedMilliseconds) - pingSentMs));
						pingSentMs = -1;
						while (lags.Count > lagQueueSize) lags.Dequeue();
						long sum = 0; foreach (var l in lags) sum += l;
						lag = (int)(sum / lags.Count);
					}
					h["lagValue"] = lag;
					break;
				default:
					foreach (var prop in p.Properties()) h[prop.Name] = MiniJSON.Json.ToPlain(prop.Value);
					break;
			}
			return new SFSEvent(type, h);
		}

		private void ResetState()
		{
			MySelf = null; LastJoinedRoom = null; CurrentZone = null;
			joinedRooms.Clear(); users.Clear(); rooms.Clear(); lags.Clear(); pingSentMs = -1;
		}

		private void LeaveRoom(SFSRoom r)
		{
			r.IsJoined = false;
			joinedRooms.Remove(r);
			if (LastJoinedRoom == r) LastJoinedRoom = joinedRooms.Count > 0 ? joinedRooms[joinedRooms.Count - 1] : null;
		}

		private SFSUser UserRef(JToken t)
		{
			if (t == null || t.Type == JTokenType.Null) throw new FormatException("missing user");
			int id = t.Type == JTokenType.Integer ? (int)t : (int)t["id"];
			SFSUser u;
			if (!users.TryGetValue(id, out u)) users[id] = u = new SFSUser(id, "", MySelf != null && MySelf.Id == id);
			if (t is JObject jo)
			{
				if (jo["name"] != null) u.Name = (string)jo["name"];
				if (jo["playerId"] != null) u.PlayerId = (int)jo["playerId"];
				if (jo["privilegeId"] != null) u.PrivilegeId = (int)jo["privilegeId"];
				var vars = SFSJson.FromJToken(jo["vars"]);
				if (vars != null) foreach (var k in vars.GetKeys()) u.SetVariable(SFSUserVariable.NewFromWrapper(k, vars.GetData(k)));
			}
			return u;
		}

		private SFSRoom RoomRef(JToken t)
		{
			if (t == null || t.Type == JTokenType.Null) throw new FormatException("missing room");
			int id = t.Type == JTokenType.Integer ? (int)t : (int)t["id"];
			SFSRoom r;
			if (!rooms.TryGetValue(id, out r)) rooms[id] = r = new SFSRoom(id, "");
			if (t is JObject jo)
			{
				if (jo["name"] != null) r.Name = (string)jo["name"];
				if (jo["groupId"] != null) r.GroupId = (string)jo["groupId"];
				if (jo["isGame"] != null) r.IsGame = (bool)jo["isGame"];
				if (jo["maxUsers"] != null) r.MaxUsers = (int)jo["maxUsers"];
				if (jo["users"] is JArray list) { r.ClearUsers(); foreach (var u in list) r.AddUser(UserRef(u)); }
				var vars = SFSJson.FromJToken(jo["vars"]);
				if (vars != null) foreach (var k in vars.GetKeys()) r.SetVariable(SFSRoomVariable.NewFromWrapper(k, vars.GetData(k)));
			}
			return r;
		}

		private List<User> UserList(JToken t)
		{
			var list = new List<User>();
			if (t is JArray ja) foreach (var u in ja) list.Add(UserRef(u));
			return list;
		}
		#endregion
	}
}
