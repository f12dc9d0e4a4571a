// Stand-in for the game's servers (not the real server): the service config and the web service (HTTP). Requests carry
// form field `param` = JSON {"CMD":..} (encrypted when the service config was); replies are always encrypted JSON with
// `CMD` echoed, `code` 0 on success, else `message` = a localisation key.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Util;

namespace GameServer
{
	public partial class Server
	{
		// Web-service commands: request JSON -> reply JSON (CMD and code 0 are added when missing). Run under Sync.
		public readonly Dictionary<string, Func<JObject, JObject>> WebHandlers = new Dictionary<string, Func<JObject, JObject>>();
		public static readonly string[] Languages = { "vn", "en" };

		public static JObject WebError(string message, int code = 1) { return new JObject { ["code"] = code, ["message"] = message }; }
		public static string Str(JObject o, string key) { var t = o[key]; return t == null || t.Type == JTokenType.Null ? null : (string)t; }
		public static int Int(JObject o, string key) { int v; return int.TryParse(Str(o, key), NumberStyles.Any, CultureInfo.InvariantCulture, out v) ? v : 0; }

		void InitWeb()
		{
			WebHandlers["LOGIN"] = WebLogin;
			WebHandlers["LOGIN_GAME"] = q =>
			{
				var a = State.FindAccount(Int(q, "uid"));
				if (a == null || a.Player == null || a.Token == null || Int(q, "gameServerId") != State.ServerId) return WebError("ID_SERVICE_GET_INFO_ERROR");
				a.Player.LastLoginGameMs = NowMs();
				foreach (var e in a.Player.Guns.Concat(a.Player.Wings).Where(e => e.ExpireSeconds > 0)) { e.ExpireAt = NowMs() + e.ExpireSeconds * 1000L; e.ExpireSeconds = 0; }
				return new JObject { ["uid"] = a.Player.Id };
			};
			WebHandlers["UPDATE_FIRST_OPEN"] = q =>
			{
				var device = Str(q, "deviceId");
				if (string.IsNullOrEmpty(device)) return WebError("ID_SERVICE_GET_INFO_ERROR");
				bool first = !State.FirstOpens.ContainsKey(device);
				if (first) State.FirstOpens[device] = NowMs();
				return new JObject { ["isFirstOpen"] = first };
			};
			// Sent at start-up, usually before any login (uid 0): kept per device.
			WebHandlers["REGISTER_PUSH_NOTIFY"] = q =>
			{
				var notifyId = Str(q, "notifyId");
				if (string.IsNullOrEmpty(notifyId)) return WebError("ID_SERVICE_GET_INFO_ERROR");
				State.PushRegistrations[Str(q, "deviceId") ?? notifyId] = new PushRegistration { Uid = Int(q, "uid"), NotifyId = notifyId, PushToken = Str(q, "pushNotifyToken") };
				return new JObject();
			};
		}

		// LOGIN: account + password (Normal), deviceId (Trial: finds or makes the device's guest account), facebookToken (Facebook:
		// the token must be known, State.FacebookTokens token -> fbId; finds or makes that Facebook account).
		JObject WebLogin(JObject q)
		{
			Account a;
			switch (Int(q, "accountType"))
			{
				case UserType.Normal:
					string user = Str(q, "username"), pass = Str(q, "password");
					if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass)) return WebError("ID_SERVICE_LOGIN_MISSING_DATA");
					a = State.FindAccount(user);
					if (a == null) return WebError("ID_SERVICE_LOGIN_ACCOUNT_NOT_EXIST", 2);
					if (a.Password != pass) return WebError("ID_SERVICE_LOGIN_WRONG_PASSWORD", 3);
					break;
				case UserType.Trial:
					var device = Str(q, "deviceId");
					if (string.IsNullOrEmpty(device)) return WebError("ID_SERVICE_LOGIN_MISSING_DATA");
					a = State.Accounts.FirstOrDefault(x => x.Type == UserType.Trial && x.DeviceId == device);
					if (a == null) { a = State.AddAccount(UserType.Trial, null, null); a.DeviceId = device; }
					break;
				case UserType.Facebook:
					string token = Str(q, "facebookToken"), fbId;
					if (string.IsNullOrEmpty(token) || !State.FacebookTokens.TryGetValue(token, out fbId))
					{
						var e = WebError("ID_LOGIN_FACEBOOK_ERROR", 4);
						e["isExpiredToken"] = !string.IsNullOrEmpty(token);
						return e;
					}
					a = State.Accounts.FirstOrDefault(x => x.FbId == fbId);
					if (a == null) { a = State.AddAccount(UserType.Facebook, "fb_" + fbId, "FB" + fbId); a.FbId = fbId; }
					break;
				default:
					return WebError("ID_SERVICE_LOGIN_TYPE_NOT_SUPPORTED");
			}
			a.Token = Guid.NewGuid().ToString("N");
			a.GameOS = Str(q, "gameOS");
			var last = a.LastLoginMs;
			a.LastLoginMs = NowMs();
			var server = new JObject
			{
				["serverId"] = State.ServerId, ["serverCode"] = State.ServerCode, ["serverName"] = State.ServerName,
				["serverSignal"] = 0, ["serverStatus"] = Maintenance ? 1 : 0,
				["serverIP"] = Host, ["serverPort"] = SfsPort, ["serverZone"] = LobbyZone,
				["lastTimeLogin"] = last == 0 ? "" : DateTimeOffset.FromUnixTimeMilliseconds(last).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
				["nick"] = a.Player != null ? a.Player.Nick : "",
				["battle_config"] = ZoneAddress(BattleZone), ["chat_config"] = ZoneAddress(ChatZone, ChatRoom),
			};
			return new JObject
			{
				["username"] = a.Username, ["webServiceToken"] = a.Token, ["uid"] = a.Uid,
				["sync"] = a.Type != UserType.Facebook && !string.IsNullOrEmpty(a.FbId),
				["phone"] = a.Phone ?? "", ["cmnd"] = a.Cmnd ?? "", ["email"] = a.Email ?? "",
				["nick"] = a.Player != null ? a.Player.Nick : a.Nick ?? "", ["fbId"] = a.FbId ?? "",
				["isGetGiftUpdateInfo"] = a.GotGiftUpdateInfo ? 1 : 0, ["countDownViewAd"] = 0, ["totalAdViewToday"] = a.AdViewsToday,
				["serverData"] = server, ["serverQCData"] = server.DeepClone(),
			};
		}

		string WebService(string param)
		{
			string cmd = null;
			JObject reply;
			try
			{
				var req = (JObject)SFSJson.Parse(Cipher.IsEncrypted(param) ? Cipher.Decrypt(param) : param);
				cmd = Str(req, "CMD");
				Func<JObject, JObject> h;
				if (cmd == null || !WebHandlers.TryGetValue(cmd, out h)) { Trace("web: no handler for " + cmd); reply = WebError("ID_SERVICE_UNKNOWN_COMMAND"); }
				else lock (Sync) reply = h(req) ?? new JObject();
			}
			catch (Exception e) { Trace("web " + cmd + " failed: " + e); reply = WebError("ID_SERVICE_GET_INFO_ERROR"); }
			reply["CMD"] = cmd;
			if (reply["code"] == null) reply["code"] = 0;
			return Cipher.Encrypt(reply.ToString(Formatting.None));
		}

		// The JSON ServiceConfigData.Parse reads (network.md §1.1), encrypted like the client's Utils.SimpleEncryptDecrypt.
		string ServiceConfig(NameValueCollection q)
		{
			if (ConfigCode != 0) return Cipher.Encrypt(new JObject { ["code"] = ConfigCode }.ToString(Formatting.None));
			string version = q["gameVersion"] ?? "1.0.0", lang = (q["language"] ?? "").ToLowerInvariant(), root = "http://" + Host + ":" + HttpPort + "/";
			bool force = ForceUpdate && (string.IsNullOrEmpty(ForceUpdateVersion) || Older(version, ForceUpdateVersion));
			var device = new JObject { ["version"] = string.IsNullOrEmpty(ForceUpdateVersion) ? version : ForceUpdateVersion, ["can_go_game"] = !Maintenance && !force, ["iap_type"] = "google", ["1"] = "" };
			var c = new JObject
			{
				["Android"] = device.ToString(Formatting.None),
				["resource"] = root + "resource/", ["assetbundle"] = root + "assetbundle/",
				["language_list"] = new JArray(Languages), ["language_default"] = Languages.Contains(lang) ? lang : Languages[0], ["font_default"] = "",
				["maintain_server"] = new JObject { ["is_maintain"] = Maintenance, ["title"] = MaintenanceTitle, ["message"] = MaintenanceMessage },
				["max_thread"] = 1,
				["force_update_game"] = force ? 1 : 0, ["force_update_game_message"] = ForceUpdateMessage, ["force_update_game_url"] = ForceUpdateUrl,
				["message_box_title"] = State.ServerName, ["close_text"] = "OK",
				["login_url"] = WebUrl, ["request_time_out"] = 100, ["data_config_url"] = "",
				["gioi_han_tinh_nang_data"] = new JArray(), ["limit_function"] = new JArray(),
				["mgName"] = "bc", ["pmName"] = "pm", ["max_inventory_chosen_quantity"] = 99,
				["chat_max_message"] = 50, ["chat_max_message_length"] = 100, ["has_update_asset"] = 0, ["afk_kick_seconds"] = 300,
				["gId"] = 1, ["errorKey"] = "", ["game_condition_url"] = GameConditionUrl ?? "http://" + Host + ":" + HttpPort + "/terms", ["max_item_mail_receive_all"] = 10,
				["one_signal_is_disable"] = 0, ["one_signal_notification_app_id"] = "standin-onesignal-app", ["one_signal_notification_project_number"] = "",
			};
			LobbyServiceConfig(c);
			return Cipher.Encrypt(c.ToString(Formatting.None));
		}

		static bool Older(string version, string than)
		{
			Version a, b;
			return Version.TryParse(version, out a) && Version.TryParse(than, out b) ? a < b : string.CompareOrdinal(version, than) < 0;
		}
	}
}
