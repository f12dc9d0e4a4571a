// Stand-in for the game's servers (not the real server): the lobby's own features. GET_LEADERBOARD (built from the players),
// OPEN_VIP_INFO, USE_CONSUMABLE_ITEM, the seed's announcements after BROADCAST_READY (the item's effect from the seed's consumableEffects), the web VIEW_ADS gift with its daily
// limit, the UPDATE_USER_RESOURCE and BROADCAST_MSG pushes, and the feature locks and ad settings of the service config.
// The top-up packs: GET_LIST_PAYMENT_IAP_INFO lists the seed's iapPacks {gem:[...], gold:[...]}; PAYMENT_IAP {id, receipt} credits
// the pack's quantity to gems or gold once per receipt, marks the first charge (event 15) and adds the money paid to the charge
// event's progress (event 10), counted like VIP exp (money / exchange_rate).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class ItemEffect { public long Gold; public int Gem; }

	public class IapPack
	{
		public int Id, Quantity;
		public string ProductId, Unit = "VND", Asset;
		[JsonProperty("cost_original")] public int CostOriginal;
		[JsonProperty("cost_discount")] public int CostDiscount;
		[JsonProperty("is_discount")] public int IsDiscount;
		public SFSObject Row() { return Sfs.Obj("id", Id, "productId", ProductId, "cost_original", CostOriginal, "cost_discount", CostDiscount, "is_discount", IsDiscount, "unit", Unit, "asset", Asset, "quantity", Quantity); }
	}

	public class Announcement { public string Desc; public List<string> Param = new List<string>(); }

	public partial class GameState
	{
		public Dictionary<int, ItemEffect> ConsumableEffects = new Dictionary<int, ItemEffect>();
		public JArray LimitFunctions = new JArray();          // service config limit_function rows {id, key, level, vip_level, hidden_type}
		public int AdDailyLimit = 3, AdCountDown = 1;
		public long AdGiftGold = 1000;
		public float VipExchangeRate = 1000;                  // money per VIP exp point (OPEN_VIP_INFO exchange_rate)
		public List<Announcement> Announcements = new List<Announcement>();   // system broadcasts each player gets once ready
		public List<IapPack> IapGemPacks = new List<IapPack>(), IapGoldPacks = new List<IapPack>();
		[JsonIgnore] public HashSet<string> IapReceipts = new HashSet<string>();   // receipts already credited
	}

	public partial class Server
	{
		partial void LobbyServiceConfig(JObject c);

		partial void InitLobbyFeatures()
		{
			// After the lobby's own BROADCAST_READY answer, the system announcements go to the player who became ready.
			var ready = Lobby.Handlers["BROADCAST_READY"];
			Lobby.Handlers["BROADCAST_READY"] = (s, p) =>
			{
				ready(s, p);
				foreach (var a in State.Announcements) s.Send("BROADCAST_MSG", Sfs.Obj("ec", 0, "desc", a.Desc, "param", Sfs.Arr(a.Param)));
			};
			// rank_list of all players by level (then exp), value = level; myRank = the asking player's row.
			Lobby.Handlers["GET_LEADERBOARD"] = (s, p) =>
			{
				int type = p.ContainsKey("type") ? p.GetInt("type") : 0;
				if (s.Player == null || type != 0) { s.Error("GET_LEADERBOARD", "ID_SERVICE_GET_INFO_ERROR"); return; }
				var ranked = State.Players.OrderByDescending(x => x.Level).ThenByDescending(x => x.Exp).ThenBy(x => x.Id).ToList();
				Func<Player, SFSObject> row = x =>
				{
					var o = PlayerBase(x);
					o.PutInt("rank", ranked.IndexOf(x) + 1); o.PutInt("value", x.Level); o.PutInt("Type", type);
					return o;
				};
				s.Send("GET_LEADERBOARD", Sfs.Obj("ec", 0, "rank_list", ranked.Take(50).Select(row), "myRank", row(s.Player)));
			};
			Lobby.Handlers["OPEN_VIP_INFO"] = (s, p) =>
			{
				var pl = s.Player;
				if (pl == null) { s.Error("OPEN_VIP_INFO", "ID_SERVICE_GET_INFO_ERROR"); return; }
				s.Send("OPEN_VIP_INFO", Sfs.Obj("ec", 0, "require_for_next_level", Math.Max(0, State.VipTotalExp(pl.Vip) - pl.VipExp), "exchange_rate", State.VipExchangeRate));
			};
			// Uses quantity consumables: the item count goes down (UPDATE_INVENTORY delta), its effect is added (UPDATE_USER_RESOURCE).
			Lobby.Handlers["USE_CONSUMABLE_ITEM"] = (s, p) =>
			{
				var pl = s.Player;
				int id = p.GetInt("id"), quantity = p.ContainsKey("quantity") ? p.GetInt("quantity") : 1;
				var item = pl == null ? null : pl.Items.FirstOrDefault(i => i.Id == id && i.Group == 1);
				ItemEffect effect;
				if (item == null || quantity <= 0 || item.Quantity < quantity) { s.Error("USE_CONSUMABLE_ITEM", "ID_MESSAGE_NOT_ENOUGH_ITEM"); return; }
				if (!State.ConsumableEffects.TryGetValue(item.ShopId, out effect)) { s.Error("USE_CONSUMABLE_ITEM", "ID_SERVICE_GET_INFO_ERROR"); return; }
				item.Quantity -= quantity;
				pl.Gold += effect.Gold * quantity;
				pl.Gem += effect.Gem * quantity;
				var delta = ItemObj(item); delta.PutInt("quantity", -quantity);
				s.Send("USE_CONSUMABLE_ITEM", Sfs.Obj("ec", 0, "id", id, "quantity", item.Quantity));
				s.Send("UPDATE_INVENTORY", Sfs.Obj("ec", 0, "consumable_data", new[] { delta }));
				PushResources(pl);
			};
			Lobby.Handlers["GET_LIST_PAYMENT_IAP_INFO"] = (s, p) =>
			{
				if (s.Player == null) { s.Error("GET_LIST_PAYMENT_IAP_INFO", "ID_SERVICE_GET_INFO_ERROR"); return; }
				s.Send("GET_LIST_PAYMENT_IAP_INFO", Sfs.Obj("ec", 0, "gem", State.IapGemPacks.Select(x => x.Row()), "gold", State.IapGoldPacks.Select(x => x.Row())));
			};
			Lobby.Handlers["PAYMENT_IAP"] = (s, p) =>
			{
				var pl = s.Player;
				int id = p.ContainsKey("id") ? p.GetInt("id") : 0;
				string receipt = p.ContainsKey("receipt") ? p.GetUtfString("receipt") : null;
				var gem = State.IapGemPacks.FirstOrDefault(x => x.Id == id);
				var gold = State.IapGoldPacks.FirstOrDefault(x => x.Id == id);
				if (pl == null || (gem == null && gold == null) || string.IsNullOrEmpty(receipt) || !State.IapReceipts.Add(receipt)) { s.Error("PAYMENT_IAP", "ID_MESSAGE_PURCHASE_FAILED"); return; }
				if (gem != null) pl.Gem += gem.Quantity; else pl.Gold += gold.Quantity;
				var pack = gem ?? gold;
				pl.FirstCharged = true;
				pl.EventProgress[10] = pl.EventProgress.GetValueOrDefault(10) + (long)((pack.IsDiscount == 1 ? pack.CostDiscount : pack.CostOriginal) / State.VipExchangeRate);
				s.Send("PAYMENT_IAP", Sfs.Obj("ec", 0, "id", id, "quantity", pack.Quantity));
				PushResources(pl);
			};
			WebHandlers["VIEW_ADS"] = q =>
			{
				var token = Str(q, "webServiceToken");
				var a = string.IsNullOrEmpty(token) ? null : State.Accounts.FirstOrDefault(x => x.Token == token);
				if (a == null || a.Player == null || Int(q, "serverId") != State.ServerId) return WebError("ID_SERVICE_GET_INFO_ERROR");
				if (a.AdViewsToday >= State.AdDailyLimit) return WebError("ID_GUI_ADS_LIMIT");
				a.AdViewsToday++;
				a.Player.Gold += State.AdGiftGold;
				PushResources(a.Player);
				return new JObject { ["gold"] = State.AdGiftGold, ["totalAdViewToday"] = a.AdViewsToday };
			};
		}

		partial void LobbyServiceConfig(JObject c)
		{
			c["limit_function"] = State.LimitFunctions.DeepClone();
			c["adCountDown"] = State.AdCountDown;
			c["totalAdViewToday"] = State.AdDailyLimit;
		}

		// UPDATE_USER_RESOURCE with the player's current resources, level and VIP; false when the player is not in the lobby.
		public bool PushResources(Player p)
		{
			lock (Sync)
			{
				var s = Lobby.FindPlayer(p.Id);
				if (s != null) s.Send("UPDATE_USER_RESOURCE", Sfs.Obj("ec", 0, "Gold", p.Gold, "gem", p.Gem, "medal", p.Medal, "ticket", p.Ticket, "charm", p.Charm,
					"Level", p.Level, "Exp", p.Exp, "level_total_exp", State.LevelTotalExp(p.Level),
					"vip_exp", p.VipExp, "vip_level", p.Vip, "vip_level_total_exp", State.VipTotalExp(p.Vip)));
				return s != null;
			}
		}

		// BROADCAST_MSG {desc: localisation key, param: its tokens} to every player in the lobby that sent BROADCAST_READY.
		public int Broadcast(string desc, params string[] param)
		{
			lock (Sync)
			{
				var ready = Lobby.Users.Where(u => u.Ready).ToList();
				foreach (var u in ready) u.Send("BROADCAST_MSG", Sfs.Obj("ec", 0, "desc", desc, "param", Sfs.Arr(param)));
				return ready.Count;
			}
		}
	}
}
