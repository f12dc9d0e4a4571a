// Stand-in for the game's servers (not the real server): skins in the lobby zone. BUY_GUNGROUP/BUY_GUN/BUY_WING/BUY_FRAME/BUY_BORDER
// take the price (and check the VIP level) from the gun config the client reads (Resources/Config/Global/gun_config.json);
// CHANGE_GUN_GROUP/CHANGE_GUN/CHANGE_WING/CHANGE_FRAME/CHANGE_BORDER equip only what the player owns (a rented gun/wing until it runs out).
// Replies: {ec 0, id} or {ec, es, loc_param[text]}; a purchase pushes UPDATE_USER_RESOURCE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public partial class Server
	{
		// kind -> id -> (price, currency 1 gold / 2 gem, required VIP level)
		public readonly Dictionary<string, Dictionary<int, (long price, int currency, int vip)>> SkinPrices = new Dictionary<string, Dictionary<int, (long, int, int)>>();

		Dictionary<int, int> gunGroupOfGun = new Dictionary<int, int>();

		partial void InitSkins()
		{
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "Global", "gun_config.json");
			var items = File.Exists(file) ? JObject.Parse(File.ReadAllText(file))["items"] : new JObject();
			Action<string, string, string, string, string> table = (kind, key, id, price, currency) =>
				SkinPrices[kind] = (items[key] ?? new JArray()).ToDictionary(x => (int)x[id], x => ((long?)x[price] ?? 0, (int?)x[currency] ?? 1, (int?)x["require_vip"] ?? 0));
			gunGroupOfGun = (items["guns"] ?? new JArray()).ToDictionary(x => (int)x["id"], x => (int?)x["group_id"] ?? 0);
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
		}

		static void SkinError(Session s, string cmd, string es, string text, int ec = 1) { s.Send(cmd, Sfs.Obj("ec", ec, "es", es, "loc_param", new[] { text })); }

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
			if (p == null || !SkinPrices[kind].TryGetValue(id, out cost)) { SkinError(s, cmd, "ID_SERVICE_ITEM_NOT_FOUND", "Vật phẩm không tồn tại"); return; }
			if (OwnsSkin(p, kind, id)) { SkinError(s, cmd, "ID_SERVICE_ITEM_OWNED", "Bạn đã có vật phẩm này", 2); return; }
			if (p.Vip < cost.vip) { SkinError(s, cmd, "ID_GUI_NOT_ENOUGH_VIP", "Cần VIP " + cost.vip, 3); return; }
			if (kind == "GUN" && !p.GunGroups.Contains(GunGroupOf(id))) { SkinError(s, cmd, "ID_GUI_GUNGROUP_UNLOCK_GROUP_REQUIRE", "Chưa mở khóa nhóm súng", 4); return; }
			if ((cost.currency == 2 ? p.Gem : p.Gold) < cost.price) { SkinError(s, cmd, cost.currency == 2 ? "ID_SERVICE_NOT_ENOUGH_GEM" : "ID_SERVICE_NOT_ENOUGH_GOLD", cost.currency == 2 ? "Không đủ kim cương" : "Không đủ vàng", 5); return; }
			if (cost.currency == 2) p.Gem -= (int)cost.price; else p.Gold -= cost.price;
			switch (kind)
			{
				case "GUNGROUP": p.GunGroups.Add(id); break;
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
			if (p == null || !OwnsSkin(p, kind, id)) { SkinError(s, cmd, kind == "WING" ? "ID_GUI_NO_WING" : "ID_SERVICE_ITEM_NOT_OWNED", "Bạn chưa sở hữu vật phẩm này"); return; }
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

		int GunGroupOf(int gunId) { int g; return gunGroupOfGun.TryGetValue(gunId, out g) ? g : 0; }
	}
}
