// Stand-in for the game's servers (not the real server): skins in the lobby zone. BUY_GUNGROUP/BUY_GUN/BUY_WING/BUY_FRAME/BUY_BORDER
// take the price (and check the VIP level) from the gun config the client reads (Resources/Config/Global/gun_config.json);
// CHANGE_GUN_GROUP/CHANGE_GUN/CHANGE_WING/CHANGE_FRAME/CHANGE_BORDER equip only what the player owns (a rented gun/wing until it runs out).
// Replies: {ec 0, id} or {ec, es} (the client shows es through LanguageManager); a purchase pushes UPDATE_USER_RESOURCE.
// Buying a gun group also gives its first gun (as the client's BuyGunGroupSuccess has it). Battle zone and challenge: CHANGE_WING;
// a rented gun/wing in use running out in battle: ITEM_EXP_VALUE_NOTIFY.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		// kind -> id -> (price, currency 1 gold / 2 gem, required VIP level)
		public readonly Dictionary<string, Dictionary<int, (long price, int currency, int vip)>> SkinPrices = new Dictionary<string, Dictionary<int, (long, int, int)>>();

		Dictionary<int, int> gunGroupOfGun = new Dictionary<int, int>();
		int defaultGun;
		System.Threading.Timer skinClock;
		bool skinSeenRunning;

		partial void InitSkins()
		{
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "Global", "gun_config.json");
			var items = File.Exists(file) ? JObject.Parse(File.ReadAllText(file))["items"] : new JObject();
			Action<string, string, string, string, string> table = (kind, key, id, price, currency) =>
				SkinPrices[kind] = (items[key] ?? new JArray()).ToDictionary(x => (int)x[id], x => ((long?)x[price] ?? 0, (int?)x[currency] ?? 1, (int?)x["require_vip"] ?? 0));
			gunGroupOfGun = (items["guns"] ?? new JArray()).ToDictionary(x => (int)x["id"], x => (int?)x["group_id"] ?? 0);
			defaultGun = (int?)items["gun_groups"]?.FirstOrDefault()?["gun"]?.FirstOrDefault() ?? 0;
			skinClock = new System.Threading.Timer(_ => SkinTick(), null, 200, 200);
			table("GUNGROUP", "gun_groups", "group_id", "price", "currency");
			table("GUN", "guns", "id", "gun_cost", "cost_currency");
			table("WING", "wings", "id", "price", "currency_type");
			table("FRAME", "frames", "id", "price", "currency_type");
			table("BORDER", "borders", "id", "cost", "currency_type");
			foreach (var kind in SkinPrices.Keys.ToList())
			{
				var k = kind;
				Lobby.Handlers["BUY_" + k] = (s, p) => BuySkin(s, k, p.GetInt("id"));
				Lobby.Handlers["CHANGE_" + (k == "GUNGROUP" ? "GUN_GROUP" : k)] = (s, p) => ChangeSkin(s, k, p.GetInt("id"));
			}
			Battle.Handlers["CHANGE_WING"] = (s, p) => ChangeWing(s, RoomOf(s), p.GetInt("id"));
		}

		// In a fish room (the battle zone's, a challenge's): CHANGE_WING pushed to the whole room {UserID, id}; a wing not owned is refused with the wing in use.
		void ChangeWing(Session s, BattleRoom room, int id)
		{
			if (room == null) { s.Error("CHANGE_WING", "ID_SERVICE_GET_INFO_ERROR"); return; }
			if (!OwnsSkin(s.Player, "WING", id)) { s.Send("CHANGE_WING", Sfs.Obj("ec", 1, "es", "ID_GUI_NO_WING", "UserID", s.Player.Id, "id", s.Player.ActiveWing)); return; }
			s.Player.ActiveWing = id;
			var push = Sfs.Obj("ec", 0, "UserID", s.Player.Id, "id", id);
			foreach (var u in room.Users.Where(u => u.Ready)) u.Send("CHANGE_WING", push);
		}

		bool OwnsSkin(Player p, string kind, int id)
		{
			long now = NowMs();
			switch (kind)
			{
				case "GUNGROUP": return p.GunGroups.Contains(id);
				case "GUN": return p.Guns.Any(e => e.Id == id && (e.ExpireAt == 0 || e.ExpireAt > now));
				case "WING": return p.Wings.Any(e => e.Id == id && (e.ExpireAt == 0 || e.ExpireAt > now));
				case "FRAME": return p.Frames.Contains(id);
				default: return p.Borders.Contains(id);
			}
		}

		void BuySkin(Session s, string kind, int id)
		{
			var cmd = "BUY_" + kind;
			var p = s.Player;
			(long price, int currency, int vip) cost;
			if (p == null || !SkinPrices[kind].TryGetValue(id, out cost)) { s.Error(cmd, "ID_SERVICE_ITEM_NOT_FOUND"); return; }
			if (OwnsSkin(p, kind, id)) { s.Error(cmd, "ID_SERVICE_ITEM_OWNED", 2); return; }
			if (p.Vip < cost.vip) { s.Error(cmd, "ID_GUI_NOT_ENOUGH_VIP", 3); return; }
			if (kind == "GUN" && !p.GunGroups.Contains(GunGroupOf(id))) { s.Error(cmd, "ID_GUI_GUNGROUP_UNLOCK_GROUP_REQUIRE", 4); return; }
			if ((cost.currency == 2 ? p.Gem : p.Gold) < cost.price) { s.Error(cmd, cost.currency == 2 ? "ID_SERVICE_NOT_ENOUGH_GEM" : "ID_SERVICE_NOT_ENOUGH_GOLD", 5); return; }
			if (cost.currency == 2) p.Gem -= (int)cost.price; else p.Gold -= cost.price;
			switch (kind)
			{
				case "GUNGROUP": p.GunGroups.Add(id); var first = gunGroupOfGun.Where(g => g.Value == id).Select(g => g.Key).FirstOrDefault(); if (first > 0 && !OwnsSkin(p, "GUN", first)) p.Guns.Add(new Equip { Id = first }); break;
				case "GUN": p.Guns.RemoveAll(e => e.Id == id); p.Guns.Add(new Equip { Id = id }); p.ActiveGun = id; p.ActiveGunGroup = GunGroupOf(id); break;
				case "WING": p.Wings.RemoveAll(e => e.Id == id); p.Wings.Add(new Equip { Id = id }); p.ActiveWing = id; break;
				case "FRAME": p.Frames.Add(id); p.ActiveFrame = id; break;
				default: p.Borders.Add(id); p.AvatarBorder = id; break;
			}
			s.Send(cmd, Sfs.Obj("ec", 0, "id", id));
			s.Send("UPDATE_USER_RESOURCE", Sfs.Obj("ec", 0, "Gold", p.Gold, "gem", p.Gem));
		}

		void ChangeSkin(Session s, string kind, int id)
		{
			var cmd = "CHANGE_" + (kind == "GUNGROUP" ? "GUN_GROUP" : kind);
			var p = s.Player;
			if (p == null || !OwnsSkin(p, kind, id)) { s.Error(cmd, kind == "WING" ? "ID_GUI_NO_WING" : "ID_SERVICE_ITEM_NOT_OWNED"); return; }
			switch (kind)
			{
				case "GUNGROUP": p.ActiveGunGroup = id; break;
				case "GUN": p.ActiveGun = id; p.ActiveGunGroup = GunGroupOf(id); break;
				case "WING": p.ActiveWing = id; break;
				case "FRAME": p.ActiveFrame = id; break;
				default: p.AvatarBorder = id; break;
			}
			s.Send(cmd, Sfs.Obj("ec", 0, "id", id));
		}

		// A rented gun/wing in use that runs out in a battle room: ITEM_EXP_VALUE_NOTIFY {id, type 1 gun / 2 wing, can_buy}
		// to its player, who falls back to the first group's first gun / no wing (the client's OnResetDefaultEquiment).
		void SkinTick()
		{
			if (!running) { if (skinSeenRunning) skinClock.Dispose(); return; }
			skinSeenRunning = true;
			lock (Sync)
			{
				long now = NowMs();
				foreach (var s in State.BattleRooms.SelectMany(r => r.Users).Where(u => u.Ready && u.Player != null))
				{
					var p = s.Player;
					var gun = p.Guns.FirstOrDefault(e => e.Id == p.ActiveGun && e.ExpireAt > 0 && e.ExpireAt <= now);
					if (gun != null) { p.Guns.Remove(gun); p.ActiveGun = defaultGun; p.ActiveGunGroup = GunGroupOf(defaultGun); }
					var wing = p.Wings.FirstOrDefault(e => e.Id == p.ActiveWing && e.ExpireAt > 0 && e.ExpireAt <= now);
					if (wing != null) { p.Wings.Remove(wing); p.ActiveWing = 0; }
					foreach (var (e, kind, type) in new[] { (gun, "GUN", 1), (wing, "WING", 2) }.Where(x => x.Item1 != null))
						s.Send("ITEM_EXP_VALUE_NOTIFY", Sfs.Obj("ec", 0, "id", e.Id, "type", type, "can_buy", SkinPrices[kind].TryGetValue(e.Id, out var c) && c.price > 0 ? 1 : 0));
				}
			}
		}

		int GunGroupOf(int gunId) { int g; return gunGroupOfGun.TryGetValue(gunId, out g) ? g : 0; }
	}
}
