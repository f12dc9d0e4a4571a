/*
 * Acts as the game's central client-side controller, living on one persistent object created on
 * first access to Api. Init wires the game service to this class's response, disconnect and web
 * callbacks, then starts Facebook, push notification, dynamic-link and sound setup and loads the
 * 2D scene. Server pushes arrive in OnServerResponse, which updates the shared player model in
 * BCModel and raises the public event fields that views subscribe to. Login credentials are
 * persisted through ObscuredPrefs by SaveLogin and removed by ClearLogin, which Logout and login
 * failures call. The remaining public methods each request data from BCGameService, toggle the
 * loading indicator and open a popup view with the parsed result.
 */
using Studio.BC;
using Studio.Socket;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Studio.BC
{
    // Gameが起動時に呼ばれるコントローラ部分
    public class BCGameController : MonoBehaviour
    {
        /// <summary>
        /// Backing instance for Api; stays null until the first access creates it.
        /// </summary>
        static BCGameController _api = null;
        public static BCGameController Api // 全部ここでAPI呼び出し
        {
            // Creates the hosting GameObject and component lazily on first access, then reuses it;
            // DontDestroyOnLoad keeps the object, its event subscriptions and its state alive
            // across scene loads.
            get
            {
                if (_api == null)
                {
                    GameObject go = new GameObject("_BCGameController");
                    _api = go.AddComponent<BCGameController>();
                    DontDestroyOnLoad(go);
                }
                return _api;
            }
        }

        /// <summary>
        /// Raised from the UPDATE_NEW_MAIL push with the parsed mail list; not raised when the
        /// payload has no "mails" entry.
        /// </summary>
        public System.Action<List<MailItemData>> OnUpdateNewMail;
        /// <summary>
        /// Raised after any UPDATE_USER_RESOURCE push, once the fields it carries have been copied
        /// into the player model.
        /// </summary>
        public System.Action OnUpdateUserResources;
        /// <summary>
        /// Receives the raw UPDATE_USER_RESOURCE payload, but only while BCConfig reports the demo
        /// game state.
        /// </summary>
        public System.Action<Dictionary<string, object>> OnUpdateDemoResources;
        /// <summary>
        /// Receives the raw UPDATE_USER_RESOURCE payload, but only while BCConfig reports a battle
        /// game state.
        /// </summary>
        public System.Action<Dictionary<string, object>> OnUpdateBattleResources;

        /// <summary>
        /// Raised with the challenge id from CHALLENGE_NOTIFY_START after the notify popup has been
        /// requested.
        /// </summary>
        public System.Action<int> OnNotifyEnterChallengeBattle;
        public System.Action OnUpdateInventory;
        public System.Action<Dictionary<string, object>> OnUpdateNotifyData;

        /// <summary>
        /// Static, so it is shared by every instance; it becomes true only when the server
        /// acknowledges the push registration.
        /// </summary>
        static bool isInitPushNotification = false;

        public bool IsTest;
        /// <summary>
        /// Set to true at the start of Init, before any of the services it starts have finished.
        /// </summary>
        public bool IsInit;
        /// <summary>
        /// Assigned asynchronously once the "Central" view is shown after GET_USER_INFO, so it can
        /// still be null right after that response.
        /// </summary>
        public BCCentralView CentralView;

        /// <summary>
        /// Components registered through AddServerResponseListener; created lazily by Init or by
        /// the first Add call.
        /// </summary>
        private List<ISServerResponse> _listServerResponsesListener;
        #region Push notification
        /// <summary>
        /// Initializes the push notification service.
        /// </summary>
        public void InitPushNotification()
        {
            // Any exception from the setup is caught and logged, so a failure here never stops
            // Init from continuing.
            try
            {
                // The flag is set only after the server confirms registration, so a call made
                // before that confirmation runs the whole setup again.
                if (isInitPushNotification)
                {
                    return;
                }

                if (BCConfig.isDisableOneSignal)
                {
                    return;
                }

                // Without an app id the service cannot be started; this is logged as an error and
                // nothing is registered.
                if (string.IsNullOrEmpty(BCConfig.NotificationAppId))
                {
                    DebugX.LogError("one-signal -> Push Notification not found AppId or PrpjectNumber");
                    return;
                }

                // Both handlers are instance methods, which is workable because this object is
                // kept alive by DontDestroyOnLoad.
                OneSignal.StartInit(BCConfig.NotificationAppId)
                        .HandleNotificationOpened(HandleNotificationOpened)
                        .HandleNotificationReceived(HandleNotificationReceived)
                        .InFocusDisplaying(OneSignal.OSInFocusDisplayOption.Notification)
                        .EndInit();
                // Registration with the game server follows immediately, but its work happens
                // later inside the IdsAvailable callback.
                this.RegisterPushNotificationToServer();
            }
            catch (System.Exception ex)
            {
                DebugX.LogError("one-signal -> InitPushNotification error:" + ex.Message);
            }
        }

        private void HandleNotificationReceived(OSNotification notification)
        {
		}

        // Called when a notification is opened.
        // The name of the method can be anything as long as the signature matches.
        // Method must be static or this object should be marked as DontDestroyOnLoad
        private void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
        }

        /// <summary>
        /// Registers the push notification to server.
        /// </summary>
        private void RegisterPushNotificationToServer()
        {
            try
            {
                // The callback runs later, outside the outer try, which is why it has its own
                // try/catch; it reads AccountInfo.UserId at that time, so the account must be
                // known by then.
                OneSignal.IdsAvailable((string playerId, string pushToken) =>
                {
                    try
                    {
                        BCGameService.Api.RegisterPushNotification(OnRegisterPushNotificationComplete, BCModel.Api.AccountInfo.UserId, playerId, pushToken);
                    }
                    catch (System.Exception ex)
                    {
                        DebugX.LogError("one-signal -> call ws RegisterPushNotification error:" + ex.Message);
                    }
                });
            }
            catch (System.Exception ex)
            {
                DebugX.LogError("one-signal -> RegisterPushNotificationToServer error:" + ex.Message);
            }
        }

        /// <summary>
        /// Only a completed server call sets the static flag; the response content itself is not
        /// inspected.
        /// </summary>
        private void OnRegisterPushNotificationComplete(Dictionary<string, object> val)
        {
            BCGameController.isInitPushNotification = true;
        }

        #endregion
        private void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
        {
        }
        /// <summary>
        /// Gọi init Api của facebook. Cần gọi sau BCApplication.Awake()
        /// </summary>
        public void Init()
        {
            // The listener list is created here if absent so that later Add and Remove calls find
            // it ready.
            IsInit = true;
            if (this._listServerResponsesListener == null)
            {
                this._listServerResponsesListener = new List<ISServerResponse>();
            }
            BCFacebook.Api.Init();

            // Routes every socket response, socket disconnect, web response and web error of the
            // game service into the handlers of this class.
            BCGameService.Api.Init(OnServerResponse, OnServerDisconnect, OnWebResponse, OnWebserviceError);
            BCGameService.Api.CheckFirstOpen();
            // Depends on BCConfig values being loaded; it returns early when push is disabled or
            // no app id is configured.
            this.InitPushNotification();
            FirebaseDynamicLinks.Api.Init();
            BCSound.Api.SetKey("banca68");
            BCViewHelper.LoadSceneAdditive("BC2D");
        }

        /// <summary>
        /// Adds a component only once; a second Add with the same component leaves the list
        /// unchanged. Creates the list if Init has not run yet.
        /// </summary>
        public void AddServerResponseListener(ISServerResponse component)
        {
            if (this._listServerResponsesListener != null)
            {
                if (this._listServerResponsesListener.Contains(component) == false)
                {
                    this._listServerResponsesListener.Add(component);
                }
            }
            else
            {
                this._listServerResponsesListener = new List<ISServerResponse>();
                this._listServerResponsesListener.Add(component);
            }
        }

        /// <summary>
        /// Does nothing if the list was never created; removing an unregistered component is a
        /// no-op.
        /// </summary>
        public void RemoveServerResponseListener(ISServerResponse component)
        {
            if (this._listServerResponsesListener != null)
            {
                this._listServerResponsesListener.Remove(component);
            }
        }

        /// <summary>
        /// Writes three entries: "login" holds name, password and login type; "lastLogin" holds
        /// only name and password; "facebook" holds the token and its expiry text and is written
        /// only for Facebook logins. Save flushes all of them together.
        /// </summary>
        public void SaveLogin()
        {
            Dictionary<string, object> login = new Dictionary<string, object>() {
                                                            { "login_name", BCModel.Api.AccountInfo.BaseUserName},
                                                            { "login_pass", BCModel.Api.AccountInfo.BasePassword},
                                                            { "login_type", (int)BCModel.Api.AccountInfo.UserLoginType},
                                                        };

            if (BCModel.Api.AccountInfo.UserLoginType == EnumUserType.Facebook)
            {
                Dictionary<string, object> facebook = new Dictionary<string, object>() {
                                                            { "fbToken", BCModel.Api.AccountInfo.FBAccessToken },
                                                            { "fbTokenExpiration", BCModel.Api.AccountInfo.FBTokenExpiredTime.ToString()},
                                                        };
                // A non-Facebook login leaves any earlier "facebook" entry untouched.
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("facebook", Utils.DictionaryToJson(facebook));
            }

            Dictionary<string, object> lastLogin = new Dictionary<string, object>() {
                                                            { "login_name", BCModel.Api.AccountInfo.BaseUserName},
                                                            { "login_pass", BCModel.Api.AccountInfo.BasePassword},
                                                        };

            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("lastLogin", Utils.DictionaryToJson(lastLogin));
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("login", Utils.DictionaryToJson(login));
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
        }
        /// <summary>
        /// Removes "login" and "wp_autologin" and blanks the in-memory name and password;
        /// "lastLogin" and "facebook" stay stored.
        /// </summary>
        public void ClearLogin()
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey("login");
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey("wp_autologin");
            BCModel.Api.AccountInfo.BaseUserName = string.Empty;
            BCModel.Api.AccountInfo.BasePassword = string.Empty;
        }

        /// <summary>
        /// Every push or response is first checked for a non-zero "ec" code; any failure goes to
        /// OnServerError and no command handler runs. Commands without a case are ignored.
        /// </summary>
        void OnServerResponse(string cmd, Dictionary<string, object> data, System.Action<Dictionary<string, object>> onCallComplete)
        {
            int responseCode = Utils.Get<int>(data, "ec");
            if (responseCode != 0)
            {
                OnServerError(cmd, data);
            }
            else
            {
                switch (cmd)
                {
                    case "CREATE_CHARACTER":
                        {
                            // A character-creation response is followed directly by the player
                            // creation request.
                            BCGameService.Api.CreatePlayer();
                            break;
                        }
                    case "GET_USER_INFO":
                        {
                            // Order matters: the player model is filled and the secret keys are
                            // switched from "playerBase" before any further request is sent, and
                            // SaveLogin stores the credentials only after user info has arrived
                            // successfully.
                            BCModel.Api.Player.Parse(data);
                            var playerBase = Utils.Get<Dictionary<string, object>>(data, "playerBase");
                            BCGameService.Api.ChangeSecretKeys(playerBase);
                            BCViewHelper.Api.Main.Show("Central", delegate (GameObject go)
                            {
                                this.CentralView = go.GetComponent<BCCentralView>();
                            });

                            SaveLogin();

                            BCGameService.Api.LoginWebGame();

                            // Syncs the clock before chat starts and before the broadcast-ready
                            // message is sent.
                            GetTimeServer();
                            BCChatClient.Api.Init();

                            BCGameService.Api.SendBroadcastReady(delegate (Dictionary<string, object> dataResponse)
                            {
                                DebugX.Log("Ready Broadcast: " + Utils.DeepTrace(dataResponse, 0));
                            });


                            break;
                        }
                    case "PK_EVENT_START":
                        {
                            // PKID is updated even when the id has no config entry, in which case
                            // CurrentPKData keeps whatever value it had before.
                            BCPKController.Api.PKID = Utils.Get<int>(data, "id");
                            if (BCCache.Api.DataConfig.PKData.ContainsKey(BCPKController.Api.PKID))
                            {
                                BCPKController.Api.CurrentPKData = BCCache.Api.DataConfig.PKData[BCPKController.Api.PKID];
                            }
                            BCPKController.Api.ShowPKButton();
                            break;
                        }
                    case "UPDATE_NEW_MAIL":
                        {
                            // Each element of "mails" must be a dictionary; the foreach casts
                            // every element and an element of another type throws
                            // InvalidCastException.
                            List<object> mails = Utils.Get<List<object>>(data, "mails", true);
                            if (mails != null)
                            {
                                List<MailItemData> listMail = new List<MailItemData>();
                                foreach (Dictionary<string, object> item in mails)
                                {
                                    MailItemData mailData = new MailItemData(item);
                                    listMail.Add(mailData);
                                }
                                if (this.OnUpdateNewMail != null)
                                {
                                    this.OnUpdateNewMail(listMail);
                                }
                            }
                            break;
                        }
                    case "UPDATE_INVENTORY":
                        {
                            BCModel.Api.Player.Inventory.UpdateInventory(data);
                            if (this.OnUpdateInventory != null)
                            {
                                this.OnUpdateInventory();
                            }
                            break;
                        }
                    // Applies a partial update: only the keys present in the payload overwrite the
                    // matching player fields, and the rest keep their values. The key names mix
                    // capitalised ("Gold", "Level", "Exp") and lowercase spellings and must be
                    // sent exactly so. Gold is read as long, all others as int.
                    case "UPDATE_USER_RESOURCE":
                        {
                            if (data.ContainsKey("Gold"))
                            {
                                BCModel.Api.Player.InfoBase.Gold = Utils.Get<long>(data, "Gold");
                            }
                            if (data.ContainsKey("gem"))
                            {
                                BCModel.Api.Player.InfoBase.Gem = Utils.Get<int>(data, "gem");
                            }
                            if (data.ContainsKey("medal"))
                            {
                                BCModel.Api.Player.InfoBase.Medal = Utils.Get<int>(data, "medal");
                            }
                            if (data.ContainsKey("ticket"))
                            {
                                BCModel.Api.Player.InfoBase.Ticket = Utils.Get<int>(data, "ticket");
                            }
                            if (data.ContainsKey("charm"))
                            {
                                BCModel.Api.Player.InfoBase.Charm = Utils.Get<int>(data, "charm");
                            }

                            if (data.ContainsKey("Level"))
                            {
                                BCModel.Api.Player.InfoBase.Level = Utils.Get<int>(data, "Level");
                            }
                            if (data.ContainsKey("Exp"))
                            {
                                BCModel.Api.Player.InfoBase.LevelExp = Utils.Get<int>(data, "Exp");
                            }
                            if (data.ContainsKey("level_total_exp"))
                            {
                                BCModel.Api.Player.InfoBase.LevelTotalExp = Utils.Get<int>(data, "level_total_exp");
                            }
                            if (data.ContainsKey("vip_exp"))
                            {
                                BCModel.Api.Player.InfoBase.VIPExp = Utils.Get<int>(data, "vip_exp");
                            }
                            if (data.ContainsKey("vip_level"))
                            {
                                BCModel.Api.Player.InfoBase.VIPLevel = Utils.Get<int>(data, "vip_level");
                            }
                            if (data.ContainsKey("vip_level_total_exp"))
                            {
                                BCModel.Api.Player.InfoBase.VipLevelTotalExp = Utils.Get<int>(data, "vip_level_total_exp");
                            }

                            // The generic event fires for every resource push, while the demo and
                            // battle events below depend on the current game state and get the raw
                            // payload.
                            if (this.OnUpdateUserResources != null)
                            {
                                this.OnUpdateUserResources.Invoke();
                            }
                            if (this.OnUpdateDemoResources != null && BCConfig.Api.DemoGameState())
                            {
                                this.OnUpdateDemoResources.Invoke(data);
                            }
                            if (this.OnUpdateBattleResources != null && BCConfig.Api.AllBattleGameState())
                            {
                                this.OnUpdateBattleResources.Invoke(data);
                            }
                            break;
                        }
                    case "GET_ALL_NOTIFY_DATA":
                        {
                            // The notify controller is updated before subscribers are told, so
                            // they see the new notify state.
                            BCNotifyController.Api.Update(data);

                            if (OnUpdateNotifyData != null)
                            {
                                OnUpdateNotifyData(data);
                            }
                        }
                        break;
                    case "CHALLENGE_NOTIFY_START":
                        {
                            // Opens the shared ChallengeNotifyView with type 0 and also raises
                            // OnNotifyEnterChallengeBattle.
                            int id = Utils.Get<int>(data, "id");

                            BCViewHelper.Api.PopupNotify.Show("ChallengeNotifyView", delegate (GameObject go)
                            {
                                BCChallengeNotifyView view = go.GetComponent<BCChallengeNotifyView>();
                                view.SetData(id, 0);
                            });

                            if (this.OnNotifyEnterChallengeBattle != null)
                            {
                                this.OnNotifyEnterChallengeBattle(id);
                            }
                        }
                        break;

                    case "TOURNAMENT_NOTIFY_START":
                        {
                            // Uses the same view as a challenge notice; "type" defaults to 0 when
                            // absent, and no event is raised for tournaments.
                            int id = Utils.Get<int>(data, "id");
                            int type = 0;
                            if (data.ContainsKey("type"))
                            {
                                type = Utils.Get<int>(data, "type");
                            }

                            BCViewHelper.Api.PopupNotify.Show("ChallengeNotifyView", delegate (GameObject go)
                            {
                                BCChallengeNotifyView view = go.GetComponent<BCChallengeNotifyView>();
                                view.SetData(id, type);
                            });
                        }
                        break;

                    case "BROADCAST_MSG":
                        {
                            int errorCode = Utils.Get<int>(data, "ec");
                            if (errorCode == 0)
                            {
                                // Broadcasts are not shown while BCConfig reports review mode.
                                if (!BCConfig.Api.IsReview)
                                {
                                    // The text comes from the localisation key in "desc" filled
                                    // with "param"; the banner is built with no interval, priority
                                    // 1 and no link.
                                    List<object> param = Utils.Get<List<object>>(data, "param");
                                    string locId = Utils.Get<string>(data, "desc");
                                    string content = LanguageManager.api.GetKey(locId, param);
                                    Dictionary<string, object> pDic = new Dictionary<string, object>() {
                                                                                        {"Interval", 0 },
                                                                                        {"Priority", 1 },
                                                                                        {"Msg", content },
                                                                                        {"UrlLink", string.Empty }
                                                                                    };

                                    BCViewHelper.Api.ShowBroadcast(new BroadcastInfo().Parse(pDic));
                                }
                            }
                            break;
                        }
                    case "GEM_NOTIFY":
                        {
                            // Shows a message box whose text is the localisation key "loc_id"
                            // filled with "param".
                            string loc_id = Utils.Get<string>(data, "loc_id");
                            List<object> param = Utils.Get<List<object>>(data, "param");

                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(loc_id, param));
                        }
                        break;
                    case "UPDATE_ITEM_EXP_VALUE":
                        {
                            BCModel.Api.Player.InfoBase.UpdateExpValueEquiment(data);
                        }
                        break;
                    case "FORCE_APP":
                        {
                            // Only KickUser and KillApp are handled; any other type value does
                            // nothing. Both act only after the user closes the message box.
                            EnumBattleNotify forceType = (EnumBattleNotify)Utils.Get<int>(data, "type");
                            string message = Utils.Get<string>(data, "message");
                            switch (forceType)
                            {
                                case EnumBattleNotify.KickUser:
                                    BCViewHelper.Api.ShowMessageBox(message, delegate
                                    {
                                        // Inside a battle, the battle is quit first and Logout
                                        // runs in the quit callback; otherwise Logout runs at
                                        // once.
                                        if (BCConfig.Api.AllBattleGameState())
                                        {
                                            BCConfig.Api.GameBattleData.QuitBattle(delegate { Logout(); });
                                        }
                                        else
                                        {
                                            Logout();
                                        }
                                    });
                                    break;
                                case EnumBattleNotify.KillApp:
                                    BCViewHelper.Api.ShowMessageBox(message, delegate
                                    {
                                        Application.Quit();
                                    });
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        void OnServerError(string cmd, Dictionary<string, object> data)
        {
            // The server's "es" value is treated as a localisation key; the loading indicator is
            // hidden so the error box is not left behind it.
            string message = Utils.Get<string>(data, "es");
            BCViewHelper.Api.HideLoading();
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
        }

        void OnWebResponse(string cmd, Dictionary<string, object> data)
        {
            DebugX.Log("OnWebResponse:" + cmd);
            switch (cmd)
            {
                case "LOGIN":
                    {
                        // A successful web LOGIN continues into the Facebook login flow only for
                        // Facebook accounts; other login types take no further step here.
                        if (BCModel.Api.AccountInfo.UserLoginType == EnumUserType.Facebook)
                        {
                            BCViewHelper.Api.ShowLoading();
                            BCGameService.Api.LoginFacebook(string.Empty);
                        }
                    }
                    break;
                case "REGISTER":
                    {}
                    break;
            }
        }

        /// <summary>
        /// The "message" value is localised before the switch, and a failed LOGIN also clears the
        /// stored login so those credentials are not saved for the next start.
        /// </summary>
        void OnWebserviceError(string cmd, Dictionary<string, object> data)
        {
            BCViewHelper.Api.HideLoading();
            string message = Utils.Get<string>(data, "message");
            message = LanguageManager.api.GetKey(message);
            switch (cmd)
            {
                case "LOGIN":
                    {
                        ClearLogin();
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
                    }
                    break;
                default:
                    {
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
                    }
                    break;
            }
        }

        internal void OnServerDisconnect(string type, string reason)
        {
            // An empty reason falls back to the UNKNOWN reason constant so a message key can still
            // be built. For example, reason "idle" gives the key "ID_GUI_CONNECTION_IDLE".
            if (string.IsNullOrEmpty(reason))
            {
                reason = Sfs2X.Util.ClientDisconnectionReason.UNKNOWN;
            }
            BCViewHelper.Api.HideLoading();
            // Closing the message box runs Reset, which performs a full Logout.
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_CONNECTION_" + reason.ToUpper()), () => Reset());

            DebugX.LogError("OnServerDisconnect");
        }

        void Reset()
        {
            Logout();
        }

        /// <summary>
        /// Clears stored credentials first, then resets views and the model, logs out and
        /// disconnects the feature client, disconnects chat, leaves a tournament only if it was
        /// initialised, and finally shows the Login view.
        /// </summary>
        public void Logout()
        {
            ClearLogin();
            BCViewHelper.Api.Reset();
            BCModel.Api.Logout();
            BCFeatureClient.Api.LogOut();
            BCFeatureClient.Api.Disconnect();
            BCChatClient.Api.Disconnect();
            if (BCTournamentController.Api.IsInit())
            {
                BCTournamentController.Api.Leave();
            }
            BCViewHelper.Api.Main.Show("Login", null);
        }
        /// <summary>
        /// Estimates the server clock by adding half the round trip to the server's time. Example:
        /// request at 10.0 s and response at 10.4 s give pin = 0.4 / 2 * 1000 = 200 ms, so
        /// TimeServer = time_server + 200 and StartTimeClient = 10.4.
        /// </summary>
        public void GetTimeServer()
        {
            float timeClient = Time.realtimeSinceStartup;//realtimeSinceStartup không bị ảnh hưởng khi timeScale =0
            BCGameService.Api.GetTimeServer(delegate (Dictionary<string, object> dataResponse)
            {
                float endTimeOnClient = Time.realtimeSinceStartup;
                long timeServer = Utils.Get<long>(dataResponse, "time_server");
                long pin = (long)((endTimeOnClient - timeClient) / 2 * 1000);  // thời gian trả response
                BCModel.Api.StartTimeClient = endTimeOnClient;
                BCModel.Api.TimeServer = timeServer + pin; // thời gian gửi request
            });
        }

        /// <summary>
        /// Shows the loading indicator, fetches all mail and opens MailView at the given position;
        /// an empty or missing list shows the empty-mailbox message instead and opens no view.
        /// </summary>
        public void ShowMailView(Vector3 playerInfoPos)
        {
            BCViewHelper.Api.ShowLoading();
            BCGameService.Api.MailGetAll(delegate (Dictionary<string, object> response)
            {
                List<object> items = Utils.Get<List<object>>(response, "mails");
                if (items == null || items.Count == 0)
                {
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_EMPTY_MAILBOX"));
                    BCViewHelper.Api.HideLoading();
                    return;
                }
                BCViewHelper.Api.Popup.Show("MailView", delegate (GameObject go)
                {
                    BCMailView view = go.GetComponent<BCMailView>();
                    if (view != null)
                    {
                        List<MailItemData> listMail = new List<MailItemData>();

                        if (items != null)
                        {
                            foreach (Dictionary<string, object> item in items)
                            {
                                MailItemData mailData = new MailItemData(item);
                                listMail.Add(mailData);
                            }
                        }

                        view.SetData(listMail, playerInfoPos);

                        // The list is cleared right after SetData, once the view has been handed
                        // it.
                        listMail.Clear();
                        BCViewHelper.Api.HideLoading();
                    }
                });
            });
        }

        /// <summary>
        /// Defaults to the level leaderboard; the fetched data is handed to LeaderboardView.Init
        /// once the popup has loaded.
        /// </summary>
        public void ShowLeaderBoard(EnumLeaderboardType type = EnumLeaderboardType.Level)
        {
            GetLeaderBoardData(type, delegate (LeaderboardGroupData data)
            {
                BCViewHelper.Api.Popup.Show("LeaderboardView", delegate (GameObject go)
                {
                    BCLeaderboardView view = go.GetComponent<BCLeaderboardView>();
                    if (view != null)
                    {
                        view.Init(data);
                    }
                });
            });
        }

        public void GetLeaderBoardData(EnumLeaderboardType type, System.Action<LeaderboardGroupData> onCompleteAction)
        {
            // Returns before showing the loading indicator when there is no callback.
            if (onCompleteAction == null)
            {
                return;
            }

            BCViewHelper.Api.ShowLoading();
            BCGameService.Api.GetLeaderboard((int)type, delegate (Dictionary<string, object> response)
            {
                // The parsed group is marked as freshly updated and tagged with the requested type
                // before it is passed on.
                LeaderboardGroupData levelData = new LeaderboardGroupData(response);
                levelData.IsUpdatedData = true;
                levelData.Type = type;
                if (onCompleteAction != null)
                {
                    onCompleteAction(levelData);
                }
                BCViewHelper.Api.HideLoading();
            });
        }

        /// <summary>
        /// A null item returns silently without invoking the callback; a hidden item shows the
        /// not-enough message with the localised item name and also does not invoke the callback.
        /// </summary>
        public void ShowShopQuickBuy(ShopItemData item, System.Action<bool> onCompleteAction = null)
        {
            if (item == null)
            {
                return;
            }
            if (item.IsHidden)
            {
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_MESSAGE_NOT_ENOUGH_ITEM", new string[] { LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + item.LocId) }));
                return;
            }
            // The prompt key is built from the item's LocId; for example, LocId "GOLD" gives
            // "ID_MESSAGE_BUY_ITEM_NOT_ENOUGH_GOLD".
            string message = LanguageManager.api.GetKey("ID_MESSAGE_BUY_ITEM_NOT_ENOUGH_" + item.LocId);
            BCViewHelper.Api.ShowConfirmBox(message, delegate
            {
                if (item != null)
                {
                    BCViewHelper.Api.PopupNotify.Show("BuyItemView", delegate (GameObject go)
                    {
                        BCBuyItemView view = go.GetComponent<BCBuyItemView>();
                        if (view != null)
                        {
                            view.SetData(item, LanguageManager.api.GetKey("ID_GUI_BUY_ITEM_UPPER"));
                            // The purchase request is sent only when the user confirms a quantity
                            // in BuyItemView; the callback then receives true once the server
                            // responds.
                            view.OnClickOKAction = delegate (int quantity)
                            {
                                BCGameService.Api.BuyShopItem(item.Id, quantity, delegate (Dictionary<string, object> response)
                                {
                                    if (onCompleteAction != null)
                                    {
                                        onCompleteAction.Invoke(true);
                                    }
                                });
                            };
                        }
                    });
                }
            },
            delegate
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Looks up the shop entry by shopId; List.Find returns null when nothing matches, and the
        /// other overload then returns without doing anything.
        /// </summary>
        public void ShowShopQuickBuy(int shopId, string locId, System.Action<bool> onCompleteAction = null)
        {
            ShopItemData shopItemData = BCCache.Api.DataConfig.Shop.Find((x) => x.ShopId == shopId);
            ShowShopQuickBuy(shopItemData, onCompleteAction);
        }

        /// <summary>
        /// The charge unit is passed to the view as its integer value, together with the close
        /// callback.
        /// </summary>
        public void ShowGemView(EnumChargeUnit unit = EnumChargeUnit.Diamond, System.Action onCloseAction = null)
        {
            BCViewHelper.Api.PopupNotify.Show("GemView", delegate (GameObject go)
            {
                gemiapview view = go.GetComponent<gemiapview>();
                if (view != null)
                {
                    view.Init(go, (int)unit, onCloseAction);
                }
            });
        }

        /// <summary>
        /// Forwards directly to the game service; the caller's callback receives the raw response.
        /// </summary>
        public void SendGiftCode(string code, System.Action<Dictionary<string, object>> onCompleteAction)
        {
            BCGameService.Api.SendGiftCode(code, onCompleteAction);
        }

        public void SendAchievementTitle(int titleID, System.Action<Dictionary<string, object>> onCompleteAction)
        {
            BCGameService.Api.SendAchievementTitle(titleID, onCompleteAction);
        }

        /// <summary>
        /// Builds EventData only for listed events that have an
        /// "event_&lt;type&gt;_&lt;event_id&gt;" entry in the raw config with an "items" object;
        /// for example, type 3 and id 12 look up "event_3_12". The is_hide and isHaveGiftReceive
        /// values are read as ints and turned into bools.
        /// </summary>
        public void ShowEvents()
        {
            BCViewHelper.Api.ShowLoading();
            BCGameService.Api.GetListEvent(delegate (Dictionary<string, object> response)
            {
                List<object> listEvent = Utils.Get<List<object>>(response, "listEvent");
                List<EventData> evts = new List<EventData>();
                foreach (Dictionary<string, object> itemEvent in listEvent)
                {
                    int _type = Utils.Get<int>(itemEvent, "type");
                    int _evID = Utils.Get<int>(itemEvent, "event_id");
                    string key = "event_" + _type + "_" + _evID;
                    if (BCCache.Api.DataConfig.RawDataConfig.ContainsKey(key))
                    {
                        Dictionary<string, object> config = Utils.JsonToDictionary(BCCache.Api.DataConfig.RawDataConfig[key]);
                        Dictionary<string, object> items = Utils.Get<Dictionary<string, object>>(config, "items");
                        if (items != null)
                        {
                            EventData evt = new EventData(items);
                            evt.IsHide = Utils.ToBool(Utils.Get<int>(itemEvent, "is_hide"));
                            evt.IsHaveGiftReceive = Utils.ToBool(Utils.Get<int>(itemEvent, "isHaveGiftReceive"));
                            evts.Add(evt);
                        }
                    }
                }
                // The detail request uses only the first collected event's type, and EventView
                // opens with every collected event once that request returns; with none collected
                // a not-happening message is shown instead.
                if (evts.Count > 0)
                {
                    EventData item = evts[0];
                    BCGameService.Api.GetEventDetail(item.EventType, delegate (Dictionary<string, object> response2)
                    {
                        BCViewHelper.Api.Popup.Show("EventView", delegate (GameObject go)
                        {
                            BCEventView view = go.GetComponent<BCEventView>();
                            if (view != null)
                            {
                                view.SetData(evts);
                            }
                        });
                        BCViewHelper.Api.HideLoading();
                    });
                }
                else
                {
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("event.is.not.happening"));
                    BCViewHelper.Api.HideLoading();
                }
            });
        }

        public void ShowVipInfo(int requiredMoney = 0)
        {
            BCViewHelper.Api.ShowLoading();

            // A non-zero amount opens VipInfoView directly with it; zero asks the server for the
            // amount first.
            if (requiredMoney != 0)
            {
                BCViewHelper.Api.PopupNotify.Show("VipInfoView", delegate (GameObject go)
                {
                    BCVipInfoView view = go.GetComponent<BCVipInfoView>();
                    if (view != null)
                    {
                        view.Open(requiredMoney);
                        BCViewHelper.Api.HideLoading();
                    }
                });
            }
            else
            {
                BCGameService.Api.GetVipInfo(delegate (Dictionary<string, object> response)
                {
                    int requiredVipPoints = Utils.Get<int>(response, "require_for_next_level");
                    float rate = Utils.Get<float>(response, "exchange_rate");
                    // The needed amount is the VIP points still required times the exchange rate,
                    // truncated to int: 120 points at rate 2.5 give 300.
                    int vndNeedToUpVIPLevel = (int)(requiredVipPoints * rate);

                    BCViewHelper.Api.PopupNotify.Show("VipInfoView", delegate (GameObject go)
                    {
                        BCVipInfoView view = go.GetComponent<BCVipInfoView>();
                        if (view != null)
                        {
                            view.Open(vndNeedToUpVIPLevel);
                            BCViewHelper.Api.HideLoading();
                        }
                    });
                });
            }
        }

        public void ShowFriend()
        {
            BCViewHelper.Api.ShowLoading();
            BCGameService.Api.FriendGetList(delegate (Dictionary<string, object> response)
            {
                // FriendData is parsed from the response and then receives one FriendCellData per
                // entry in "items"; a missing "items" leaves the list as parsed.
                FriendData data = new FriendData(response);
                data.IsUpdatedFriendList = true;
                List<object> items = Utils.Get<List<object>>(response, "items");
                if (items != null)
                {
                    foreach (Dictionary<string, object> item in items)
                    {
                        data.ListFriend.Add(new FriendCellData(item));
                    }
                }
                BCViewHelper.Api.Popup.Show("FriendView", delegate (GameObject go)
                {
                    BCFriendView view = go.GetComponent<BCFriendView>();
                    if (view != null)
                    {
                        view.SetData(data);
                    }
                    BCViewHelper.Api.HideLoading();
                });
            });
        }

        /// <summary>
        /// The loading indicator is shown once here, and each handled action hides it in its server
        /// callback after invoking onCompleteAction.
        /// </summary>
        public void FriendDoAction(int playerId, string nick, EnumFriendAction action, System.Action onCompleteAction)
        {
            BCViewHelper.Api.ShowLoading();
            switch (action)
            {
                case EnumFriendAction.AcceptRequest:
                    {
                        BCGameService.Api.FriendAcceptRequest(playerId, delegate (Dictionary<string, object> response) {
                            if (onCompleteAction != null)
                            {
                                onCompleteAction.Invoke();
                            }
                            BCViewHelper.Api.HideLoading();
                        });
                        break;
                    }
                case EnumFriendAction.SendRequest:
                    {
                        BCGameService.Api.FriendSendRequest(playerId, delegate (Dictionary<string, object> response) {
                            if (onCompleteAction != null)
                            {
                                onCompleteAction.Invoke();
                            }
                            BCViewHelper.Api.HideLoading();
                        });
                        break;
                    }
                case EnumFriendAction.DenyRequest:
                    {
                        BCGameService.Api.FriendDenyRequest(playerId, delegate (Dictionary<string, object> response) {
                            if (onCompleteAction != null)
                            {
                                onCompleteAction.Invoke();
                            }
                            BCViewHelper.Api.HideLoading();
                        });
                        break;
                    }
                case EnumFriendAction.ReceiveGift:
                    {
                        BCGameService.Api.FriendReceiveGift(playerId, delegate (Dictionary<string, object> response) {
                            if (onCompleteAction != null)
                            {
                                onCompleteAction.Invoke();
                            }
                            // The fly text is filled with the received quantity, the localised
                            // item name and the friend's nick, in that order.
                            string quantityText = Utils.Get<int>(response, "quantity").ToString();
                            string itemName = LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + Utils.Get<string>(response, "name"));
                            string text = LanguageManager.api.GetKey("ID_GUI_FRIEND_RECIEVE_GIFT_MESSAGE", new string[] { quantityText, itemName, nick });
                            BCViewHelper.Api.ShowFlyText(text, Color.white, 30, 2, 100);
                            BCViewHelper.Api.HideLoading();
                        });
                        break;
                    }
                case EnumFriendAction.SendGift:
                    {
                        BCGameService.Api.FriendSendGift(playerId, delegate (Dictionary<string, object> response) {
                            if (onCompleteAction != null)
                            {
                                onCompleteAction.Invoke();
                            }
                            // Uses the same three parameters as the receive message, but with the
                            // send-gift text key.
                            string quantityText = Utils.Get<int>(response, "quantity").ToString();
                            string itemName = LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + Utils.Get<string>(response, "name"));
                            string text = LanguageManager.api.GetKey("ID_GUI_FRIEND_SEND_GIFT_MESSAGE", new string[] { quantityText, itemName, nick });
                            BCViewHelper.Api.ShowFlyText(text, Color.white, 30, 2, 100);
                            BCViewHelper.Api.HideLoading();
                        });
                        break;
                    }
                case EnumFriendAction.UnFriend:
                    {
                        BCGameService.Api.FriendRemove(playerId, delegate (Dictionary<string, object> response) {
                            if (onCompleteAction != null)
                            {
                                onCompleteAction.Invoke();
                            }
                            BCViewHelper.Api.HideLoading();
                        });
                        break;
                    }
            }
        }

        public void iapInit(List<string> packetGemIds, List<string> packetGoldIds)
        {
        }

        /// <summary>
        /// Starts a store purchase for packetId and passes the success flag and receipt id to the
        /// callback when it is given; isGem is not read.
        /// </summary>
        public void iapGetToken(string packetId, bool isGem = false, System.Action<bool, string> onCompleteAction = null)
        {
            System.Action<bool, string> onCompleteActionTemp = onCompleteAction;

            IapManager.Api.BuyProductID(packetId, delegate (bool isSuccess, string receiptId)
            {
                if (onCompleteActionTemp != null)
                {
                    onCompleteActionTemp(isSuccess, receiptId);
                }
            });
        }
    }
}
