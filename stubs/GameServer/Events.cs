// Stand-in for the game's servers (not the real server): events and daily login. The events are seeded (seed.json "events") in the
// shape the client's EventData parses (its config event_<type>_<id> holds the same definition); each player's progress and claims
// are kept on the player. Commands: GET_EVENT_SUMMARY, GET_EVENTS_DETAIL, RECEIVE_REWARD_EVENT, GET_TOP_EVENT_LEADERBOARD,
// RECEIVE_EVENT_PAYMENT_FIRST_TIME_REWARD. Type 30 = daily login, 31 = weekly quests, 15 = first charge, 32 = fish points,
// any other type = a generic milestone track on the player's progress (e.g. 10 = charge).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class EventDef
	{
		public int Event_id, Type, Status = 1, Draw_type, Day_count;
		public string Loc_id;
		public List<EventDate> StartDate = new List<EventDate>(), EndDate = new List<EventDate>();
		public List<EventDetail> Details = new List<EventDetail>();
		public List<EventRankReward> Rewards = new List<EventRankReward>();
	}

	public class EventDate { public string Date, Time; }

	// value: the milestone (day, amount, points); quest_quantity: what a weekly quest needs.
	public class EventDetail { public int Event_id, Event_detail_id, Value, Suite_common_id, Quest_quantity, Quest_target, Quest_type; public string Asset; }

	public class EventRankReward { public int Id, Event_id, Rank_from, Rank_to, Suite_id; }

	// Group = EnumItemType (1 consumable, 2 skill item, 3 gold, 4 gem, 5 ticket, 6 medal, 7 charm).
	public class SuiteItem { public int Group, ShopId, Quantity; }

	public partial class GameState
	{
		public List<EventDef> Events = new List<EventDef>();
		public Dictionary<int, List<SuiteItem>> EventSuites = new Dictionary<int, List<SuiteItem>>();
	}

	public partial class Player
	{
		public List<string> LoginDays = new List<string>();                              // yyyy-MM-dd of each day logged in
		public Dictionary<int, long> EventProgress = new Dictionary<int, long>();         // event type -> amount charged / points
		public Dictionary<int, int> EventQuests = new Dictionary<int, int>();             // weekly quest detail id -> done so far
		public Dictionary<int, List<int>> EventReceived = new Dictionary<int, List<int>>(); // event type -> claimed detail ids
		public bool FirstCharged;
	}

	public partial class Server
	{
		partial void InitEvents()
		{
			var login = Lobby.OnLogin;
			Lobby.OnLogin = s =>
			{
				if (s.Player != null) CountLoginDay(s.Player);
				login(s);
			};
			Lobby.Handlers["GET_EVENT_SUMMARY"] = (s, p) =>
			{
				s.Send("GET_EVENT_SUMMARY", Sfs.Obj("ec", 0, "listEvent", RunningEvents().Select(e =>
					Sfs.Obj("type", e.Type, "event_id", e.Event_id, "is_hide", 0, "isHaveGiftReceive", e.Details.Any(d => Status(s.Player, e, d) == 2) ? 1 : 0))));
			};
			Lobby.Handlers["GET_EVENTS_DETAIL"] = (s, p) =>
			{
				var e = FindEvent(p.GetInt("type"));
				if (e == null) { s.Error("GET_EVENTS_DETAIL", "event.is.not.happening"); return; }
				s.Send("GET_EVENTS_DETAIL", EventDetail(s.Player, e));
			};
			Lobby.Handlers["RECEIVE_REWARD_EVENT"] = (s, p) =>
			{
				var e = FindEvent(p.GetInt("type"));
				var d = e == null ? null : e.Details.FirstOrDefault(x => x.Event_detail_id == p.GetInt("eventDetailId"));
				Claim(s, "RECEIVE_REWARD_EVENT", e, d);
			};
			Lobby.Handlers["RECEIVE_EVENT_PAYMENT_FIRST_TIME_REWARD"] = (s, p) =>
			{
				var e = RunningEvents().FirstOrDefault(x => x.Type == 15 && x.Details.Count > 0 && x.Details[0].Event_id == p.GetInt("event_id"));
				Claim(s, "RECEIVE_EVENT_PAYMENT_FIRST_TIME_REWARD", e, e == null ? null : e.Details[0]);
			};
			Lobby.Handlers["GET_TOP_EVENT_LEADERBOARD"] = (s, p) =>
			{
				int type = p.GetInt("type");
				if (FindEvent(type) == null) { s.Error("GET_TOP_EVENT_LEADERBOARD", "event.is.not.happening"); return; }
				var ranked = Ranking(type);
				s.Send("GET_TOP_EVENT_LEADERBOARD", Sfs.Obj("ec", 0, "myRank", Sfs.Obj("rank", RankOf(s.Player, type)),
					"rank_list", ranked.Select((x, i) => { var o = PlayerBase(x); o.PutInt("rank", i + 1); o.PutInt("value", (int)Progress(x, type)); o.PutInt("Type", type); return o; })));
			};
		}

		static string Today() { return DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }

		static void CountLoginDay(Player p) { if (p != null && !p.LoginDays.Contains(Today())) p.LoginDays.Add(Today()); }

		// Events switched on whose end date (dd/MM/yyyy, as the client shows it) has not passed.
		IEnumerable<EventDef> RunningEvents()
		{
			return State.Events.Where(e => e.Status == 1 && (e.EndDate.Count == 0
				|| DateTime.ParseExact(e.EndDate[0].Date, "dd/MM/yyyy", CultureInfo.InvariantCulture) >= DateTime.Today));
		}

		EventDef FindEvent(int type) { return RunningEvents().FirstOrDefault(e => e.Type == type); }

		static long Progress(Player p, int type)
		{
			long v;
			if (type == 30) return p.LoginDays.Count;
			return p.EventProgress.TryGetValue(type, out v) ? v : 0;
		}

		static bool Received(Player p, int type, int detailId) { List<int> l; return p.EventReceived.TryGetValue(type, out l) && l.Contains(detailId); }

		// EnumMilestoneStatus: 1 not reached, 2 can be claimed, 3 claimed.
		static int Status(Player p, EventDef e, EventDetail d)
		{
			if (Received(p, e.Type, d.Event_detail_id)) return 3;
			int q;
			bool reached = e.Type == 31 ? p.EventQuests.TryGetValue(d.Event_detail_id, out q) && q >= d.Quest_quantity
				: e.Type == 15 ? p.FirstCharged
				: Progress(p, e.Type) >= d.Value;
			return reached ? 2 : 1;
		}

		List<Player> Ranking(int type) { return State.Players.Where(x => Progress(x, type) > 0).OrderByDescending(x => Progress(x, type)).ThenBy(x => x.Id).ToList(); }

		int RankOf(Player p, int type) { return Ranking(type).IndexOf(p) + 1; }

		SFSObject EventDetail(Player p, EventDef e)
		{
			var received = e.Details.Where(d => Received(p, e.Type, d.Event_detail_id)).Select(d => d.Event_detail_id).ToArray();
			switch (e.Type)
			{
				case 30: return Sfs.Obj("ec", 0, "type", 30, "current", (int)Progress(p, 30), "day_count", (int)Progress(p, 30), "details", Sfs.Arr(received));
				case 31: return Sfs.Obj("ec", 0, "type", 31, "details", e.Details.Select(d =>
					Sfs.Obj("eventDetailId", d.Event_detail_id, "quantity", Math.Min(p.EventQuests.GetValueOrDefault(d.Event_detail_id), d.Quest_quantity), "status", Status(p, e, d))));
				case 15: return Sfs.Obj("ec", 0, "type", 15, "status", Status(p, e, e.Details[0]) - 1);
				case 32: return Sfs.Obj("ec", 0, "type", 32, "current", Progress(p, 32), "myRank", RankOf(p, 32),
					"details", e.Details.Select(d => Sfs.Obj("eventDetailId", d.Event_detail_id, "status", Status(p, e, d))));
				default: return Sfs.Obj("ec", 0, "type", e.Type, "current", (int)Progress(p, e.Type), "details", Sfs.Arr(received));
			}
		}

		// Gives a milestone's suite once, when reached; then pushes the new resources and inventory.
		void Claim(Session s, string cmd, EventDef e, EventDetail d)
		{
			var p = s.Player;
			if (e == null || d == null) { s.Error(cmd, "event.is.not.happening"); return; }
			int status = Status(p, e, d);
			if (status == 3) { s.Error(cmd, "ID_SERVICE_EVENT_REWARD_RECEIVED"); return; }
			if (status == 1) { s.Error(cmd, "ID_SERVICE_EVENT_REWARD_NOT_REACHED"); return; }
			if (!p.EventReceived.ContainsKey(e.Type)) p.EventReceived[e.Type] = new List<int>();
			p.EventReceived[e.Type].Add(d.Event_detail_id);
			s.Send(cmd, Sfs.Obj("ec", 0, "type", e.Type, "eventDetailId", d.Event_detail_id));
			PaySuite(s, d.Suite_common_id);
		}
	}
}
