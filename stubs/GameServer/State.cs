// Stand-in for the game's servers (not the real server): the in-memory state (accounts, players), seeded from seed.json,
// and the client's text cipher. Every reply is computed from this state; guard it with Server.Sync (Server.Locked does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace GameServer
{
	public static class UserType { public const int Normal = 0, Facebook = 1, Trial = 2, Sdk = 3; }

	public static class NotifyType
	{
		public const int Normal = 0, ChallengeRegSuccess = 1, ChallengeNotReg = 2, SoftMaintein = 3, HardMaintein = 4, HightOffline = 5,
			Fireball = 6, DailyReward = 7, FiveStar = 8, Bounty = 9, Quest = 10, Mail = 11, Event = 12, Friend = 13, Challenge = 14, Tournament = 15, PK = 16;
	}

	public partial class Account
	{
		public int Uid;
		public string Username, Password, Nick, Email, Phone, Cmnd, FbId, DeviceId;
		public int Type;
		public bool GotGiftUpdateInfo;
		public int AdViewsToday;
		public Player Player;
		[JsonIgnore] public string Token;
		[JsonIgnore] public string GameOS;
		[JsonIgnore] public long LastLoginMs;
	}

	// One character on the game server. Later handlers (mail, shop, events, battle) add their fields here.
	public partial class Player
	{
		public int Id;
		public string SfsName, Nick;
		public int Level = 1, Exp, Vip, VipExp;
		public long Gold;
		public int Gem, Medal, Ticket, Charm;
		public string Avatar = "1";
		public int AvatarBorder, AchievementTitle;
		public int ActiveGunGroup = 1, ActiveGun = 1, ActiveWing, ActiveFrame;
		public List<int> GunGroups = new List<int>(), Frames = new List<int>(), Borders = new List<int>();
		public List<Equip> Guns = new List<Equip>(), Wings = new List<Equip>();
		public List<Item> Items = new List<Item>();
		public List<Notify> Notifies = new List<Notify>();
		[JsonIgnore] public string[] Keys;
		[JsonIgnore] public long LastLoginGameMs;
	}

	// ExpireAt: unix ms when a rented gun/wing runs out, 0 = owned for good; ExpireSeconds (seed): rented until that long after the next login.
	public class Equip { public int Id, ExpireSeconds; public long ExpireAt; }

	// Group = EnumItemType (1 consumable, 2 skill item).
	public class Item { public int Id, ShopId, Group = 1, Quantity, SubType; public string LocId; }

	public class Notify { public int Type, Id, TournamentType; }

	public class PushRegistration { public int Uid; public string NotifyId, PushToken; }

	public partial class GameState
	{
		public int ServerId = 1;
		public string ServerName = "BC 1", ServerCode = "bc1";
		public List<int> LevelExp = new List<int> { 1000 }, VipExp = new List<int> { 100 };
		public Player NewPlayer = new Player();
		public Dictionary<string, string> FacebookTokens = new Dictionary<string, string>();
		public List<Account> Accounts = new List<Account>();
		[JsonIgnore] public Dictionary<string, long> FirstOpens = new Dictionary<string, long>();
		[JsonIgnore] public Dictionary<string, PushRegistration> PushRegistrations = new Dictionary<string, PushRegistration>();

		static readonly JsonSerializerSettings Replace = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

		public static GameState Load(string path)
		{
			var s = JsonConvert.DeserializeObject<GameState>(File.ReadAllText(path), Replace);
			foreach (var a in s.Accounts)
				if (a.Player != null) { a.Player.Id = a.Uid; a.Player.SfsName = a.Username; }
			return s;
		}

		public Account FindAccount(string username) { return Accounts.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase)); }
		public Account FindAccount(int uid) { return Accounts.FirstOrDefault(a => a.Uid == uid); }
		public Player FindPlayer(int id) { var a = FindAccount(id); return a == null ? null : a.Player; }
		public IEnumerable<Player> Players { get { return Accounts.Where(a => a.Player != null).Select(a => a.Player); } }

		public Account AddAccount(int type, string username, string nick)
		{
			var a = new Account { Uid = Accounts.Count == 0 ? 1001 : Accounts.Max(x => x.Uid) + 1, Type = type, Nick = nick };
			a.Username = username ?? "guest" + a.Uid;
			if (a.Nick == null) a.Nick = "Guest" + a.Uid;
			Accounts.Add(a);
			return a;
		}

		// A new character: a copy of the seed's "newPlayer" template.
		public Player CreatePlayer(Account a, string nick)
		{
			var p = JsonConvert.DeserializeObject<Player>(JsonConvert.SerializeObject(NewPlayer), Replace);
			p.Id = a.Uid; p.SfsName = a.Username; p.Nick = nick;
			return a.Player = p;
		}

		public string UniqueNick(string nick)
		{
			var name = nick;
			for (int i = 2; Players.Any(p => string.Equals(p.Nick, name, StringComparison.OrdinalIgnoreCase)); i++) name = nick + i;
			return name;
		}

		// Exp needed to finish the given level (the last table row repeats past the end).
		public int LevelTotalExp(int level) { return Row(LevelExp, level - 1); }
		public int VipTotalExp(int vip) { return Row(VipExp, vip); }
		static int Row(List<int> table, int i) { return table.Count == 0 ? 1 : table[Math.Max(0, Math.Min(i, table.Count - 1))]; }
	}

	// Mirrors the client's Utils.SimpleEncryptDecrypt (src/Studio/Utils.cs): XOR with "BCStudio", then base64.
	public static class Cipher
	{
		const string Key = "BCStudio";
		static byte[] Xor(byte[] d) { for (int i = 0; i < d.Length; i++) d[i] ^= (byte)Key[i % Key.Length]; return d; }
		public static string Encrypt(string text) { return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text))); }
		public static string Decrypt(string text) { return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text.Trim()))); }
		// The client's HasEncrypt: text that does not start with '{' or '['.
		public static bool IsEncrypted(string text) { text = (text ?? "").Trim(); return text.Length > 0 && text[0] != '{' && text[0] != '['; }
	}
}
