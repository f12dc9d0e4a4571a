// Stand-in for the game's servers (not the real server): the lobby ("feature") zone. After login it pushes CREATE_CHARACTER
// (account without a character) or GET_USER_INFO; handles CREATE_CHARACTER, GET_TIME_SERVER, BROADCAST_READY, GET_ALL_NOTIFY_DATA.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public partial class Server
	{
		static readonly Random random = new Random();

		void InitLobby()
		{
			Lobby.OnLogin = s =>
			{
				if (s.Player == null) s.Send("CREATE_CHARACTER", Sfs.Obj("ec", 0));
				else PushUserInfo(s);
			};
			// The client answers the CREATE_CHARACTER push with {serverId, username, nick (AccountInfo.Nick), wId (account uid)}.
			// Success is the GET_USER_INFO push (a CREATE_CHARACTER reply with ec 0 would make the client ask again).
			Lobby.Handlers["CREATE_CHARACTER"] = (s, p) =>
			{
				if (s.Player != null) { PushUserInfo(s); return; }
				if ((p.ContainsKey("wId") && p.GetInt("wId") != s.Account.Uid) || (p.ContainsKey("username") && !string.Equals(p.GetUtfString("username"), s.Name, StringComparison.OrdinalIgnoreCase)))
				{ s.Error("CREATE_CHARACTER", "ID_SERVICE_GET_INFO_ERROR"); return; }
				var nick = (p.GetUtfString("nick") ?? "").Trim();
				if (nick.Length == 0) nick = string.IsNullOrEmpty(s.Account.Nick) ? s.Name : s.Account.Nick;
				State.CreatePlayer(s.Account, State.UniqueNick(nick));
				PushUserInfo(s);
			};
			Lobby.Handlers["GET_TIME_SERVER"] = (s, p) => s.Send("GET_TIME_SERVER", Sfs.Obj("ec", 0, "time_server", NowMs()));
			Lobby.Handlers["BROADCAST_READY"] = (s, p) =>
			{
				s.Ready = true;
				s.Send("BROADCAST_READY", Sfs.Obj("ec", 0));
				if (s.Player != null) s.Send("GET_ALL_NOTIFY_DATA", NotifyData(s.Player));
			};
			Lobby.Handlers["GET_ALL_NOTIFY_DATA"] = (s, p) => { if (s.Player != null) s.Send("GET_ALL_NOTIFY_DATA", NotifyData(s.Player)); };
		}

		// GET_USER_INFO push: new secret keys for this lobby login, then time_server, playerBase and inventory.
		public void PushUserInfo(Session s)
		{
			lock (Sync)
			{
				var p = s.Player;
				p.Keys = new[] { NewKey(), NewKey(), NewKey() };
				s.Send("GET_USER_INFO", Sfs.Obj("ec", 0, "time_server", NowMs(), "playerBase", PlayerBase(p, true), "inventory", Inventory(p)));
			}
		}

		// Pushes the notify badges again (after state that feeds them changed); false when the player is not in the lobby.
		public bool PushNotifyData(Player p)
		{
			lock (Sync)
			{
				var s = Lobby.FindPlayer(p.Id);
				if (s != null) s.Send("GET_ALL_NOTIFY_DATA", NotifyData(p));
				return s != null;
			}
		}

		static string NewKey() { lock (random) return random.Next().ToString("x8"); }

		// The keys PlayerBaseInfo.Parse reads. withKeys: the player's own secret keys (only in their own GET_USER_INFO).
		public SFSObject PlayerBase(Player p, bool withKeys = false)
		{
			long now = NowMs();
			var o = Sfs.Obj(
				"nick", p.Nick, "sfsName", p.SfsName, "UserID", p.Id,
				"Level", p.Level, "Exp", p.Exp, "level_total_exp", State.LevelTotalExp(p.Level),
				"vip_level", p.Vip, "vip_exp", p.VipExp, "vip_level_total_exp", State.VipTotalExp(p.Vip),
				"Gold", p.Gold, "gem", p.Gem, "medal", p.Medal, "ticket", p.Ticket, "charm", p.Charm,
				"avatar", p.Avatar ?? "", "avatar_border", p.AvatarBorder, "achievement_title_id", p.AchievementTitle,
				"active_gun_group", p.ActiveGunGroup, "active_gun", p.ActiveGun, "active_wing", p.ActiveWing, "active_frame", p.ActiveFrame,
				"gun_group", p.GunGroups.ToArray(), "gun_list", Equips(p.Guns, now), "wing_list", Equips(p.Wings, now),
				"frame", p.Frames.ToArray(), "border", p.Borders.ToArray());
			if (withKeys) { o.PutUtfString("key1", p.Keys[0]); o.PutUtfString("key2", p.Keys[1]); o.PutUtfString("key3", p.Keys[2]); }
			return o;
		}

		// {id, exp_value}: exp_value = seconds left on a rented item, 0 = owned for good; run-out items are left out.
		static SFSArray Equips(List<Equip> list, long now)
		{
			return Sfs.Arr(list.Where(e => e.ExpireAt == 0 || e.ExpireAt > now)
				.Select(e => Sfs.Obj("id", e.Id, "exp_value", e.ExpireAt == 0 ? 0 : (int)Math.Ceiling((e.ExpireAt - now) / 1000.0))));
		}

		public static SFSObject Inventory(Player p)
		{
			Func<int, SFSArray> group = g => Sfs.Arr(p.Items.Where(i => i.Group == g && i.Quantity > 0).Select(i => ItemObj(i)));
			return Sfs.Obj("consumable_data", group(1), "skill_data", group(2));
		}

		public static SFSObject ItemObj(Item i)
		{
			var o = Sfs.Obj("id", i.Id, "shop_id", i.ShopId, "itemGroupType", i.Group, "quantity", i.Quantity, "sub_type", i.SubType);
			if (!string.IsNullOrEmpty(i.LocId)) o.PutUtfString("loc_id", i.LocId);
			return o;
		}

		// notify_list[{type, id, tournament_type}] from the player's Notifies (later handlers add and remove entries).
		public static SFSObject NotifyData(Player p)
		{
			return Sfs.Obj("ec", 0, "notify_list", p.Notifies.Select(n => Sfs.Obj("type", n.Type, "id", n.Id, "tournament_type", n.TournamentType)));
		}
	}
}
