// Stand-in for the game's servers (not the real server): the battle zone (normal "Bắn cá" rooms). Rooms of four seats;
// fish spawned along the client's paths with ids and hit points; shots paid from the gold; a catch decided from the fish's
// rate and the bet by the room's seeded random; gold, exp, level and energy pushed; other players' actions pushed to the room.
// Lobby: JOINED_EXTEND_SERVER / LEFT_EXTEND_SERVER {type} (no answer) record which extend server the player is in.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sfs2X.Entities.Data;

namespace GameServer
{
	// Seed "battle": the fish kinds (rate % per hit once the hit points are gone, payout multiple range), paths, wave size.
	public class BattleSetup
	{
		public int Seed = 1, Seats = 4, WaveSize = 4, Energy = 100;
		public int ParadeEvery, ParadePath, ParadeKind, ParadeSize;   // every ParadeEvery-th wave the room is cleared for a parade
		public int BossPath;                                           // the path of the boss the room quest summons
		public int WorldBoss, WorldBossSeconds;                        // a room summons WorldBoss every WorldBossSeconds (announced ahead)
		public int JackpotKind = 105, JackpotSeconds = 60, JackpotShare = 10;   // the jackpot boss: its time, the % of each bet into its pot
		public long JackpotStart = 100000;
		public long FishLifeMs = 30000;
		public List<int> Paths = new List<int> { 1, 2 };
		public List<BattleFishKind> Fish = new List<BattleFishKind>();
		public BattleQuest Quest = new BattleQuest();
		// Wheel fish: kind -> the items of its suite_drop_rate row (the client's fish effect_value), each paying Gold; a catch draws one.
		public Dictionary<int, List<BattleQuestDrop>> Wheels = new Dictionary<int, List<BattleQuestDrop>>();
	}

	// Special: a catch takes with it the fish the client names (USER_CATCH_SPECIAL_FISH: bomb, king, ...).
	// Seconds: the catch of a black hole takes the fish the client names at each of its checks, for that long.
	public class BattleFishKind { public int Kind, Rate = 100, Hp = 1, MultipleMin = 1, MultipleMax = 1; public bool Special; public int Seconds; }

	// The room quest: catch Quantity fish of kind Target to summon BossId.
	public class BattleQuest { public int Id = 1, Target = 1, Quantity = 10, BossId; }

	public class BattleFish { public int Id, Kind, Hp, Path; public float X, Y; public long BornMs; public bool Boss; }

	public class BattleRoom
	{
		public int Id, NextFishId, QuestDone, Waves;
		public long NextWorldBossMs, Jackpot;
		public Session[] Seats;
		public Random Random;
		public readonly Dictionary<int, BattleFish> Fish = new Dictionary<int, BattleFish>();
		public readonly Dictionary<int, KeyValuePair<Session, int>> Specials = new Dictionary<int, KeyValuePair<Session, int>>();   // caught special fish -> catcher, bet
		public readonly Dictionary<int, long> SpecialEnds = new Dictionary<int, long>();   // caught black hole -> until when its checks take fish (ms)
		public readonly Dictionary<int, Dictionary<Session, int>> BossHits = new Dictionary<int, Dictionary<Session, int>>();   // boss -> who hit it, last bet
		public IEnumerable<Session> Users { get { return Seats.Where(s => s != null); } }
		public int StationOf(Session s) { return Array.IndexOf(Seats, s); }
	}

	public partial class GameState
	{
		public BattleSetup Battle = new BattleSetup();
		[JsonIgnore] public List<BattleRoom> BattleRooms = new List<BattleRoom>();
	}

	public partial class Player
	{
		public int Energy;
		[JsonIgnore] public int ExtendServer;
		[JsonIgnore] public string[] BattleKeys;
	}

	public partial class Server
	{
		partial void InitBattle()
		{
			Lobby.Handlers.TryAdd("JOINED_EXTEND_SERVER", (s, p) => { if (s.Player != null) s.Player.ExtendServer = p.ContainsKey("type") ? p.GetInt("type") : 1; });
			Lobby.Handlers.TryAdd("LEFT_EXTEND_SERVER", (s, p) => { if (s.Player != null) s.Player.ExtendServer = 0; });

			Battle.OnLogin = s =>
			{
				if (s.Player == null) { Kick(s, "idle"); return; }
				s.Player.BattleKeys = new[] { NewKey(), NewKey(), NewKey() };
				s.Send("GET_USER_INFO", Sfs.Obj("ec", 0, "key1", s.Player.BattleKeys[0], "key2", s.Player.BattleKeys[1], "key3", s.Player.BattleKeys[2]));
			};
			Battle.OnLogout = s => LeaveBattle(s);
			Battle.Handlers["QUICK_PLAY"] = (s, p) =>
			{
				if (RoomOf(s) != null) { s.Error("QUICK_PLAY", "ID_SERVICE_GET_INFO_ERROR"); return; }
				var setup = State.Battle;
				var room = State.BattleRooms.FirstOrDefault(r => r.Seats.Contains(null));
				if (room == null)
				{
					room = new BattleRoom { Id = State.BattleRooms.Count + 1, Seats = new Session[setup.Seats] };
					room.Random = new Random(setup.Seed + room.Id);
					room.NextWorldBossMs = NowMs() + setup.WorldBossSeconds * 1000L;
					if (battleClock == null) battleClock = new System.Threading.Timer(_ => BattleTick(), null, 100, 100);
					State.BattleRooms.Add(room);
				}
				int station = Array.IndexOf(room.Seats, null);
				room.Seats[station] = s;
				s.Ready = false;
				s.Send("LOGIN_BATTLE", DeskInfo(s.Player, station, true));
				// no total_player here: the client shows it only in challenge rooms (BCBattleView has no such text in a normal room)
				var join = DeskInfo(s.Player, station, false);
				foreach (var u in room.Users.Where(u => u != s && u.Ready)) u.Send("USER_JOIN", join);
			};
			Battle.Handlers["BROADCAST_READY"] = (s, p) =>
			{
				var room = RoomOf(s);
				s.Ready = true;
				s.Send("BROADCAST_READY", Sfs.Obj("ec", 0));
				if (room == null) return;
				var q = State.Battle.Quest;
				s.Send("ROOM_INFO", Sfs.Obj("ec", 0,
					"UserInfoInDesk", room.Users.Where(u => u != s).Select(u => DeskInfo(u.Player, room.StationOf(u), false)),
					"quest_data", Sfs.Obj("ID", q.Id, "quest_target", q.Target, "current_quantity", room.QuestDone, "quest_quantity", q.Quantity, "BossID", q.BossId),
					"nTSP", WorldBossIn(room), "NextBossKind", State.Battle.WorldBoss));
				BattleQuestsOnSeat(s);   // Social.cs
				long now = NowMs();
				var alive = room.Fish.Values.Where(f => f.BornMs + Life(f) > now).ToList();
				if (alive.Count > 0) s.Send("SPAWN_FISH", SpawnFish(alive));
				TopUpFish(room);
			};
			Battle.Handlers["USER_FIRE"] = (s, p) =>
			{
				var room = RoomOf(s);
				if (room == null) { s.Error("USER_FIRE", "ID_SERVICE_GET_INFO_ERROR"); return; }
				var pl = s.Player;
				int bet = p.GetInt("BulletMultiple");
				var answer = Sfs.Obj("StationID", room.StationOf(s), "BulletMultiple", bet, "GunID", p.GetInt("GunID"), "Angle", p.GetFloat("Angle"), "LockedFishID", p.GetInt("LockedFishID"));
				if (bet <= 0 || bet > pl.Gold)
				{
					// Not paid: only the shooter hears it, with the gold as it stands.
					answer.PutInt("ec", 1); answer.PutUtfString("es", "ID_GUI_BATTLE_NOT_ENOUGH_MONEY"); answer.PutLong("Gold", pl.Gold);
					s.Send("USER_FIRE", answer);
					return;
				}
				pl.Gold -= bet;
				answer.PutInt("ec", 0); answer.PutLong("Gold", pl.Gold);
				foreach (var u in room.Users.Where(u => u.Ready)) u.Send("USER_FIRE", answer);
				if (room.Fish.Values.Any(f => f.Kind == State.Battle.JackpotKind && f.Boss))
				{
					// a share of each shot goes into the jackpot boss's pot
					room.Jackpot += bet * State.Battle.JackpotShare / 100;
					foreach (var u in room.Users.Where(u => u.Ready)) u.Send("JACKPOT_PRICE_UPDATE", Sfs.Obj("ec", 0, "JackpotPrice", room.Jackpot));
				}
				TopUpFish(room);
			};
			Battle.Handlers["USER_CATCH_FISH"] = (s, p) =>
			{
				var room = RoomOf(s);
				if (room == null) { s.Error("USER_CATCH_FISH", "ID_SERVICE_GET_INFO_ERROR"); return; }
				var pl = s.Player;
				int bet = p.GetInt("BulletMultiple"), id = p.GetInt("FishID");
				var answer = Sfs.Obj("ec", 0, "StationID", room.StationOf(s), "GunID", p.GetInt("GunID"), "FishID", 0, "GoldReward", 0L);
				BattleFish fish;
				if (!room.Fish.TryGetValue(id, out fish) || fish.BornMs + Life(fish) <= NowMs() || bet <= 0)
				{
					// The fish is gone (caught by someone else or swum away): not caught.
					answer.PutLong("TotalGold", pl.Gold);
					s.Send("USER_CATCH_FISH", answer);
					return;
				}
				var kind = FishKind(fish.Kind);
				fish.Hp--;
				if (fish.Boss) { if (!room.BossHits.ContainsKey(id)) room.BossHits[id] = new Dictionary<Session, int>(); room.BossHits[id][s] = bet; }
				if (fish.Hp > 0 || room.Random.Next(100) >= kind.Rate)
				{
					answer.PutLong("TotalGold", pl.Gold);
					s.Send("USER_CATCH_FISH", answer);
					return;
				}
				long reward = Catch(room, fish, pl, bet);
				if (kind.Special) room.Specials[id] = new KeyValuePair<Session, int>(s, bet);
				if (kind.Special && kind.Seconds > 0) room.SpecialEnds[id] = NowMs() + kind.Seconds * 1000L;
				if (fish.Boss && fish.Kind == State.Battle.JackpotKind)
				{
					// the jackpot boss pays its pot on top, for the whole room to see (JACKPOT_BOSS_REWARD)
					pl.Gold += room.Jackpot;
					var jackpot = Sfs.Obj("ec", 0, "GoldReward", reward + room.Jackpot, "UserID", pl.Id, "BossID", id, "StationID", room.StationOf(s), "TotalGold", pl.Gold);
					room.Jackpot = 0;
					foreach (var u in room.Users.Where(u => u.Ready)) u.Send("JACKPOT_BOSS_REWARD", jackpot);
					return;
				}
				if (fish.Boss)
				{
					// BOSS_REWARD, the stand-in's rule: each other seated player whose bullets hit the boss gets their last bet times its smallest multiple, before C_BD
					Dictionary<Session, int> hits;
					if (room.BossHits.TryGetValue(id, out hits))
					{
						room.BossHits.Remove(id);
						foreach (var hit in hits.Where(h => h.Key != s && room.Seats.Contains(h.Key)))
						{
							long share = (long)hit.Value * kind.MultipleMin;
							hit.Key.Player.Gold += share;
							var bossReward = Sfs.Obj("ec", 0, "GoldReward", share, "UserID", hit.Key.Player.Id, "BossID", id, "StationID", room.StationOf(hit.Key), "TotalGold", hit.Key.Player.Gold);
							foreach (var u in room.Users.Where(u => u.Ready)) u.Send("BOSS_REWARD", bossReward);
						}
					}
					// a boss dies for the whole room (C_BD); the catcher's seat gets the new gold
					var die = Sfs.Obj("ec", 0, "BossID", id, "UserID", pl.Id, "GoldReward", (int)reward);
					foreach (var u in room.Users.Where(u => u.Ready)) u.Send("C_BD", die);
					s.Send("UPDATE_USER_RESOURCE", Sfs.Obj("ec", 0, "Gold", pl.Gold, "gem", (long)pl.Gem));
					return;
				}
				WheelDrop(room, fish.Kind, g => pl.Gold += g, answer);
				answer.PutInt("FishID", id); answer.PutLong("GoldReward", reward); answer.PutLong("TotalGold", pl.Gold);
				answer.PutInt("Level", pl.Level); answer.PutLong("Exp", pl.Exp); answer.PutInt("energy", pl.Energy);
				foreach (var u in room.Users.Where(u => u.Ready)) u.Send("USER_CATCH_FISH", answer);
				var q = State.Battle.Quest;
				if (fish.Kind == q.Target && room.QuestDone < q.Quantity)
				{
					room.QuestDone++;
					var quest = Sfs.Obj("ec", 0, "ID", q.Id, "quest_target", q.Target, "current_quantity", room.QuestDone, "quest_quantity", q.Quantity, "reward", 0);
					foreach (var u in room.Users.Where(u => u.Ready)) u.Send("ROOM_QUEST", quest);
					if (room.QuestDone == q.Quantity && q.BossId > 0) SpawnBoss(room, q.BossId);
				}
				if (!kind.Special) TopUpFish(room);   // a special fish's wave waits for the fish it takes (USER_CATCH_SPECIAL_FISH): a parade would clear them first
			};
			// The fish a special fish took with it: each pays the bet of the special catch times its multiple.
			Battle.Handlers["USER_CATCH_SPECIAL_FISH"] = (s, p) =>
			{
				var room = RoomOf(s);
				KeyValuePair<Session, int> special;
				long end = 0;
				if (room == null || !room.Specials.TryGetValue(p.GetInt("FishID"), out special) || special.Key != s
					|| room.SpecialEnds.TryGetValue(p.GetInt("FishID"), out end) && NowMs() > end)
				{ s.Error("USER_CATCH_SPECIAL_FISH", "ID_SERVICE_GET_INFO_ERROR"); return; }
				if (end == 0) room.Specials.Remove(p.GetInt("FishID"));   // a black hole's catch stays open for its checks
				var pl = s.Player;
				var caught = Taken(room, p.GetSFSArray("ids")).Select(f => CaughtWith(room, f, pl, special.Value)).ToList();
				var answer = Sfs.Obj("ec", 0, "StationID", room.StationOf(s), "energy", pl.Energy, "catched_fish", caught, "TotalGold", pl.Gold, "Level", pl.Level);
				foreach (var u in room.Users.Where(u => u.Ready)) u.Send("USER_CATCH_SPECIAL_FISH", answer);
				TopUpFish(room);
			};
			Battle.Handlers["USER_QUIT_BATTLE"] = (s, p) =>
			{
				LeaveBattle(s);
				s.Send("USER_QUIT_BATTLE", Sfs.Obj("ec", 0));
			};
		}

		// Takes a caught fish out of the room and pays the player: gold (bet x a multiple from the room's random), exp, level, energy.
		long Catch(BattleRoom room, BattleFish fish, Player pl, int bet)
		{
			var kind = FishKind(fish.Kind);
			room.Fish.Remove(fish.Id);
			int multiple = room.Random.Next(kind.MultipleMin, kind.MultipleMax + 1);
			long reward = (long)bet * multiple;
			pl.Gold += reward;
			pl.Exp += multiple;
			int level = pl.Level;
			while (pl.Exp >= State.LevelTotalExp(pl.Level)) { pl.Exp -= State.LevelTotalExp(pl.Level); pl.Level++; }
			pl.Energy = Math.Min(State.Battle.Energy, pl.Energy + multiple);
			BattleCaught(pl, fish.Kind, level);   // Social.cs: in-battle user quests, level-up reward
			return reward;
		}

		// A fish taken with another catch (a special fish's, a skill's): an entry of catched_fish, paid at the bet, with its wheel's item.
		SFSObject CaughtWith(BattleRoom room, BattleFish fish, Player pl, int bet)
		{
			var o = Sfs.Obj("FishID", fish.Id, "effect_id", 0, "GoldReward", Catch(room, fish, pl, bet));
			WheelDrop(room, fish.Kind, g => pl.Gold += g, o);
			return o;
		}

		// The fish of `ids` (a special fish's or a skill's catch) still in the room, bosses aside, once each.
		List<BattleFish> Taken(BattleRoom room, ISFSArray ids)
		{
			var fish = new List<BattleFish>();
			for (int i = 0; ids != null && i < ids.Size(); i++)
			{
				BattleFish f;
				if (room.Fish.TryGetValue(ids.GetInt(i), out f) && !f.Boss && !fish.Contains(f)) fish.Add(f);
			}
			return fish;
		}

		// A caught wheel fish spins for one item of its suite (the room's random), its gold paid with the catch: the catch's answer
		// `into` gets the item as special_fish_info.
		void WheelDrop(BattleRoom room, int kind, Action<long> pay, SFSObject into)
		{
			List<BattleQuestDrop> wheel;
			if (!State.Battle.Wheels.TryGetValue(kind, out wheel) || wheel.Count == 0) return;
			var drop = wheel[room.Random.Next(wheel.Count)];
			pay(drop.Gold);
			into.PutSFSObject("special_fish_info", Sfs.Obj("idSuiteDropRate", drop.Id));
		}

		BattleRoom RoomOf(Session s) { return State.BattleRooms.FirstOrDefault(r => r.Seats.Contains(s)); }

		BattleFishKind FishKind(int kind) { return State.Battle.Fish.FirstOrDefault(k => k.Kind == kind) ?? new BattleFishKind { Kind = kind }; }

		void LeaveBattle(Session s)
		{
			var room = RoomOf(s);
			if (room == null) return;
			int station = room.StationOf(s);
			room.Seats[station] = null;
			var left = Sfs.Obj("ec", 0, "StationID", station);
			foreach (var u in room.Users.Where(u => u.Ready)) u.Send("USER_LEFT", left);
			if (!room.Users.Any()) { room.Fish.Clear(); }
			// the lobby learns what the battle did to the player's gold, level and exp
			var p = s.Player;
			var lobby = Lobby.FindPlayer(p.Id);
			if (lobby != null) lobby.Send("UPDATE_USER_RESOURCE", Sfs.Obj("ec", 0, "Gold", p.Gold, "gem", (long)p.Gem, "Level", p.Level, "Exp", p.Exp, "level_total_exp", State.LevelTotalExp(p.Level)));
		}

		// LOGIN_BATTLE (mine: with level, exp and what I own) or an entry of UserInfoInDesk / USER_JOIN.
		SFSObject DeskInfo(Player p, int station, bool mine)
		{
			var o = Sfs.Obj("ec", 0, "UserID", p.Id, "Gold", p.Gold, "gem", (long)p.Gem, "Nickname", p.Nick, "vip_level", p.Vip, "StationID", station,
				"avatar", p.Avatar ?? "", "avatar_border", p.AvatarBorder, "active_gun_group", p.ActiveGunGroup, "active_gun", p.ActiveGun,
				"active_wing", p.ActiveWing, "active_frame", p.ActiveFrame, "Level", p.Level);
			if (mine)
			{
				o.PutLong("Exp", p.Exp);
				o.PutIntArray("gun_group", p.GunGroups.ToArray()); o.PutIntArray("gun", p.Guns.Select(g => g.Id).ToArray());
				o.PutIntArray("wing", p.Wings.Select(w => w.Id).ToArray()); o.PutIntArray("frame", p.Frames.ToArray()); o.PutIntArray("border", p.Borders.ToArray());
			}
			return o;
		}

		// Fills the room up to the wave size with new fish (kinds and paths in turn from the room's random) and pushes them.
		void TopUpFish(BattleRoom room)
		{
			var setup = State.Battle;
			long now = NowMs();
			foreach (var gone in room.Fish.Values.Where(f => f.BornMs + Life(f) <= now).Select(f => f.Id).ToList()) room.Fish.Remove(gone);
			var kinds = setup.Fish.Where(k => k.Kind != setup.WorldBoss).ToList();   // the world boss comes by the clock only
			if (kinds.Count == 0 || setup.Paths.Count == 0 || room.Fish.Count >= setup.WaveSize) return;
			if (setup.ParadeEvery > 0 && ++room.Waves % setup.ParadeEvery == 0) { Parade(room); return; }
			var spawned = new List<BattleFish>();
			while (room.Fish.Count < setup.WaveSize)
			{
				var kind = kinds[room.Random.Next(kinds.Count)];
				var f = new BattleFish { Id = ++room.NextFishId, Kind = kind.Kind, Hp = kind.Hp, Path = setup.Paths[room.Random.Next(setup.Paths.Count)], BornMs = now };
				f.X = 240 + room.Random.Next(800); f.Y = 250 + room.Random.Next(300);
				room.Fish[f.Id] = f;
				spawned.Add(f);
			}
			var push = SpawnFish(spawned);
			foreach (var u in room.Users.Where(u => u.Ready)) u.Send("SPAWN_FISH", push);
		}

		// CLEAR_FISH (the bosses stay, as the client keeps them), then a parade of ParadeSize fish along the parade path (one fish a bone), pushed to the room.
		void Parade(BattleRoom room)
		{
			var setup = State.Battle;
			long now = NowMs();
			foreach (var id in room.Fish.Values.Where(f => !f.Boss).Select(f => f.Id).ToList()) room.Fish.Remove(id);
			var fish = Enumerable.Range(0, setup.ParadeSize).Select(i => new BattleFish { Id = ++room.NextFishId, Kind = setup.ParadeKind, Hp = FishKind(setup.ParadeKind).Hp, Path = setup.ParadePath, BornMs = now }).ToList();
			foreach (var f in fish) room.Fish[f.Id] = f;
			var push = Sfs.Obj("ec", 0, "PathKind", setup.ParadePath, "BirthTime", 0, "time_server", now,
				"ListFish", fish.Select(f => Sfs.Obj("FishID", f.Id, "FishKind", f.Kind, "SpecialKind", 0)));
			foreach (var u in room.Users.Where(u => u.Ready)) { u.Send("CLEAR_FISH", Sfs.Obj("ec", 0)); u.Send("SPAWN_PARADE_FISH", push); }
		}

		// SPAWN_BOSS: the boss the room quest summoned, on the boss path; the quest starts over.
		void SpawnBoss(BattleRoom room, int kind)
		{
			long now = NowMs();
			var boss = new BattleFish { Id = ++room.NextFishId, Kind = kind, Hp = FishKind(kind).Hp, Path = State.Battle.BossPath, BornMs = now, Boss = true };
			room.Fish[boss.Id] = boss;
			if (kind == State.Battle.Quest.BossId) room.QuestDone = 0;
			bool jackpot = kind == State.Battle.JackpotKind;
			if (jackpot) room.Jackpot = State.Battle.JackpotStart;
			var push = Sfs.Obj("ec", 0, "BossID", boss.Id, "FishKind", kind, "BossPathKind", boss.Path, "BirthTime", 0, "ItemID", 0,
				"nTSP", WorldBossIn(room), "NextBossKind", State.Battle.WorldBoss, "remaining_time", jackpot ? State.Battle.JackpotSeconds : 0, "time_server", now);
			foreach (var u in room.Users.Where(u => u.Ready)) u.Send("SPAWN_BOSS", push);
			if (jackpot) foreach (var u in room.Users.Where(u => u.Ready)) u.Send("JACKPOT_PRICE_UPDATE", Sfs.Obj("ec", 0, "JackpotPrice", room.Jackpot));
		}

		// The rooms' clock: each room summons its world boss when its time comes, and announces the next.
		System.Threading.Timer battleClock;
		bool battleSeenRunning;
		void BattleTick()
		{
			if (!running) { if (battleSeenRunning) battleClock.Dispose(); return; }
			battleSeenRunning = true;
			lock (Sync)
			{
				var setup = State.Battle;
				long now = NowMs();
				if (setup.WorldBoss <= 0 || setup.WorldBossSeconds <= 0) return;
				foreach (var room in State.BattleRooms.Where(r => now >= r.NextWorldBossMs && r.Users.Any(u => u.Ready)))
				{
					room.NextWorldBossMs = now + setup.WorldBossSeconds * 1000L;
					if (!room.Fish.Values.Any(f => f.Boss && f.Kind == setup.WorldBoss && f.BornMs + Life(f) > now)) SpawnBoss(room, setup.WorldBoss);   // one at a time
				}
			}
		}

		// How long a fish swims: the jackpot boss its jackpot time.
		long Life(BattleFish f) { return f.Boss && f.Kind == State.Battle.JackpotKind ? State.Battle.JackpotSeconds * 1000L : State.Battle.FishLifeMs; }

		// Seconds until the room's next world boss (0: none).
		float WorldBossIn(BattleRoom room)
		{
			return State.Battle.WorldBoss > 0 && State.Battle.WorldBossSeconds > 0 ? Math.Max(0, room.NextWorldBossMs - NowMs()) / 1000f : 0f;
		}

		SFSObject SpawnFish(List<BattleFish> fish)
		{
			return Sfs.Obj("ec", 0, "separation", 0f, "time_server", fish.Min(f => f.BornMs), "ListFish", fish.Select(f => Sfs.Obj(
				"FishID", f.Id, "FishKind", f.Kind, "SpecialKind", 0, "PosX", f.X, "PosY", f.Y, "PosZ", 0f, "PathKind", f.Path, "shop_id", 0, "itemGroupType", 0)));
		}

		// UPDATE_USER_RESOURCE to a player in battle (after their gold or gems changed elsewhere); false when not in a room.
		public bool PushBattleResources(Player p)
		{
			lock (Sync)
			{
				var s = Battle.FindPlayer(p.Id);
				if (s == null || RoomOf(s) == null) return false;
				s.Send("UPDATE_USER_RESOURCE", Sfs.Obj("ec", 0, "Gold", p.Gold, "gem", (long)p.Gem));
				return true;
			}
		}

		// BATTLE_NOTIFY KickUser with a message (the client confirms, quits the battle and logs out).
		public bool KickFromBattle(Player p, string message)
		{
			lock (Sync) return Push(BattleZone, p.SfsName, "BATTLE_NOTIFY", Sfs.Obj("ec", 0, "type", 1, "message", message));
		}
	}
}
