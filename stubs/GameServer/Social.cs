// Stand-in for the game's servers (not the real server): friends (list, requests, recommend, search, gifts, remove), the
// other player's info and charm gifts, life quests, achievements and the achievement title (lobby zone), and in the battle
// zone (the seats of Battle.cs's rooms): the quick chat, the gift effect between seats, the in-battle user quests with their
// lucky spin, the level-up reward. Private messages go player to player over the chat zone (Zones.cs relays them).
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public partial class Player
	{
		public List<int> Friends = new List<int>(), FriendRequests = new List<int>();   // FriendRequests: ids that asked me
		public List<int> GiftsSent = new List<int>(), GiftsToReceive = new List<int>();  // today's gifts to / pending from friends
		public Dictionary<int, int> QuestProgress = new Dictionary<int, int>();           // life quest type (e.g. 1 fish caught) -> count
		public Dictionary<int, int> AchievementProgress = new Dictionary<int, int>();     // achievement type (e.g. 6 friends made) -> count
		public List<int> QuestsReceived = new List<int>(), AchievementsReceived = new List<int>();
		public Dictionary<int, int> BattleQuestProgress = new Dictionary<int, int>();     // in-battle user quest id -> fish of its target caught
	}

	// A life quest or an achievement: a step of a chain (Group) that needs Quantity of Type; its reward is the suite SuiteCommon
	// (the client's suite_common row, which its quest_life / achivement config names), paid from the seed's eventSuites.
	public class Quest { public int Id, QuestId, GroupId, Type, Quantity, NextQuestId, SuiteCommon; }

	public class CharmGift { public int Id, ItemId, Gem, Charm; }

	// An in-battle user quest (BATTLE_USER_QUEST): catch Quantity fish of kind Target, then a lucky spin draws one of Drops
	// (ids of the client's suite_drop_rate SuiteDropRate items, each paying Gold).
	public class BattleUserQuest { public int Id, GroupId, Target, Quantity, SuiteDropRate; public List<BattleQuestDrop> Drops = new List<BattleQuestDrop>(); }
	public class BattleQuestDrop { public int Id; public long Gold; }
	public class LevelUpReward { public int SuiteCommon; public long Gold; }   // the client's suite_common row and the gold it holds

	public partial class GameState
	{
		public int MaxFriend = 50, MaxChatTab = 3, FriendGiftGold = 1000;
		public List<Quest> LifeQuests = new List<Quest>(), Achievements = new List<Quest>();
		public List<CharmGift> CharmGifts = new List<CharmGift>();
		public List<BattleUserQuest> BattleQuests = new List<BattleUserQuest>();
		public List<LevelUpReward> LevelUpRewards = new List<LevelUpReward>();   // given at each new level (by level - 2, the last for higher levels)
	}

	public partial class Server
	{
		// The seat of a battle-zone session: its place in its battle room (Battle.cs).
		public int BattleStation(Session s) { var room = RoomOf(s); return room == null ? 0 : room.StationOf(s); }

		partial void InitSocial()
		{
			Lobby.Handlers["FRIEND_GET_FRIEND_LIST"] = (s, p) => s.Send("FRIEND_GET_FRIEND_LIST", FriendList(s.Player));
			Lobby.Handlers["FRIEND_GET_REQUEST_LIST"] = (s, p) => s.Send("FRIEND_GET_REQUEST_LIST", Sfs.Obj("ec", 0, "list_friend_request", Cells(s.Player, s.Player.FriendRequests)));
			Lobby.Handlers["FRIEND_GET_RECOMMEND_LIST"] = (s, p) => s.Send("FRIEND_GET_RECOMMEND_LIST", Sfs.Obj("ec", 0, "list_friend_recommend", Cells(s.Player, Strangers(s.Player).Take(10).Select(x => x.Id))));
			Lobby.Handlers["FRIEND_SEARCH_FRIEND"] = (s, p) =>
			{
				var text = (p.GetUtfString("param") ?? "").Trim();
				var found = Strangers(s.Player).Where(x => text.Length > 0 && (x.Nick.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || x.Id.ToString() == text));
				s.Send("FRIEND_SEARCH_FRIEND", Sfs.Obj("ec", 0, "list_friend_recommend", Cells(s.Player, found.Select(x => x.Id))));
			};
			Friend("FRIEND_SEND_REQUEST", (me, o) =>
			{
				if (o == me || me.Friends.Contains(o.Id)) return "ID_GUI_FRIEND_ALREADY";
				if (me.FriendRequests.Contains(o.Id)) return Befriend(me, o);
				if (!o.FriendRequests.Contains(me.Id)) o.FriendRequests.Add(me.Id);
				return null;
			});
			Friend("FRIEND_ACCEPT_REQUEST", (me, o) => me.FriendRequests.Contains(o.Id) ? Befriend(me, o) : "ID_GUI_FRIEND_NO_REQUEST");
			Friend("FRIEND_DENY_REQUEST", (me, o) => me.FriendRequests.Remove(o.Id) ? null : "ID_GUI_FRIEND_NO_REQUEST");
			Friend("FRIEND_REMOVE", (me, o) =>
			{
				if (!me.Friends.Remove(o.Id)) return "ID_GUI_FRIEND_NOT_FRIEND";
				o.Friends.Remove(me.Id);
				return null;
			});
			Friend("FRIEND_SEND_GIFT", (me, o) => SendGift(me, o), true);
			Friend("FRIEND_RECEIVE_GIFT", (me, o) => ReceiveGift(me, o), true);
			All("FRIEND_SEND_ALL_GIFT", me => me.Friends, SendGift);
			All("FRIEND_RECEIVE_ALL_GIFT", me => me.GiftsToReceive, ReceiveGift);
			All("FRIEND_ACCEPT_ALL_REQUEST", me => me.FriendRequests, Befriend);
			All("FRIEND_DELETE_ALL_REQUEST", me => me.FriendRequests, (me, o) => { me.FriendRequests.Remove(o.Id); return null; });

			Lobby.Handlers["GET_OTHER_USER_INFO"] = (s, p) =>
			{
				var o = State.FindPlayer(p.GetInt("UserID"));
				if (o == null) { s.Error("GET_OTHER_USER_INFO", "ID_SERVICE_GET_INFO_ERROR"); return; }
				s.Send("GET_OTHER_USER_INFO", OtherInfo(s.Player, o));
			};
			Lobby.Handlers["USER_SEND_GIFT"] = (s, p) =>
			{
				var me = s.Player;
				var o = State.FindPlayer(p.GetInt("UserID"));
				var gift = State.CharmGifts.FirstOrDefault(g => g.ItemId == p.GetInt("ItemID"));
				if (o == null || o == me || gift == null) { s.Error("USER_SEND_GIFT", "ID_SERVICE_GET_INFO_ERROR"); return; }
				var item = me.Items.FirstOrDefault(i => i.Group == 1 && i.ShopId == gift.ItemId && i.Quantity > 0);
				var res = new SFSObject();
				var changed = new List<Item>();
				if (item != null) GiveMailShopItem(me, 1, item.ShopId, -1, res, changed);
				else if (me.Gem >= gift.Gem) GiveMailShopItem(me, 4, 0, -gift.Gem, res, changed);
				else { s.Error("USER_SEND_GIFT", "ID_GUI_GEM_NOT_ENOUGH"); return; }
				o.Charm += gift.Charm;
				PushMailShopChanges(s, res, changed);
				PushBattleResources(me);   // the gift is sent from a battle seat, which shows its own gems
				var reply = OtherInfo(me, o);
				reply.PutLong("charm_add", gift.Charm);
				s.Send("USER_SEND_GIFT", reply);
				Session from = Battle.FindPlayer(me.Id), to = Battle.FindPlayer(o.Id);
				var room = from == null ? null : RoomOf(from);
				if (room != null && to != null && room.Users.Contains(to))
					foreach (var u in room.Users.Where(u => u.Ready)) u.Send("SEND_GIFT_EFFECT", Sfs.Obj("ec", 0, "shop_id", gift.ItemId, "from", BattleStation(from), "to", BattleStation(to)));
			};
			Battle.Handlers["USER_CHAT"] = (s, p) =>
			{
				int id = p.GetInt("id");
				var push = Sfs.Obj("ec", 0, "id", id, "UserID", s.Player.Id, "StationID", BattleStation(s));
				var room = RoomOf(s);
				if (room == null) s.Send("USER_CHAT", push);
				else foreach (var u in room.Users.Where(u => u.Ready)) u.Send("USER_CHAT", push);
			};
			// the lucky spin of a finished in-battle quest: one drop from the room's random, paid once; the quest starts over (shown at the next catch)
			Battle.Handlers["LUCKY_MATCH_SPIN"] = (s, p) =>
			{
				var pl = s.Player;
				var q = State.BattleQuests.FirstOrDefault(x => x.Id == p.GetInt("ID"));
				var room = RoomOf(s);
				if (q == null || room == null || q.Drops.Count == 0) { s.Error("LUCKY_MATCH_SPIN", "ID_SERVICE_GET_INFO_ERROR"); return; }
				if (pl.BattleQuestProgress.GetValueOrDefault(q.Id) < q.Quantity) { s.Error("LUCKY_MATCH_SPIN", "ID_GUI_QUEST_NOT_FINISHED"); return; }
				var drop = q.Drops[room.Random.Next(q.Drops.Count)];
				pl.BattleQuestProgress[q.Id] = 0;
				pl.Gold += drop.Gold;
				s.Send("LUCKY_MATCH_SPIN", Sfs.Obj("ec", 0, "ID", q.Id, "idSuiteDropRate", drop.Id, "Gold", pl.Gold));
				PushBattleResources(pl);
			};

			Lobby.Handlers["GET_LIST_LIFE_QUEST"] = (s, p) =>
				s.Send("GET_LIST_LIFE_QUEST", Sfs.Obj("ec", 0, "items", ActiveQuests(s.Player, State.LifeQuests, s.Player.QuestsReceived).Select(q => QuestObj(s.Player, q, s.Player.QuestsReceived))));
			Lobby.Handlers["RECEIVE_LIFE_QUEST_REWAWRD"] = (s, p) => Claim(s, "RECEIVE_LIFE_QUEST_REWAWRD", State.LifeQuests, s.Player.QuestsReceived, p.GetInt("id"));
			Lobby.Handlers["GET_LIST_ACHIEVEMENT"] = (s, p) => s.Send("GET_LIST_ACHIEVEMENT", Sfs.Obj("ec", 0,
				"items", ActiveQuests(s.Player, State.Achievements, s.Player.AchievementsReceived).Select(q => QuestObj(s.Player, q, s.Player.AchievementsReceived)),
				"ids", s.Player.AchievementsReceived.ToList()));
			Lobby.Handlers["RECEIVE_ACHIEVEMENT_REWAWRD"] = (s, p) => Claim(s, "RECEIVE_ACHIEVEMENT_REWAWRD", State.Achievements, s.Player.AchievementsReceived, p.GetInt("uaId"));
			Lobby.Handlers["CHANGE_ACHIEVEMENT_TITLE"] = (s, p) =>
			{
				if (!s.Player.AchievementsReceived.Contains(p.GetInt("id"))) { s.Error("CHANGE_ACHIEVEMENT_TITLE", "ID_GUI_ACHIEVEMENT_NOT_RECEIVED"); return; }
				s.Player.AchievementTitle = p.GetInt("id");
				s.Send("CHANGE_ACHIEVEMENT_TITLE", Sfs.Obj("ec", 0, "id", s.Player.AchievementTitle));
			};
			Lobby.Handlers["USER_INFO_FULL_VIEW_NOTIFY"] = (s, p) => s.Send("USER_INFO_FULL_VIEW_NOTIFY", Sfs.Obj("ec", 0,
				"quest", Claimable(s.Player, State.LifeQuests, s.Player.QuestsReceived) ? 1 : 0,
				"achievement", Claimable(s.Player, State.Achievements, s.Player.AchievementsReceived) ? 1 : 0));
		}

		SFSObject BattleQuestsOf(Player pl)
		{
			return Sfs.Obj("ec", 0, "items", State.BattleQuests.Select(q => Sfs.Obj("ID", q.Id, "group_id", q.GroupId, "quest_target", q.Target,
				"current_quantity", Math.Min(q.Quantity, pl.BattleQuestProgress.GetValueOrDefault(q.Id)), "quest_quantity", q.Quantity, "suite_drop_rate", q.SuiteDropRate)));
		}

		// Battle.cs: a player took a seat (their in-battle quests) / caught a fish of `kind`, having been at `level` before.
		void BattleQuestsOnSeat(Session s) { if (State.BattleQuests.Count > 0) s.Send("BATTLE_USER_QUEST", BattleQuestsOf(s.Player)); }

		void BattleCaught(Player pl, int kind, int level)
		{
			var s = Battle.FindPlayer(pl.Id);
			var done = false;
			foreach (var q in State.BattleQuests.Where(x => x.Target == kind && pl.BattleQuestProgress.GetValueOrDefault(x.Id) < x.Quantity))
				done |= (pl.BattleQuestProgress[q.Id] = pl.BattleQuestProgress.GetValueOrDefault(q.Id) + 1) == q.Quantity;
			var room = s == null ? null : RoomOf(s);
			if (room == null) return;
			if (State.BattleQuests.Any(x => x.Target == kind)) s.Send("BATTLE_USER_QUEST", BattleQuestsOf(pl));
			if (done) s.Send("NOTIFY_USER_FINISH_QUEST", Sfs.Obj("ec", 0, "StationID", room.StationOf(s)));
			if (pl.Level <= level || State.LevelUpRewards.Count == 0) return;
			var rewards = Enumerable.Range(level + 1, pl.Level - level).Select(l => new { l, r = State.LevelUpRewards[Math.Min(l - 2, State.LevelUpRewards.Count - 1)] }).ToList();
			pl.Gold += rewards.Sum(x => x.r.Gold);
			s.Send("LEVEL_UP_REWARD", Sfs.Obj("ec", 0, "StationID", room.StationOf(s), "reward", rewards.Select(x => Sfs.Obj("Level", x.l, "suite_common_id", x.r.SuiteCommon))));
		}

		public const int InviteFriends = 6;   // Constants.Achievement.InviteFriends

		// Counts a player's action for the quests (Player.QuestProgress, e.g. fish caught in battle) or achievements of its type.
		public void AddProgress(Dictionary<int, int> progress, int type, int count)
		{
			lock (Sync) progress[type] = progress.GetValueOrDefault(type) + count;
		}

		int Progress(Player p, Quest q) { return (State.Achievements.Contains(q) ? p.AchievementProgress : p.QuestProgress).GetValueOrDefault(q.Type); }

		// A friend command with {id}: act returns null on success or the error key; withGift answers {quantity, name}.
		void Friend(string cmd, Func<Player, Player, string> act, bool withGift = false)
		{
			Lobby.Handlers[cmd] = (s, p) =>
			{
				var o = State.FindPlayer(p.GetInt("id"));
				var es = o == null ? "ID_SERVICE_GET_INFO_ERROR" : act(s.Player, o);
				if (es != null) { s.Error(cmd, es); return; }
				s.Send(cmd, withGift ? Sfs.Obj("ec", 0, "quantity", State.FriendGiftGold, "name", "GOLD") : Sfs.Obj("ec", 0));
			};
		}

		// A friend command over a whole list; answers how many succeeded.
		void All(string cmd, Func<Player, List<int>> list, Func<Player, Player, string> act)
		{
			Lobby.Handlers[cmd] = (s, p) =>
			{
				int done = 0;
				foreach (var id in list(s.Player).ToList())
				{
					var o = State.FindPlayer(id);
					if (o != null && act(s.Player, o) == null) done++;
				}
				s.Send(cmd, Sfs.Obj("ec", 0, "quantity", done * (cmd.Contains("GIFT") ? State.FriendGiftGold : 1), "name", "GOLD"));
			};
		}

		string Befriend(Player me, Player o)
		{
			if (me.Friends.Count >= State.MaxFriend || o.Friends.Count >= State.MaxFriend) return "ID_GUI_FRIEND_FULL";
			me.FriendRequests.Remove(o.Id); o.FriendRequests.Remove(me.Id);
			if (!me.Friends.Contains(o.Id)) { me.Friends.Add(o.Id); AddProgress(me.AchievementProgress, InviteFriends, 1); }
			if (!o.Friends.Contains(me.Id)) { o.Friends.Add(me.Id); AddProgress(o.AchievementProgress, InviteFriends, 1); }
			return null;
		}

		string SendGift(Player me, Player o)
		{
			if (!me.Friends.Contains(o.Id)) return "ID_GUI_FRIEND_NOT_FRIEND";
			if (me.GiftsSent.Contains(o.Id)) return "ID_GUI_FRIEND_GIFT_SENT";
			me.GiftsSent.Add(o.Id);
			o.GiftsToReceive.Add(me.Id);
			return null;
		}

		string ReceiveGift(Player me, Player o)
		{
			if (!me.GiftsToReceive.Remove(o.Id)) return "ID_GUI_FRIEND_NO_GIFT";
			me.Gold += State.FriendGiftGold;
			PushResources(me);
			return null;
		}

		bool Online(int id) { return Lobby.FindPlayer(id) != null || Chat.FindPlayer(id) != null; }

		IEnumerable<Player> Strangers(Player me)
		{
			return State.Players.Where(x => x != me && !me.Friends.Contains(x.Id) && !me.FriendRequests.Contains(x.Id) && !x.FriendRequests.Contains(me.Id));
		}

		SFSObject FriendList(Player me)
		{
			return Sfs.Obj("ec", 0, "maxFriend", State.MaxFriend, "max_chat_tab", State.MaxChatTab,
				"list_user_friend", Cells(me, me.Friends), "list_friend_request", Cells(me, me.FriendRequests));
		}

		// Each: PlayerBaseInfo keys + isOnline, is_have_reward (a gift waits), can_send_reward (none sent today).
		SFSArray Cells(Player me, IEnumerable<int> ids)
		{
			return Sfs.Arr(ids.Select(State.FindPlayer).Where(x => x != null).Select(x =>
			{
				var o = PlayerBase(x);
				o.PutInt("isOnline", Online(x.Id) ? 1 : 0);
				o.PutInt("is_have_reward", me.GiftsToReceive.Contains(x.Id) ? 1 : 0);
				o.PutInt("can_send_reward", me.Friends.Contains(x.Id) && !me.GiftsSent.Contains(x.Id) ? 1 : 0);
				return o;
			}));
		}

		SFSObject OtherInfo(Player me, Player o)
		{
			int status = me.Friends.Contains(o.Id) ? 3 : me.FriendRequests.Contains(o.Id) ? 2 : o.FriendRequests.Contains(me.Id) ? 1 : 0;
			return Sfs.Obj("ec", 0, "UserID", o.Id, "nick", o.Nick, "charm", o.Charm, "Level", o.Level, "vip_level", o.Vip,
				"avatar", o.Avatar ?? "", "avatar_border", o.AvatarBorder, "achievement_title_id", o.AchievementTitle, "friend_status", status,
				"list_charm_gift", State.CharmGifts.Select(g => Sfs.Obj("id", g.Id, "ItemID", g.ItemId, "gem", g.Gem)));
		}

		// The step of each chain the player is at: the first not received (chains start at quests no other quest leads to).
		static IEnumerable<Quest> ActiveQuests(Player p, List<Quest> all, List<int> received)
		{
			foreach (var first in all.Where(q => !all.Any(x => x.NextQuestId == q.QuestId && x.GroupId == q.GroupId)))
			{
				var q = first;
				while (q != null && received.Contains(q.Id)) q = all.FirstOrDefault(x => x.GroupId == q.GroupId && x.QuestId == q.NextQuestId && q.NextQuestId != 0);
				if (q != null) yield return q;
			}
		}

		SFSObject QuestObj(Player p, Quest q, List<int> received)
		{
			return Sfs.Obj("id", q.Id, "uaId", q.Id, "quest_id", q.QuestId, "achivement_id", q.QuestId, "group_id", q.GroupId, "type", q.Type,
				"quantity", q.Quantity, "next_quest_id", q.NextQuestId, "current", Math.Min(q.Quantity, Progress(p, q)),
				"isReceived", received.Contains(q.Id), "is_hide", 0);
		}

		bool Claimable(Player p, List<Quest> all, List<int> received)
		{
			return ActiveQuests(p, all, received).Any(q => Progress(p, q) >= q.Quantity);
		}

		// Gives a finished quest's reward once (pushed as UPDATE_USER_RESOURCE and UPDATE_INVENTORY) and answers the next step of
		// its chain (quest_id 0 when the chain is done).
		void Claim(Session s, string cmd, List<Quest> all, List<int> received, int id)
		{
			var p = s.Player;
			var q = ActiveQuests(p, all, received).FirstOrDefault(x => x.Id == id);
			if (q == null) { s.Error(cmd, "ID_GUI_QUEST_ALREADY_RECEIVED"); return; }
			if (Progress(p, q) < q.Quantity) { s.Error(cmd, "ID_GUI_QUEST_NOT_FINISHED"); return; }
			received.Add(q.Id);
			PaySuite(s, q.SuiteCommon);
			var next = all.FirstOrDefault(x => x.GroupId == q.GroupId && x.QuestId == q.NextQuestId && q.NextQuestId != 0);
			var reply = next != null ? QuestObj(p, next, received) : Sfs.Obj("quest_id", 0, "group_id", q.GroupId, "is_hide", 1);
			reply.PutInt("ec", 0);
			reply.PutLong("Gold", p.Gold);
			s.Send(cmd, reply);
		}
	}
}
