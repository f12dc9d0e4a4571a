// Stand-in for the game's servers (not the real server): PK (player against player). The lobby pushes PK_EVENT_START while
// the seed's PK event runs; web GET_PK_INFO hands out the PK zone; in that zone PK_JOIN_MATCH_MAKING takes the fee and queues
// the player; MinUsers waiting players (server-played "bots" accounts fill in BotSeconds after a join while they are offline) open a waiting room
// (PK_ROOM_WAIT_INFO / USER_JOIN / USER_LEFT / CANCEL) that starts the battle (PK_BATTLE_START) after RoomSeconds; in the
// battle PK_ENTER, fish as in a battle-zone room, PK_USER_FIRE (one bullet of the ammo), PK_USER_CATCH_FISH (points), PK_USER_QUIT_BATTLE; after
// BattleSeconds, or when no player is left, PK_BATTLE_END ranks the seats by points and pays the prize pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	// The running PK event (seed "pkEvent"). Rewards: per-mille of the fees paid, by rank (row id = rank, as pk_config's reward ids).
	public class PkEvent
	{
		public int Id, FeeType = 1, UserPerMatch = 3, MinUsers = 2, MatchSeconds = 30, Bullets = 100, CatchPoints = 10;
		public long Fee;
		public double RoomSeconds = 5, BattleSeconds = 30, BotSeconds = 5;
		public List<int> Rewards = new List<int>();
		public List<string> Bots = new List<string>();
	}

	public class PkSeat { public Player Player; public Session Session; public int Station; public long Points, Bullets, Fired, Caught; public bool Quit; }

	public class PkRoom
	{
		static int nextId;
		public readonly int Id = Interlocked.Increment(ref nextId);
		public readonly List<PkSeat> Seats = new List<PkSeat>();
		public long Paid;
		public bool Started;
		public DateTime Deadline;
		public Timer Timer;
		public BattleRoom Sea;   // the fish of the battle, as in a battle-zone room (its seats: the PK sessions in the battle)
		public PkSeat Seat(Session s) { return Seats.FirstOrDefault(x => x.Session == s); }
	}

	public partial class GameState
	{
		public PkEvent PkEvent;
		[JsonIgnore] public List<Session> PkQueue = new List<Session>();
		[JsonIgnore] public List<PkRoom> PkRooms = new List<PkRoom>();
	}

	public partial class Server
	{
		partial void InitPk()
		{
			var lobbyLogin = Lobby.OnLogin;
			Lobby.OnLogin = s =>
			{
				if (lobbyLogin != null) lobbyLogin(s);
				if (s.Player != null && State.PkEvent != null) s.Send("PK_EVENT_START", Sfs.Obj("ec", 0, "id", State.PkEvent.Id));
			};

			WebHandlers["GET_PK_INFO"] = q =>
			{
				var a = State.FindAccount(Int(q, "uid"));
				if (a == null || a.Player == null || a.Token == null || Int(q, "serverId") != State.ServerId) return WebError("ID_SERVICE_GET_INFO_ERROR");
				if (State.PkEvent == null) return WebError("ID_GUI_PK_NOT_OPEN");
				var data = ZoneAddress(PkZone);
				data["serverId"] = State.ServerId;
				return new JObject { ["serverData"] = data };
			};

			Pk.OnLogin = s =>
			{
				if (s.Player == null) { s.Error("GET_USER_INFO", "ID_SERVICE_GET_INFO_ERROR"); return; }
				s.Send("GET_USER_INFO", Sfs.Obj("ec", 0, "playerBase", PlayerBase(s.Player)));
				// back in a running battle (a new connection of a seated player): straight to it
				var room = State.PkRooms.FirstOrDefault(r => r.Started && r.Seats.Any(x => x.Player == s.Player && !x.Quit));
				if (room != null) { room.Seats.First(x => x.Player == s.Player).Session = s; s.Send("PK_EVENT_INFO", Sfs.Obj("ec", 0, "id", room.Id)); }
				else s.Send("PK_EVENT_INFO", Sfs.Obj("ec", 0));
			};
			Pk.OnLogout = PkLeft;

			Pk.Handlers["PK_JOIN_MATCH_MAKING"] = (s, p) =>
			{
				var e = State.PkEvent;
				if (e == null) { s.Error("PK_JOIN_MATCH_MAKING", "ID_GUI_PK_NOT_OPEN"); return; }
				if (State.PkQueue.Contains(s) || State.PkRooms.Any(r => r.Seats.Any(x => x.Player == s.Player && !x.Quit)))
				{ s.Error("PK_JOIN_MATCH_MAKING", "ID_GUI_PK_ALREADY_JOINED"); return; }
				if (!PayPk(s.Player, -e.Fee)) { s.Error("PK_JOIN_MATCH_MAKING", "ID_GUI_PK_NOT_ENOUGH_FEE"); return; }
				State.PkQueue.Add(s);
				s.Send("PK_JOIN_MATCH_MAKING", Sfs.Obj("ec", 0, "timeLeft", e.MatchSeconds));
				PkMatch();
				System.Threading.Tasks.Task.Delay((int)(e.BotSeconds * 1000)).ContinueWith(_ => { lock (Sync) PkMatch(true); });
			};

			Pk.Handlers["PK_ENTER"] = (s, p) =>
			{
				var room = State.PkRooms.FirstOrDefault(r => r.Id == p.GetInt("id") && r.Started);
				var seat = room == null ? null : room.Seat(s);
				if (seat == null || seat.Quit) { s.Error("PK_ENTER", "ID_GUI_PK_ROOM_NOT_FOUND"); return; }
				s.Send("PK_ENTER", Sfs.Obj("ec", 0, "id", room.Id));
				var me = PkDesk(seat);
				me.PutInt("ec", 0); me.PutLong("pk_point", seat.Points);
				s.Send("LOGIN_BATTLE", me);
				s.Send("PK_ROOM_INFO", Sfs.Obj("ec", 0, "UserInfoInDesk", room.Seats.Where(x => x != seat && !x.Quit).Select(PkDesk),
					"total_player", room.Seats.Count, "rank", PkRank(room, seat), "timeLeft", PkSecondsLeft(room)));
				room.Sea.Seats[seat.Station] = s; s.Ready = true;
				var alive = room.Sea.Fish.Values.Where(f => f.BornMs + State.Battle.FishLifeMs > NowMs()).ToList();
				if (alive.Count > 0) s.Send("SPAWN_FISH", SpawnFish(alive));
				TopUpFish(room.Sea);
			};

			Pk.Handlers["PK_USER_FIRE"] = (s, p) =>
			{
				PkRoom room; var seat = PkSeatOf(s, "PK_USER_FIRE", out room);
				if (seat == null) return;
				if (seat.Bullets <= 0) { s.Error("PK_USER_FIRE", "ID_GUI_PK_OUT_OF_BULLET"); return; }
				seat.Bullets--; seat.Fired++;
				PkBroadcast(room, "PK_USER_FIRE", Sfs.Obj("ec", 0, "StationID", seat.Station, "GunID", p.GetInt("GunID"), "BulletMultiple", p.GetInt("BulletMultiple"),
					"Angle", p.ContainsKey("Angle") ? Convert.ToSingle(p.GetData("Angle").Data) : 0f, "LockedFishID", p.GetInt("LockedFishID"), "bullet_left", seat.Bullets));
				TopUpFish(room.Sea);
			};

			// One bullet catches at most one fish of the room's sea: a catch counts only for a bullet fired and not yet spent on a catch.
			Pk.Handlers["PK_USER_CATCH_FISH"] = (s, p) =>
			{
				PkRoom room; var seat = PkSeatOf(s, "PK_USER_CATCH_FISH", out room);
				if (seat == null) return;
				long reward = 0;
				if (seat.Caught < seat.Fired && room.Sea.Fish.Remove(p.GetInt("FishID"))) { seat.Caught++; reward = State.PkEvent.CatchPoints * Math.Max(1, p.GetInt("BulletMultiple")); }
				seat.Points += reward;
				PkBroadcast(room, "PK_USER_CATCH_FISH", Sfs.Obj("ec", 0, "StationID", seat.Station, "GunID", p.GetInt("GunID"), "FishID", reward > 0 ? p.GetInt("FishID") : 0,
					"GoldReward", 0L, "pk_point_reward", reward, "TotalGold", seat.Bullets, "Level", seat.Player.Level, "Exp", (long)seat.Player.Exp, "energy", 0));
				if (reward > 0) { PkPoints(room, seat); TopUpFish(room.Sea); }
			};

			Pk.Handlers["PK_USER_CATCH_SPECIAL_FISH"] = (s, p) =>
			{
				PkRoom room; var seat = PkSeatOf(s, "PK_USER_CATCH_SPECIAL_FISH", out room);
				if (seat == null) return;
				var d = p.GetData("ids");
				var ids = d == null ? new int[0] : d.Data is ISFSArray a ? Enumerable.Range(0, a.Size()).Select(a.GetInt).ToArray() : p.GetIntArray("ids");
				var caught = new List<SFSObject>();
				if (seat.Caught < seat.Fired && room.Sea.Fish.Remove(p.GetInt("FishID")))
				{
					seat.Caught++;
					foreach (var id in new[] { p.GetInt("FishID") }.Concat(ids.Where(room.Sea.Fish.Remove)).Distinct())
						caught.Add(Sfs.Obj("FishID", id, "GoldReward", 0L, "pk_point_reward", (long)State.PkEvent.CatchPoints));
					seat.Points += State.PkEvent.CatchPoints * caught.Count;
				}
				PkBroadcast(room, "PK_USER_CATCH_SPECIAL_FISH", Sfs.Obj("ec", 0, "StationID", seat.Station, "energy", 0, "catched_fish", caught, "TotalGold", seat.Bullets, "Level", seat.Player.Level));
				if (caught.Count > 0) PkPoints(room, seat);
			};

			Pk.Handlers["PK_USER_CHAT"] = (s, p) =>
			{
				PkRoom room; var seat = PkSeatOf(s, "PK_USER_CHAT", out room);
				if (seat != null) PkBroadcast(room, "PK_USER_CHAT", Sfs.Obj("ec", 0, "StationID", seat.Station, "id", p.GetInt("id")));
			};

			Pk.Handlers["PK_USER_QUIT_BATTLE"] = (s, p) =>
			{
				PkRoom room; var seat = PkSeatOf(s, "PK_USER_QUIT_BATTLE", out room);
				if (seat == null) return;
				seat.Quit = true;
				room.Sea.Seats[seat.Station] = null;
				s.Send("PK_USER_QUIT_BATTLE", Sfs.Obj("ec", 0, "StationID", seat.Station));
				if (!room.Seats.Any(x => x.Session != null && !x.Quit)) PkEnd(room);
			};
		}

		// Gold (fee type 1) or gem (2) of the event's currency; false when a fee can't be paid. Tells the lobby.
		bool PayPk(Player p, long amount)
		{
			var e = State.PkEvent;
			long have = e.FeeType == 2 ? p.Gem : p.Gold;
			if (have + amount < 0) return false;
			if (e.FeeType == 2) p.Gem += (int)amount; else p.Gold += amount;
			var s = Lobby.FindPlayer(p.Id);
			if (s != null) s.Send("UPDATE_USER_RESOURCE", e.FeeType == 2 ? Sfs.Obj("ec", 0, "gem", p.Gem) : Sfs.Obj("ec", 0, "Gold", p.Gold));
			return true;
		}

		// Fills an open waiting room from the queue, else opens one when MinUsers are waiting (offline bot accounts fill in when asked).
		void PkMatch(bool withBots = false)
		{
			var e = State.PkEvent;
			while (State.PkQueue.Count > 0)
			{
				var open = State.PkRooms.FirstOrDefault(r => !r.Started && r.Seats.Count < e.UserPerMatch);
				if (open != null) { PkSit(open, State.PkQueue[0]); State.PkQueue.RemoveAt(0); continue; }
				var bots = (withBots ? e.Bots : new List<string>()).Select(n => State.FindAccount(n)).Where(a => a != null && a.Player != null && Lobby.FindPlayer(a.Uid) == null && Pk.FindPlayer(a.Uid) == null
					&& !State.PkRooms.Any(r => r.Seats.Any(x => x.Player == a.Player)) && (e.FeeType == 2 ? a.Player.Gem : a.Player.Gold) >= e.Fee).ToList();
				if (State.PkQueue.Count + bots.Count < e.MinUsers) return;
				var room = new PkRoom { Deadline = DateTime.UtcNow.AddSeconds(e.RoomSeconds) };
				State.PkRooms.Add(room);
				foreach (var a in bots.Take(e.MinUsers - Math.Min(State.PkQueue.Count, e.UserPerMatch))) { PayPk(a.Player, -e.Fee); room.Paid += e.Fee; PkSeatAdd(room, a.Player, null); }
				foreach (var s in State.PkQueue.Take(e.UserPerMatch - room.Seats.Count).ToList()) { State.PkQueue.Remove(s); PkSit(room, s); }
				room.Timer = new Timer(_ => { lock (Sync) if (State.PkRooms.Contains(room) && !room.Started) PkStart(room); }, null, (int)(e.RoomSeconds * 1000), Timeout.Infinite);
			}
		}

		void PkSit(PkRoom room, Session s)
		{
			room.Paid += State.PkEvent.Fee;
			var seat = PkSeatAdd(room, s.Player, s);
			foreach (var x in room.Seats) if (x != seat && x.Session != null) x.Session.Send("PK_ROOM_WAIT_USER_JOIN", PkWaitUser(seat));
			var users = room.Seats.Select(PkWaitUser).ToList();
			s.Send("PK_ROOM_WAIT_INFO", Sfs.Obj("ec", 0, "timeLeft", PkSecondsLeft(room), "playerinfo", users, "users", users));
		}

		PkSeat PkSeatAdd(PkRoom room, Player p, Session s)
		{
			int station = Enumerable.Range(0, 4).First(i => room.Seats.All(x => x.Station != i));
			var seat = new PkSeat { Player = p, Session = s, Station = station, Bullets = State.PkEvent.Bullets };
			room.Seats.Add(seat);
			return seat;
		}

		static SFSObject PkWaitUser(PkSeat x) { return Sfs.Obj("nick", x.Player.Nick, "UserID", x.Player.Id, "status", 1); }

		static int PkSecondsLeft(PkRoom room) { return Math.Max(0, (int)Math.Ceiling((room.Deadline - DateTime.UtcNow).TotalSeconds)); }

		void PkStart(PkRoom room)
		{
			room.Started = true;
			room.Sea = new BattleRoom { Id = -room.Id, Seats = new Session[4], Random = new Random(State.Battle.Seed + room.Id) };
			room.Deadline = DateTime.UtcNow.AddSeconds(State.PkEvent.BattleSeconds);
			foreach (var x in room.Seats) if (x.Session != null) x.Session.Send("PK_BATTLE_START", Sfs.Obj("ec", 0, "id", room.Id));
			room.Timer.Dispose();
			room.Timer = new Timer(_ => { lock (Sync) if (State.PkRooms.Contains(room)) PkEnd(room); }, null, (int)(State.PkEvent.BattleSeconds * 1000), Timeout.Infinite);
		}

		// A PK zone logout: out of the queue or the waiting room with the fee back (the room is cancelled when too few stay);
		// in a battle the seat stays (its points count) until the end.
		void PkLeft(Session s)
		{
			var e = State.PkEvent;
			if (State.PkQueue.Remove(s)) { PayPk(s.Player, e.Fee); return; }
			var room = State.PkRooms.FirstOrDefault(r => r.Seat(s) != null);
			if (room == null) return;
			var seat = room.Seat(s);
			if (room.Started) { seat.Session = null; room.Sea.Seats[seat.Station] = null; if (!room.Seats.Any(x => x.Session != null && !x.Quit)) PkEnd(room); return; }
			room.Seats.Remove(seat); room.Paid -= e.Fee; PayPk(s.Player, e.Fee);
			if (room.Seats.Count(x => x.Session != null) > 0 && room.Seats.Count >= e.MinUsers)
			{
				foreach (var x in room.Seats) if (x.Session != null) x.Session.Send("PK_ROOM_WAIT_USER_LEFT", Sfs.Obj("ec", 0, "UserID", s.Player.Id));
				return;
			}
			room.Timer.Dispose();
			State.PkRooms.Remove(room);
			foreach (var x in room.Seats) { PayPk(x.Player, e.Fee); if (x.Session != null) x.Session.Send("PK_ROOM_WAIT_CANCEL", Sfs.Obj("ec", 0)); }
		}

		PkSeat PkSeatOf(Session s, string cmd, out PkRoom room)
		{
			room = State.PkRooms.FirstOrDefault(r => r.Started && r.Seat(s) != null);
			var seat = room == null ? null : room.Seat(s);
			if (seat == null || seat.Quit) { s.Error(cmd, "ID_GUI_PK_ROOM_NOT_FOUND"); return null; }
			return seat;
		}

		void PkBroadcast(PkRoom room, string cmd, ISFSObject data) { foreach (var x in room.Seats) if (x.Session != null && !x.Quit) x.Session.Send(cmd, data); }

		static List<PkSeat> PkRanking(PkRoom room) { return room.Seats.OrderByDescending(x => x.Points).ThenBy(x => x.Station).ToList(); }
		static int PkRank(PkRoom room, PkSeat seat) { return PkRanking(room).IndexOf(seat) + 1; }

		void PkPoints(PkRoom room, PkSeat seat)
		{
			seat.Session.Send("PK_UPDATE_RESOURCE", Sfs.Obj("ec", 0, "pk_point", seat.Points));
			foreach (var x in room.Seats) if (x.Session != null && !x.Quit) x.Session.Send("PK_BATTLE_INFO", Sfs.Obj("ec", 0, "rank", PkRank(room, x), "total_player", room.Seats.Count));
		}

		// The keys UserInfo / UserInDeskInfo read, with the PK ammo as bullet_left.
		static SFSObject PkDesk(PkSeat x)
		{
			var p = x.Player;
			return Sfs.Obj("UserID", p.Id, "Nickname", p.Nick, "Level", p.Level, "Exp", (long)p.Exp, "vip_level", p.Vip, "Gold", p.Gold, "gem", (long)p.Gem,
				"bullet_left", x.Bullets, "BulletMultiple", 1, "StationID", x.Station, "avatar", p.Avatar ?? "", "avatar_border", p.AvatarBorder,
				"active_gun_group", p.ActiveGunGroup, "active_gun", p.ActiveGun, "active_wing", p.ActiveWing, "active_frame", p.ActiveFrame);
		}

		// Ranks by points, pays rank i Rewards[i] per mille of the fees paid, tells the seats still here.
		void PkEnd(PkRoom room)
		{
			var e = State.PkEvent;
			room.Timer.Dispose();
			State.PkRooms.Remove(room);
			var items = new List<SFSObject>();
			var ranking = PkRanking(room);
			for (int i = 0; i < ranking.Count; i++)
			{
				var x = ranking[i];
				long prize = i < e.Rewards.Count ? room.Paid * e.Rewards[i] / 1000 : 0;
				if (prize > 0) PayPk(x.Player, prize);
				items.Add(Sfs.Obj("id", i + 1, "playerinfo", PlayerBase(x.Player), "pk_point", x.Points, "value", prize, "type", e.FeeType));
			}
			foreach (var x in room.Seats) if (x.Session != null && !x.Quit) x.Session.Send("PK_BATTLE_END", Sfs.Obj("ec", 0, "items", items));
		}
	}
}
