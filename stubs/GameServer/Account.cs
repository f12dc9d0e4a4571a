// Stand-in for the game's servers (not the real server): the account services. Web: GET_CAPTCHA_INFO (+ its image),
// REGISTER, FORGOT_PASSWORD, CHANGE_PASSWORD, USER_USE_CODE; lobby: CHANGE_USER_NICK, CHANGE_AVATAR (also shown to the player's battle room).
// The captcha's text is the seed's "captchaText" (the image the stand-in serves carries it); gift codes are the seed's "giftCodes".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class GiftCode { public string Code; public long Gold; public int Gem; }

	public class Captcha { public string Text; public bool ImageServed; }

	public partial class GameState
	{
		public string CaptchaText = "1234";
		public List<GiftCode> GiftCodes = new List<GiftCode>();
		public List<string> AvatarIds = new List<string>();
		[JsonIgnore] public Dictionary<string, Captcha> Captchas = new Dictionary<string, Captcha>();
		[JsonIgnore] public List<string> PasswordMails = new List<string>();   // "email: username / new password", one a forgot-password mail

		public Account FindByToken(string token) { return string.IsNullOrEmpty(token) ? null : Accounts.FirstOrDefault(a => a.Token == token); }
	}

	public partial class Player
	{
		public List<string> UsedCodes = new List<string>();
	}

	public partial class Server
	{
		// The service config's game_condition_url (the terms the login screen asks to accept); null: the stand-in's own /terms.
		public string GameConditionUrl;

		partial void InitAccount()
		{
			WebHandlers["GET_CAPTCHA_INFO"] = q =>
			{
				var id = Guid.NewGuid().ToString("N").Substring(0, 8);
				State.Captchas[id] = new Captcha { Text = State.CaptchaText };
				var image = new JObject { ["CMD"] = "GET_CAPTCHA_IMAGE", ["cId"] = id };
				return new JObject { ["cId"] = id, ["url"] = WebUrl + "?param=" + WebUtility.UrlEncode(image.ToString(Formatting.None)) };
			};
			// The captcha "image" (a GET of the url above): the text to type.
			WebHandlers["GET_CAPTCHA_IMAGE"] = q =>
			{
				Captcha c;
				if (!State.Captchas.TryGetValue(Str(q, "cId") ?? "", out c)) return WebError("ID_SERVICE_CAPTCHA_WRONG");
				c.ImageServed = true;
				return new JObject { ["text"] = c.Text };
			};
			WebHandlers["REGISTER"] = WebRegister;
			WebHandlers["FORGOT_PASSWORD"] = q =>
			{
				string user = Str(q, "username"), email = Str(q, "email");
				if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(email)) return WebError("ID_SERVICE_LOGIN_MISSING_DATA");
				var a = State.FindAccount(user);
				if (a == null || a.Type != UserType.Normal) return WebError("ID_SERVICE_LOGIN_ACCOUNT_NOT_EXIST", 2);
				if (!string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)) return WebError("ID_SERVICE_FORGOT_PASSWORD_WRONG_EMAIL", 3);
				lock (random) a.Password = random.Next(100000, 1000000).ToString();
				State.PasswordMails.Add(a.Email + ": " + a.Username + " / " + a.Password);
				return new JObject();
			};
			WebHandlers["CHANGE_PASSWORD"] = q =>
			{
				var a = State.FindByToken(Str(q, "webServiceToken"));
				if (a == null) return WebError("ID_SERVICE_GET_INFO_ERROR");
				if (a.Password != Str(q, "password")) return WebError("ID_SERVICE_CHANGE_PASSWORD_WRONG", 3);
				var pass = Str(q, "newPassword") ?? "";
				if (pass.Length < 6) return WebError("ID_SERVICE_REGISTER_PASSWORD_INVALID", 4);
				a.Password = pass;
				return new JObject();
			};
			WebHandlers["USER_USE_CODE"] = q =>
			{
				var p = State.FindPlayer(Int(q, "uid"));
				if (p == null || Int(q, "gameServerId") != State.ServerId) return WebError("ID_SERVICE_GET_INFO_ERROR");
				var code = (Str(q, "code") ?? "").Trim();
				var gift = State.GiftCodes.FirstOrDefault(g => string.Equals(g.Code, code, StringComparison.OrdinalIgnoreCase));
				if (gift == null) return WebError("ID_SERVICE_GIFT_CODE_INVALID", 2);
				if (p.UsedCodes.Contains(gift.Code)) return WebError("ID_SERVICE_GIFT_CODE_USED", 3);
				p.UsedCodes.Add(gift.Code);
				p.Gold += gift.Gold;
				p.Gem += gift.Gem;
				var s = Lobby.FindPlayer(p.Id);
				if (s != null) s.Send("UPDATE_USER_RESOURCE", Sfs.Obj("ec", 0, "Gold", p.Gold, "gem", p.Gem));
				return new JObject { ["gold"] = gift.Gold, ["gem"] = gift.Gem };
			};

			Lobby.Handlers["CHANGE_USER_NICK"] = (s, p) =>
			{
				var nick = (p.GetUtfString("nick") ?? "").Trim();
				if (s.Player == null || nick.Length == 0 || nick.Length > 20) { s.Error("CHANGE_USER_NICK", "ID_SERVICE_NICK_INVALID"); return; }
				if (State.Players.Any(x => x != s.Player && string.Equals(x.Nick, nick, StringComparison.OrdinalIgnoreCase))) { s.Error("CHANGE_USER_NICK", "ID_SERVICE_REGISTER_NICK_EXIST", 2); return; }
				s.Player.Nick = s.Account.Nick = nick;
				s.Send("CHANGE_USER_NICK", Sfs.Obj("ec", 0, "nick", nick));
			};
			// An avatar of the config's list, or the account's Facebook id (its Facebook picture).
			Lobby.Handlers["CHANGE_AVATAR"] = (s, p) =>
			{
				var id = p.GetUtfString("id") ?? "";
				if (s.Player == null || !(State.AvatarIds.Contains(id) || (!string.IsNullOrEmpty(s.Account.FbId) && id == s.Account.FbId))) { s.Error("CHANGE_AVATAR", "ID_SERVICE_AVATAR_INVALID"); return; }
				s.Player.Avatar = id;
				s.Send("CHANGE_AVATAR", Sfs.Obj("ec", 0, "id", id));
				// seated in a battle room: the others get the seat anew (USER_JOIN re-inits a seat; the changer's own shows it already)
				var seat = Battle.FindPlayer(s.Player.Id);
				var room = seat == null ? null : RoomOf(seat);
				if (room == null) return;
				var desk = DeskInfo(s.Player, room.StationOf(seat), false);
				foreach (var u in room.Users.Where(u => u != seat && u.Ready)) u.Send("USER_JOIN", desk);
			};
		}

		// REGISTER: every field is checked; the errors come back per field (result[{id: EnumRegisterField, message}]).
		JObject WebRegister(JObject q)
		{
			string user = (Str(q, "username") ?? "").Trim(), pass = Str(q, "password") ?? "", nick = (Str(q, "nick") ?? "").Trim(), cId = Str(q, "cId") ?? "";
			var errors = new JArray();
			Action<int, string> error = (field, key) => errors.Add(new JObject { ["id"] = field, ["message"] = key });
			if (user.Length < 4 || !user.All(char.IsLetterOrDigit)) error(1, "ID_SERVICE_REGISTER_USERNAME_INVALID");
			else if (State.FindAccount(user) != null) error(1, "ID_SERVICE_REGISTER_USERNAME_EXIST");
			if (pass.Length < 6) error(2, "ID_SERVICE_REGISTER_PASSWORD_INVALID");
			if (pass != Str(q, "confirmPassword")) error(3, "ID_SERVICE_REGISTER_CONFIRM_PASSWORD_WRONG");
			if (nick.Length == 0 || nick.Length > 20) error(5, "ID_SERVICE_NICK_INVALID");
			else if (State.Accounts.Any(a => string.Equals(a.Nick, nick, StringComparison.OrdinalIgnoreCase)) || State.Players.Any(p => string.Equals(p.Nick, nick, StringComparison.OrdinalIgnoreCase)))
				error(5, "ID_SERVICE_REGISTER_NICK_EXIST");
			Captcha c;
			if (!State.Captchas.TryGetValue(cId, out c) || !string.Equals(c.Text, (Str(q, "captcha") ?? "").Trim(), StringComparison.OrdinalIgnoreCase)) error(7, "ID_SERVICE_CAPTCHA_WRONG");
			if (errors.Count > 0)
			{
				var e = WebError("ID_SERVICE_REGISTER_FAIL");
				e["ec"] = 1;
				e["result"] = errors;
				return e;
			}
			State.Captchas.Remove(cId);
			var account = State.AddAccount(UserType.Normal, user, nick);
			account.Password = pass;
			account.GameOS = Str(q, "gameOS");
			return new JObject { ["uid"] = account.Uid };
		}
	}
}
