// Stand-in for the game's servers (not the real server): challenge and tournament. Web GET_CHALLENGE_GAME_INFO /
// GET_TOURNAMENT_INFO hand out the external zone; on its login GET_USER_INFO (+ CHALLENGE_EVENT_INFO for the tournament);
// the challenge list, registration (fee), the CHALLENGE_* battle (battle gold or ammo, points, skills, wing, quick-buy, quit), leaderboards,
// tournament tiers with waiting lists that fill rooms; a clock that sends the start notices and the ends when the time runs out.
// (The lobby's JOINED_EXTEND_SERVER / LEFT_EXTEND_SERVER are kept in Battle.cs.) Seed: "challenges", "tournamentTiers" (times relative to now).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public static class ChallengeStatus { public const int New = 1, Active = 3, End = 4; }

	public class Reward { public int From, To; public long Gold; public int Medal; }

	// A challenge: battleId = the client's challenge_config battle_id; open StartMinutes from the seed's load for Minutes; one battle
	// lasts BattleSeconds (at most to the close); Points = each player's best battle, ranked and paid at the close.
	public class Challenge
	{
		public int Id, BattleId, StartMinutes, Minutes = 60, BattleSeconds = 300, Fee, MaxJoin, BattleGold = 10000, Multiple = 2;
		public List<int> Registered = new List<int>();
		public List<Reward> Rewards = new List<Reward>();
		public BuyMore BuyMore = new BuyMore();
		[JsonIgnore] public long StartMs, EndMs;
		[JsonIgnore] public bool Notified, Ended;
		[JsonIgnore] public Dictionary<int, long> Points = new Dictionary<int, long>();
		[JsonIgnore] public Dictionary<int, int> Joins = new Dictionary<int, int>();
	}

	// Quick-buy: up to Times buys for Cost gold each, giving Gold battle gold (challenge) or Bullets ammo (tournament).
	public class BuyMore { public int Times = 1, Cost = 500, Gold = 1000, Bullets = 100, Vip; }

	// A tournament tier (the client's tournament_config Type): open daily between Start and End (hh:mm local time).
	public class TournamentTier
	{
		public int Type, Fee, UserPerMatch = 4, StartHour, StartMinute, EndHour = 23, EndMinute = 59, Minutes = 5, Ammo = 300, Multiple = 2;
		public List<int> Waiting = new List<int>();
		public List<Reward> Prizes = new List<Reward>();
		public BuyMore BuyMore = new BuyMore();
		public bool IsOpen(DateTime t) { int m = t.Hour * 60 + t.Minute; return m >= StartHour * 60 + StartMinute && m < EndHour * 60 + EndMinute; }
	}

	public class TournamentRoom
	{
		public int Id;
		public TournamentTier Tier;
		public List<int> Players = new List<int>();
		public Dictionary<int, long> Points = new Dictionary<int, long>();
		public Dictionary<int, ExtRun> Runs = new Dictionary<int, ExtRun>();   // each player's battle (ammo, quick-buys), taken up again at a re-entry
		public long EndMs;
		public bool Ended;
	}

	// One player's challenge or tournament battle.
	public class ExtRun { public Challenge Challenge; public TournamentRoom Room; public long Gold, Points, EndMs; public int NumBuy; public BattleRoom Fish; }

	public partial class Player
	{
		[JsonIgnore] public int ExtType;          // 2 challenge, 6 tournament: the last GET_*_INFO asked for
		[JsonIgnore] public ExtRun Run;
	}

	public partial class GameState
	{
		public List<Challenge> Challenges = new List<Challenge>();
		public List<TournamentTier> TournamentTiers = new List<TournamentTier>();
		[JsonIgnore] public List<TournamentRoom> TournamentRooms = new List<TournamentRoom>();
	}

	public partial class Server
	{
		Timer extClock;
		bool extSeenRunning;
		GameState extTimed;

		partial void InitExternal()
		{
			WebHandlers["GET_CHALLENGE_GAME_INFO"] = q => ExtInfo(q, 2);
			WebHandlers["GET_TOURNAMENT_INFO"] = q => ExtInfo(q, 6);
			External.OnLogin = s =>
			{
				ExtTimes();
				var k = new[] { NewKey(), NewKey(), NewKey() };
				s.Send("GET_USER_INFO", Sfs.Obj("ec", 0, "key1", k[0], "key2", k[1], "key3", k[2], "time_server", NowMs()));
				if (s.Player.ExtType == 6) s.Send("CHALLENGE_EVENT_INFO", EventInfo(s.Player));
			};
			External.Handlers["GET_LIST_CHALLENGE"] = (s, p) => s.Send("GET_LIST_CHALLENGE", ChallengeList(s.Player));
			External.Handlers["CHALLENGE_REGISTER"] = (s, p) => { if (p.ContainsKey("type")) TournamentRegister(s, p.GetInt("type")); else ChallengeRegister(s, p.GetInt("id")); };
			External.Handlers["CHALLENGE_QUIT_WAITING"] = (s, p) =>
			{
				var tier = State.TournamentTiers.FirstOrDefault(t => t.Type == p.GetInt("type"));
				if (tier == null || !tier.Waiting.Remove(s.Player.Id)) { s.Error("CHALLENGE_QUIT_WAITING", "ID_GUI_TOURNAMENT_NOT_REGISTERED"); return; }
				s.Player.Gold += tier.Fee;
				PushGold(s.Player);
				s.Send("CHALLENGE_QUIT_WAITING", Sfs.Obj("ec", 0, "type", tier.Type, "Gold", s.Player.Gold));
				UserCount(tier);
			};
			External.Handlers["CHALLENGE_ENTER"] = (s, p) => { if (p.ContainsKey("type")) TournamentEnter(s, p.GetInt("id")); else ChallengeEnter(s, p.GetInt("id")); };
			External.Handlers["CHALLENGE_GET_LEADERBOARD"] = (s, p) =>
			{
				var c = State.Challenges.FirstOrDefault(x => x.Id == p.GetInt("id"));
				if (c == null) { s.Error("CHALLENGE_GET_LEADERBOARD", "ID_GUI_CHALLENGE_NOT_FOUND"); return; }
				s.Send("CHALLENGE_GET_LEADERBOARD", Sfs.Obj("ec", 0, "id", c.Id, "items", Ranking(c.Registered, c.Points).Select(r => Sfs.Obj("rank", r.Item2, "battle_point", r.Item3, "playerinfo", PlayerBase(r.Item1)))));
			};
			External.Handlers["TOURNAMENT_GET_LEADERBOARD"] = (s, p) =>
			{
				var room = State.TournamentRooms.FirstOrDefault(r => r.Id == p.GetInt("id"));
				if (room == null) { s.Error("TOURNAMENT_GET_LEADERBOARD", "ID_GUI_TOURNAMENT_NOT_FOUND"); return; }
				var ranks = Ranking(room.Players, room.Points);
				Func<Tuple<Player, int, long>, SFSObject> row = r => Sfs.Obj("rank", r.Item2, "nick", r.Item1.Nick, "battle_point", r.Item3, "UserID", r.Item1.Id);
				s.Send("TOURNAMENT_GET_LEADERBOARD", Sfs.Obj("ec", 0, "myRank", row(ranks.First(r => r.Item1 == s.Player)), "items", ranks.Take(5).Select(row)));
			};
			External.Handlers["CHALLENGE_USER_FIRE"] = (s, p) =>
			{
				var run = s.Player.Run;
				if (run == null) { s.Error("CHALLENGE_USER_FIRE", "ID_GUI_NOT_IN_BATTLE"); return; }
				long cost = run.Room != null ? 1 : Math.Max(1, p.GetInt("BulletMultiple"));
				if (run.Gold < cost) { s.Error("CHALLENGE_USER_FIRE", run.Room != null ? "ID_GUI_TOURNAMENT_OUT_OF_AMMO" : "ID_GUI_BATTLE_NOT_ENOUGH_MONEY"); return; }
				run.Gold -= cost;
				var o = Sfs.Obj("ec", 0, "StationID", 0, "GunID", p.GetInt("GunID"), "BulletMultiple", p.GetInt("BulletMultiple"), "Angle", p.ContainsKey("Angle") ? p.GetFloat("Angle") : 0f, "LockedFishID", p.GetInt("LockedFishID"));
				o.PutLong(run.Room != null ? "bullet_left" : "battle_gold", run.Gold);
				s.Send("CHALLENGE_USER_FIRE", o);
				if (run.Fish != null) TopUpFish(run.Fish);
			};
			External.Handlers["CHALLENGE_USER_CATCH_FISH"] = (s, p) => Catch(s, "CHALLENGE_USER_CATCH_FISH", p, 1);
			External.Handlers["CHALLENGE_USER_CATCH_SPECIAL_FISH"] = (s, p) => Catch(s, "CHALLENGE_USER_CATCH_SPECIAL_FISH", p, 1);
			// The battle zone's skills and wing change (Skills.cs, Skins.cs) in the player's own fish room; a skill's catch pays points at the skill's bet.
			External.Handlers["CHALLENGE_USER_FIRE_SKILL"] = (s, p) => FireSkill(s, s.Player.Run?.Fish, "CHALLENGE_USER_FIRE_SKILL", p);
			External.Handlers["CHALLENGE_USE_SKILL_CATCH_FISH"] = (s, p) =>
			{
				var run = s.Player.Run;
				var fish = SkillFish(s, run?.Fish, "CHALLENGE_USE_SKILL_CATCH_FISH", p);
				if (fish == null) return;
				var caught = fish.Select(f => Caught(s, run, f, State.SkillBet)).ToList();
				s.Send("CHALLENGE_USE_SKILL_CATCH_FISH", Sfs.Obj("ec", 0, "StationID", 0, "catched_fish", caught, "battle_point", run.Points));
				s.Send("CHALLENGE_UPDATE_RESOURCE", Sfs.Obj("ec", 0, "battle_point", run.Points, "Gold", run.Gold));
				TopUpFish(run.Fish);
			};
			External.Handlers["CHANGE_WING"] = (s, p) => ChangeWing(s, s.Player.Run?.Fish, p.GetInt("id"));
			External.Handlers["CHALLENGE_QUICK_BUY"] = (s, p) =>
			{
				var pl = s.Player; var run = pl.Run;
				if (run == null) { s.Error("CHALLENGE_QUICK_BUY", "ID_GUI_NOT_IN_BATTLE"); return; }
				var buy = run.Room != null ? run.Room.Tier.BuyMore : run.Challenge.BuyMore;
				if (run.NumBuy >= buy.Times) { s.Error("CHALLENGE_QUICK_BUY", "ID_GUI_OUT_OF_QUICK_BUY"); return; }
				if (pl.Vip < buy.Vip) { s.Error("CHALLENGE_QUICK_BUY", "ID_GUI_QUICK_BUY_REQUIRE_VIP"); return; }
				if (pl.Gold < buy.Cost) { s.Error("CHALLENGE_QUICK_BUY", "ID_GUI_BATTLE_NOT_ENOUGH_MONEY"); return; }
				pl.Gold -= buy.Cost;
				run.NumBuy++;
				run.Gold += run.Room != null ? buy.Bullets : buy.Gold;
				PushGold(pl);
				s.Send("CHALLENGE_QUICK_BUY", Sfs.Obj("ec", 0, run.Room != null ? "bullet_left" : "battle_gold", run.Gold, "num_buy", run.NumBuy));
			};
			External.Handlers["CHALLENGE_USER_QUIT_BATTLE"] = (s, p) => { s.Player.Run = null; s.Send("CHALLENGE_USER_QUIT_BATTLE", Sfs.Obj("ec", 0)); };
			External.Handlers["CHALLENGE_USER_CHAT"] = (s, p) => s.Send("CHALLENGE_USER_CHAT", Sfs.Obj("ec", 0, "StationID", 0, "id", p.GetInt("id")));
			External.OnLogout = s => { if (s.Player != null) s.Player.Run = null; };
		}

		JObject ExtInfo(JObject q, int type)
		{
			var a = State.FindAccount(Int(q, "uid"));
			if (a == null || a.Player == null || a.Token == null || Int(q, "serverId") != State.ServerId) return WebError("ID_SERVICE_GET_INFO_ERROR");
			a.Player.ExtType = type;
			return new JObject { ["serverData"] = ZoneAddress(ExternalZone) };
		}

		// Seed times are relative to the first use of this state; the clock starts then too.
		void ExtTimes()
		{
			if (extClock == null) extClock = new Timer(_ => ExtTick(), null, 100, 100);
			if (extTimed == State) return;
			extTimed = State;
			long now = NowMs();
			foreach (var c in State.Challenges)
			{
				c.StartMs = now + c.StartMinutes * 60000L; c.EndMs = c.StartMs + c.Minutes * 60000L;
				c.Notified = c.StartMs <= now;
			}
		}

		int Status(Challenge c, long now) { return now < c.StartMs ? ChallengeStatus.New : now < c.EndMs ? ChallengeStatus.Active : ChallengeStatus.End; }

		SFSObject ChallengeList(Player pl)
		{
			ExtTimes();
			long now = NowMs();
			var today = DateTime.Now.Date;
			var active = State.Challenges.FirstOrDefault(c => Status(c, now) == ChallengeStatus.Active);
			return Sfs.Obj("ec", 0, "id", active == null ? 0 : active.Id, "remaining_time", active == null ? 0 : (int)((active.EndMs - now) / 1000), "time_server", now / 1000,
				"items", State.Challenges.Select(c =>
				{
					var day = DateTimeOffset.FromUnixTimeMilliseconds(c.StartMs).LocalDateTime.Date;
					int st = Status(c, now), date = day < today ? 4 : day > today ? 3 : 2;
					return Sfs.Obj("id", c.Id, "shop_id", c.BattleId, "user_count", c.Registered.Count, "status", st, "date_status", date,
						"remain_time", (int)(Math.Max(0, (st == ChallengeStatus.New ? c.StartMs : c.EndMs) - now) / 1000));
				}),
				"ids", State.Challenges.Where(c => c.Registered.Contains(pl.Id)).Select(c => c.Id).ToList());
		}

		void ChallengeRegister(Session s, int id)
		{
			var pl = s.Player;
			var c = State.Challenges.FirstOrDefault(x => x.Id == id);
			if (c == null) { s.Error("CHALLENGE_REGISTER", "ID_GUI_CHALLENGE_NOT_FOUND"); return; }
			if (Status(c, NowMs()) != ChallengeStatus.New) { s.Error("CHALLENGE_REGISTER", "ID_GUI_CHALLENGE_REGISTER_CLOSED"); return; }
			if (c.Registered.Contains(pl.Id)) { s.Error("CHALLENGE_REGISTER", "ID_GUI_REGISTRED"); return; }
			if (pl.Gold < c.Fee) { s.Error("CHALLENGE_REGISTER", "ID_SERVICE_NOT_ENOUGH_GOLD"); return; }
			pl.Gold -= c.Fee;
			c.Registered.Add(pl.Id);
			PushGold(pl);
			s.Send("CHALLENGE_REGISTER", Sfs.Obj("ec", 0, "id", c.Id, "user_count", c.Registered.Count, "Gold", pl.Gold));
		}

		void ChallengeEnter(Session s, int id)
		{
			var pl = s.Player;
			var c = State.Challenges.FirstOrDefault(x => x.Id == id);
			if (c == null || !c.Registered.Contains(pl.Id)) { s.Error("CHALLENGE_ENTER", "ID_GUI_CHALLENGE_NOT_REGISTERED"); return; }
			if (Status(c, NowMs()) != ChallengeStatus.Active) { s.Error("CHALLENGE_ENTER", "ID_GUI_CHALLENGE_NOT_ACTIVE"); return; }
			int joins = c.Joins.GetValueOrDefault(pl.Id);
			if (c.MaxJoin > 0 && joins >= c.MaxJoin) { s.Error("CHALLENGE_ENTER", "ID_GUI_CHALLENGE_MAX_JOIN"); return; }
			c.Joins[pl.Id] = joins + 1;
			pl.Run = new ExtRun { Challenge = c, Gold = c.BattleGold, EndMs = Math.Min(c.EndMs, NowMs() + c.BattleSeconds * 1000L) };
			var login = BattleUser(pl, "battle_gold", pl.Run.Gold);
			login.PutLong("battle_point", 0); login.PutInt("num_buy", 0);
			s.Send("LOGIN_BATTLE", login);
			var ranks = Ranking(c.Registered, c.Points);
			s.Send("CHALLENGE_ROOM_INFO", Sfs.Obj("ec", 0, "UserInfoInDesk", new SFSObject[0], "total_player", c.Registered.Count,
				"rank", ranks.First(r => r.Item1 == pl).Item2, "timeLeft", (pl.Run.EndMs - NowMs()) / 1000, "battle_id", c.BattleId));
			FishRoom(s);
		}

		// The player's own one-seat room of the battle zone's fish (Battle.cs), filled at once and on each shot.
		void FishRoom(Session s)
		{
			var room = new BattleRoom { Id = s.Player.Id, Seats = new[] { s }, Random = new Random(State.Battle.Seed + s.Player.Id) };
			s.Ready = true;
			s.Player.Run.Fish = room;
			TopUpFish(room);
		}

		void TournamentRegister(Session s, int type)
		{
			var pl = s.Player;
			var tier = State.TournamentTiers.FirstOrDefault(t => t.Type == type);
			if (tier == null) { s.Error("CHALLENGE_REGISTER", "ID_GUI_TOURNAMENT_NOT_FOUND"); return; }
			if (!tier.IsOpen(DateTime.Now)) { s.Error("CHALLENGE_REGISTER", "ID_GUI_TOURNAMENT_CLOSED"); return; }
			if (State.TournamentTiers.Any(t => t.Waiting.Contains(pl.Id)) || State.TournamentRooms.Any(r => !r.Ended && r.Players.Contains(pl.Id)))
			{ s.Error("CHALLENGE_REGISTER", "ID_GUI_REGISTRED"); return; }
			if (pl.Gold < tier.Fee) { s.Error("CHALLENGE_REGISTER", "ID_SERVICE_NOT_ENOUGH_GOLD"); return; }
			pl.Gold -= tier.Fee;
			tier.Waiting.Add(pl.Id);
			PushGold(pl);
			s.Send("CHALLENGE_REGISTER", Sfs.Obj("ec", 0, "type", tier.Type, "Gold", pl.Gold));
			UserCount(tier);
			if (tier.Waiting.Count < tier.UserPerMatch) return;
			// a full room: everyone waiting plays it; they hear it in the lobby and, when here, on this zone
			var room = new TournamentRoom { Id = State.TournamentRooms.Count + 1, Tier = tier, Players = tier.Waiting.Take(tier.UserPerMatch).ToList(), EndMs = NowMs() + tier.Minutes * 60000L };
			State.TournamentRooms.Add(room);
			tier.Waiting.RemoveAll(room.Players.Contains);
			foreach (var m in room.Players.Select(State.FindPlayer).Where(m => m != null))
			{
				room.Points[m.Id] = 0;
				m.Notifies.Add(new Notify { Type = NotifyType.Tournament, Id = room.Id, TournamentType = tier.Type });
				PushNotifyData(m);
				var lobby = Lobby.FindPlayer(m.Id);
				if (lobby != null) lobby.Send("TOURNAMENT_NOTIFY_START", Sfs.Obj("ec", 0, "id", room.Id, "type", tier.Type));
				var ext = External.FindPlayer(m.Id);
				if (ext != null) ext.Send("CHALLENGE_EVENT_INFO", EventInfo(m));
			}
		}

		SFSObject EventInfo(Player pl)
		{
			var room = State.TournamentRooms.FirstOrDefault(r => !r.Ended && r.Players.Contains(pl.Id));
			return room == null ? Sfs.Obj("ec", 0) : Sfs.Obj("ec", 0, "id", room.Id, "type", room.Tier.Type);
		}

		void UserCount(TournamentTier tier)
		{
			foreach (var id in tier.Waiting)
			{
				var ext = External.FindPlayer(id);
				if (ext != null) ext.Send("CHALLENGE_USER_COUNT", Sfs.Obj("ec", 0, "type", tier.Type, "user_count", tier.Waiting.Count));
			}
		}

		void TournamentEnter(Session s, int id)
		{
			var pl = s.Player;
			var room = State.TournamentRooms.FirstOrDefault(r => r.Id == id && !r.Ended);
			if (room == null || !room.Players.Contains(pl.Id)) { s.Error("CHALLENGE_ENTER", "ID_GUI_TOURNAMENT_NOT_REGISTERED"); return; }
			ExtRun run;
			if (!room.Runs.TryGetValue(pl.Id, out run)) room.Runs[pl.Id] = run = new ExtRun { Room = room, Gold = room.Tier.Ammo, Points = room.Points.GetValueOrDefault(pl.Id), EndMs = room.EndMs };
			pl.Run = run;
			var login = BattleUser(pl, "bullet_left", run.Gold);
			login.PutLong("battle_point", room.Points.GetValueOrDefault(pl.Id)); login.PutInt("num_buy", run.NumBuy);
			s.Send("LOGIN_BATTLE", login);
			var ranks = Ranking(room.Players, room.Points);
			// no "total_player": the battle view's tournament top shows the rank and points only
			s.Send("CHALLENGE_ROOM_INFO", Sfs.Obj("ec", 0, "UserInfoInDesk", new SFSObject[0],
				"rank", ranks.First(r => r.Item1 == pl).Item2, "timeLeft", (room.EndMs - NowMs()) / 1000, "battle_id", room.Id));
			FishRoom(s);
		}

		// LOGIN_BATTLE: the UserInfo / UserInDeskInfo keys, with the battle's own gold or ammo.
		SFSObject BattleUser(Player p, string goldKey, long gold)
		{
			return Sfs.Obj("ec", 0, "UserID", p.Id, goldKey, gold, "gem", (long)p.Gem, "Nickname", p.Nick, "Level", p.Level, "Exp", (long)p.Exp, "StationID", 0,
				"vip_level", p.Vip, "avatar", p.Avatar ?? "1", "avatar_border", p.AvatarBorder, "active_gun_group", p.ActiveGunGroup, "active_gun", p.ActiveGun,
				"active_wing", p.ActiveWing, "active_frame", p.ActiveFrame, "gun_group", p.GunGroups.ToArray(), "gun", p.Guns.Select(g => g.Id).ToArray(), "wing", p.Wings.Select(w => w.Id).ToArray());
		}

		// A catch is paid in points: BulletMultiple x the mode's fish multiple x the fish caught. The fish named must be alive in
		// the player's room and fall by the battle's rule (hit points, then its rate); otherwise nothing is caught (FishID 0).
		void Catch(Session s, string cmd, ISFSObject p, int fish)
		{
			var run = s.Player.Run;
			if (run == null) { s.Error(cmd, "ID_GUI_NOT_IN_BATTLE"); return; }
			BattleFish f = null;
			if (run.Fish != null && cmd == "CHALLENGE_USER_CATCH_FISH")
			{
				bool alive = run.Fish.Fish.TryGetValue(p.GetInt("FishID"), out f) && f.BornMs + State.Battle.FishLifeMs > NowMs();
				if (!alive || --f.Hp > 0 || run.Fish.Random.Next(100) >= FishKind(f.Kind).Rate)
				{
					s.Send(cmd, Sfs.Obj("ec", 0, "StationID", 0, "FishID", 0, "GunID", p.GetInt("GunID"), "battle_point_reward", 0L, "battle_point", run.Points));
					return;
				}
				run.Fish.Fish.Remove(f.Id);
			}
			long reward = Score(s, run, p.GetInt("BulletMultiple"), fish);
			var answer = Sfs.Obj("ec", 0, "StationID", 0, "FishID", p.GetInt("FishID"), "GunID", p.GetInt("GunID"), "battle_point_reward", reward, "battle_point", run.Points);
			if (f != null) Wheel(s, run, f.Kind, answer);
			var ids = p.GetSFSArray("ids");
			if (run.Fish != null && ids != null) answer.Put("catched_fish", Sfs.Wrap(Taken(run.Fish, ids).Select(x => Caught(s, run, x, p.GetInt("BulletMultiple"))).ToList()));
			s.Send(cmd, answer);
			s.Send("CHALLENGE_UPDATE_RESOURCE", Sfs.Obj("ec", 0, "battle_point", run.Points, "Gold", run.Gold));
			if (run.Fish != null) TopUpFish(run.Fish);
		}

		// A fish taken with a special fish's or a skill's catch: an entry of catched_fish, a point at `bet`, with its wheel's item.
		SFSObject Caught(Session s, ExtRun run, BattleFish f, int bet)
		{
			run.Fish.Fish.Remove(f.Id);
			var o = Sfs.Obj("FishID", f.Id, "effect_id", 0, "battle_point_reward", Score(s, run, bet, 1));
			Wheel(s, run, f.Kind, o);
			return o;
		}

		// A wheel fish's draw, as in the room (WheelDrop). The stand-in's rule: its gold goes to a challenge's battle gold (the seat's
		// gold), not to the account; a tournament's seat holds ammo, so there it goes to the account, as in the room.
		void Wheel(Session s, ExtRun run, int kind, SFSObject into)
		{
			WheelDrop(run.Fish, kind, g => { if (run.Room == null) run.Gold += g; else s.Player.Gold += g; }, into);
		}

		// Points for `fish` fish caught at `bet` (times the mode's multiple), added to the run and to the room's or the challenge's ranking.
		long Score(Session s, ExtRun run, int bet, int fish)
		{
			long reward = Math.Max(1, bet) * (run.Room != null ? run.Room.Tier.Multiple : run.Challenge.Multiple) * fish;
			run.Points += reward;
			if (run.Room != null) run.Room.Points[s.Player.Id] = run.Points;
			else run.Challenge.Points[s.Player.Id] = Math.Max(run.Challenge.Points.GetValueOrDefault(s.Player.Id), run.Points);
			return reward;
		}

		// (player, rank, points) by points, best first; players without points follow.
		List<Tuple<Player, int, long>> Ranking(IEnumerable<int> ids, Dictionary<int, long> points)
		{
			var list = ids.Select(State.FindPlayer).Where(p => p != null).OrderByDescending(p => points.GetValueOrDefault(p.Id)).ThenBy(p => p.Id).ToList();
			return list.Select((p, i) => Tuple.Create(p, i + 1, points.GetValueOrDefault(p.Id))).ToList();
		}

		static long Prize(List<Reward> rewards, int rank, Player p)
		{
			var r = rewards.FirstOrDefault(x => rank >= x.From && rank <= x.To);
			if (r == null) return 0;
			p.Gold += r.Gold; p.Medal += r.Medal;
			return r.Gold;
		}

		void PushGold(Player p)
		{
			var lobby = Lobby.FindPlayer(p.Id);
			if (lobby != null) lobby.Send("UPDATE_USER_RESOURCE", Sfs.Obj("ec", 0, "Gold", p.Gold, "medal", p.Medal));
		}

		// The clock: start notices, then the ends (ranks, rewards) when the time runs out; a closed tier sends its waiting players home.
		void ExtTick()
		{
			if (!running) { if (extSeenRunning) extClock.Dispose(); return; }
			extSeenRunning = true;
			lock (Sync)
			{
				ExtTimes();
				long now = NowMs();
				foreach (var c in State.Challenges)
				{
					if (!c.Notified && now >= c.StartMs)
					{
						c.Notified = true;
						foreach (var id in c.Registered) { var l = Lobby.FindPlayer(id); if (l != null) l.Send("CHALLENGE_NOTIFY_START", Sfs.Obj("ec", 0, "id", c.Id)); }
					}
					if (c.Ended || now < c.EndMs) continue;
					c.Ended = true;                                    // the close: every player who scored is paid by rank
					foreach (var r in Ranking(c.Registered, c.Points).Where(r => c.Points.ContainsKey(r.Item1.Id))) { Prize(c.Rewards, r.Item2, r.Item1); PushGold(r.Item1); }
				}
				foreach (var p in State.Players.Where(p => p.Run != null && p.Run.Challenge != null && now >= Math.Min(p.Run.EndMs, p.Run.Challenge.EndMs)).ToList())
				{
					var run = p.Run;
					p.Run = null;
					var ext = External.FindPlayer(p.Id);
					if (ext != null) ext.Send("CHALLENGE_BATTLE_END", Sfs.Obj("ec", 0, "rank", Ranking(run.Challenge.Registered, run.Challenge.Points).First(r => r.Item1 == p).Item2, "battle_point", run.Points));
				}
				foreach (var room in State.TournamentRooms.Where(r => !r.Ended && now >= r.EndMs))
				{
					room.Ended = true;
					var ranks = Ranking(room.Players, room.Points);
					var items = ranks.Select(r => Sfs.Obj("UserID", r.Item1.Id, "rank", r.Item2, "battle_point", r.Item3, "playerinfo", PlayerBase(r.Item1))).ToList();
					foreach (var r in ranks)
					{
						Prize(room.Tier.Prizes, r.Item2, r.Item1);
						r.Item1.Notifies.RemoveAll(n => n.Type == NotifyType.Tournament && n.Id == room.Id);
						if (r.Item1.Run != null && r.Item1.Run.Room == room) r.Item1.Run = null;
						PushGold(r.Item1);
						var ext = External.FindPlayer(r.Item1.Id);
						if (ext != null) ext.Send("CHALLENGE_BATTLE_END", Sfs.Obj("ec", 0, "items", items));
					}
				}
				foreach (var tier in State.TournamentTiers.Where(t => t.Waiting.Count > 0 && !t.IsOpen(DateTime.Now)))
				{
					foreach (var p in tier.Waiting.Select(State.FindPlayer).Where(p => p != null))
					{
						p.Gold += tier.Fee;
						PushGold(p);
						var ext = External.FindPlayer(p.Id);
						if (ext != null) ext.Send("CHALLENGE_EVENT_END", Sfs.Obj("ec", 0, "type", tier.Type));
					}
					tier.Waiting.Clear();
				}
			}
		}
	}
}
