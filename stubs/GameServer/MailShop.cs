// Stand-in for the game's servers (not the real server): the mailbox (GET_ALL_MAIL, MAIL_READ, MAIL_RECEIVE, MAIL_RECEIVE_ALL,
// MAIL_DELETE_ALL, the UPDATE_NEW_MAIL push) and the shop (BUY_SHOP_ITEM, priced from the client's own cash_shop config).
// Items and currency given or taken are pushed as UPDATE_USER_RESOURCE (new totals) and UPDATE_INVENTORY (quantity changes)
// before the reply, so a reply callback (e.g. the battle's skill-card quick-buy) reads the updated inventory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	// Status = EnumMailItemStatus (0 new, 1 read, 2 received); DelaySeconds: an incoming mail arrives that long after the mailbox is opened.
	public class Mail
	{
		public int Id, Type, Status, DelaySeconds;
		public long Date, ExpireTicks;
		public string Title, Desc;
		public List<string> TitleParams = new List<string>(), DescParams = new List<string>();
		public List<MailItem> Items = new List<MailItem>();
	}

	// Group = EnumItemType (1 consumable, 2 skill item, 3 gold, 4 gem, 5 ticket, 6 medal, 7 charm).
	public class MailItem { public int Group, ShopId, Quantity; public string Asset; }

	public partial class Player
	{
		public List<Mail> Mails = new List<Mail>(), IncomingMails = new List<Mail>();
	}

	public partial class Server
	{
		// The client's Resources/Config/Global/cash_shop.json, copied next to the build output with the game's Resources.
		public static string ShopConfigPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "Global", "cash_shop.json");
		JArray shopRows;

		partial void InitMailShop()
		{
			Lobby.Handlers["GET_ALL_MAIL"] = (s, p) =>
			{
				var pl = s.Player;
				s.Send("GET_ALL_MAIL", Sfs.Obj("ec", 0, "mails", pl.Mails.Select(MailObj)));
				pl.Notifies.RemoveAll(n => n.Type == NotifyType.Mail);
				foreach (var m in pl.IncomingMails)
				{
					var mail = m;
					System.Threading.Tasks.Task.Delay(mail.DelaySeconds * 1000).ContinueWith(_ => SendMail(pl, mail));
				}
				pl.IncomingMails.Clear();
			};
			Lobby.Handlers["MAIL_READ"] = (s, p) =>
			{
				var m = FindMail(s, p, "MAIL_READ");
				if (m == null) return;
				if (m.Status == 0) m.Status = 1;
				s.Send("MAIL_READ", Sfs.Obj("ec", 0, "id", m.Id));
			};
			Lobby.Handlers["MAIL_RECEIVE"] = (s, p) =>
			{
				var m = FindMail(s, p, "MAIL_RECEIVE");
				if (m == null) return;
				if (m.Status == 2 || m.Items.Count == 0) { s.Error("MAIL_RECEIVE", "ID_MESSAGE_MAIL_RECEIVED"); return; }
				ReceiveMails(s, "MAIL_RECEIVE", new[] { m });
			};
			Lobby.Handlers["MAIL_RECEIVE_ALL"] = (s, p) => ReceiveMails(s, "MAIL_RECEIVE_ALL", s.Player.Mails.Where(m => m.Status != 2 && m.Items.Count > 0).ToList());
			Lobby.Handlers["MAIL_DELETE_ALL"] = (s, p) =>
			{
				int n = s.Player.Mails.Count;
				s.Player.Mails.Clear();
				s.Send("MAIL_DELETE_ALL", Sfs.Obj("ec", 0, "count", n));
				s.Send("UPDATE_NEW_MAIL", Sfs.Obj("ec", 0, "mails", s.Player.Mails.Select(MailObj)));   // the open mailbox (OnUpdateNewMail) shows it emptied
			};
			Lobby.Handlers["BUY_SHOP_ITEM"] = (s, p) =>
			{
				var row = ShopRows().FirstOrDefault(r => (int)r["id"] == p.GetInt("id"));
				int quantity = p.GetInt("quantity");
				if (row == null || quantity <= 0) { s.Error("BUY_SHOP_ITEM", "ID_MESSAGE_SHOP_ITEM_NOT_FOUND"); return; }
				int unit = (int)row["curency"];
				long cost = (long)row["cost_original"] * quantity;
				var pl = s.Player;
				long have = unit == 1 ? pl.Gold : unit == 2 ? pl.Gem : unit == 3 ? pl.Ticket : unit == 4 ? pl.Medal : 0;
				if (have < cost) { s.Error("BUY_SHOP_ITEM", "ID_MESSAGE_NOT_ENOUGH_CURRENCY_" + new[] { "NONE", "GOLD", "DIAMOND", "TICKET", "MEDAL" }[unit]); return; }
				var res = new SFSObject();
				var changed = new List<Item>();
				GiveMailShopItem(pl, unit == 1 ? 3 : unit == 2 ? 4 : unit == 3 ? 5 : 6, 0, -cost, res, changed);
				GiveMailShopItem(pl, (int)row["itemGroupType"], (int)row["shop_id"], ((int?)row["quantity"] ?? 1) * quantity, res, changed);
				PushMailShopChanges(s, res, changed);
				s.Send("BUY_SHOP_ITEM", Sfs.Obj("ec", 0, "shop_id", (int)row["shop_id"]));
			};
		}

		JArray ShopRows()
		{
			if (shopRows == null) shopRows = (JArray)JObject.Parse(File.ReadAllText(ShopConfigPath))["items"];
			return shopRows;
		}

		Mail FindMail(Session s, ISFSObject p, string cmd)
		{
			var m = s.Player.Mails.FirstOrDefault(x => p.ContainsKey("id") && x.Id == p.GetInt("id"));
			if (m == null) s.Error(cmd, "ID_MESSAGE_MAIL_NOT_FOUND");
			return m;
		}

		void ReceiveMails(Session s, string cmd, IList<Mail> mails)
		{
			var res = new SFSObject();
			var changed = new List<Item>();
			foreach (var m in mails)
			{
				foreach (var i in m.Items) GiveMailShopItem(s.Player, i.Group, i.ShopId, i.Quantity, res, changed);
				m.Status = 2;
			}
			PushMailShopChanges(s, res, changed);
			s.Send(cmd, Sfs.Obj("ec", 0, "ids", mails.Select(m => m.Id).ToArray()));
		}

		// Adds (or with a negative quantity takes) a resource or an item; res gets the new resource totals, changed the item deltas.
		void GiveMailShopItem(Player p, int group, int shopId, long quantity, SFSObject res, List<Item> changed)
		{
			switch (group)
			{
				case 3: p.Gold += quantity; res.PutLong("Gold", p.Gold); break;
				case 4: p.Gem += (int)quantity; res.PutInt("gem", p.Gem); break;
				case 5: p.Ticket += (int)quantity; res.PutInt("ticket", p.Ticket); break;
				case 6: p.Medal += (int)quantity; res.PutInt("medal", p.Medal); break;
				case 7: p.Charm += (int)quantity; res.PutInt("charm", p.Charm); break;
				case 1:
				case 2:
					var item = p.Items.FirstOrDefault(i => i.Group == group && i.ShopId == shopId);
					if (item == null)
					{
						item = new Item { Id = State.Players.SelectMany(x => x.Items).Select(i => i.Id).DefaultIfEmpty(0).Max() + 1, ShopId = shopId, Group = group };
						p.Items.Add(item);
					}
					item.Quantity += (int)quantity;
					changed.Add(new Item { Id = item.Id, ShopId = shopId, Group = group, Quantity = (int)quantity, LocId = item.LocId });
					break;
			}
		}

		// Gives a suite of the seed's eventSuites (the client's suite_common row) and pushes what it changed.
		void PaySuite(Session s, int suiteId)
		{
			List<SuiteItem> suite;
			var res = new SFSObject();
			var changed = new List<Item>();
			if (State.EventSuites.TryGetValue(suiteId, out suite))
				foreach (var i in suite) GiveMailShopItem(s.Player, i.Group, i.ShopId, i.Quantity, res, changed);
			PushMailShopChanges(s, res, changed);   // the client adds UPDATE_INVENTORY's quantities as changes
		}

		static void PushMailShopChanges(Session s, SFSObject res, List<Item> changed)
		{
			if (res.Size() > 0) s.Send("UPDATE_USER_RESOURCE", res);
			if (changed.Count > 0)
				s.Send("UPDATE_INVENTORY", Sfs.Obj("consumable_data", changed.Where(i => i.Group == 1).Select(ItemObj), "skill_data", changed.Where(i => i.Group == 2).Select(ItemObj)));
		}

		// A new mail for the player: kept in the mailbox, pushed (the whole mailbox) as UPDATE_NEW_MAIL and as the mail badge.
		public void SendMail(Player p, Mail m)
		{
			lock (Sync)
			{
				m.Id = p.Mails.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
				m.Status = 0;
				p.Mails.Insert(0, m);
				if (!p.Notifies.Any(n => n.Type == NotifyType.Mail)) p.Notifies.Add(new Notify { Type = NotifyType.Mail });
				var s = Lobby.FindPlayer(p.Id);
				if (s != null) s.Send("UPDATE_NEW_MAIL", Sfs.Obj("ec", 0, "mails", p.Mails.Select(MailObj)));
				PushNotifyData(p);
			}
		}

		static SFSObject MailObj(Mail m)
		{
			if (m.Date == 0) m.Date = NowMs();
			if (m.ExpireTicks == 0) m.ExpireTicks = DateTime.UtcNow.AddDays(30).Ticks;
			return Sfs.Obj("id", m.Id, "date", m.Date, "date_expired", m.ExpireTicks, "Type", m.Type, "status", m.Status,
				"title_loc_id", m.Title ?? "", "title_loc_param", Sfs.Arr(m.TitleParams), "desc_loc_id", m.Desc ?? "", "desc_loc_param", Sfs.Arr(m.DescParams),
				"items", m.Items.Select(i => Sfs.Obj("itemGroupType", i.Group, "shop_id", i.ShopId, "quantity", i.Quantity, "asset2d", i.Asset ?? "")));
		}
	}
}
