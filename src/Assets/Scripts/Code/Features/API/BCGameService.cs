/*
 * Routes the client's game requests through one lazily created singleton derived from
 * BCBaseService. Init must run before any request: it points BCWebService at the configured web
 * URL, registers the caller's response and disconnect handlers on BCFeatureClient, keeps that
 * client as SFConnection, and forwards its retry, resume and ping events to this class's public
 * callback fields. Account actions (register, the login variants, password and captcha calls,
 * Facebook linking) go through SendWebRequest, and each login variant ends in OnLoginWithData,
 * which parses the account and opens the feature-server session with LoginSmartFox. Most in-game
 * actions call SendServerRequest with an action name followed by alternating key/value pairs and
 * hand the raw response dictionary to the caller's callback. First-open and first-login flags
 * persist in UnityEngine.PlayerPrefs, so they survive restarts.
 */
using System;
using System.Collections.Generic;

namespace Studio.BC
{
    /// <summary>
    /// Client-side handle to Server
    /// </summary>
    public class BCGameService : BCBaseService
    {
        /// <summary>
        /// Singleton Instance.
        /// </summary>
        private static BCGameService _api = null;
        

        /// <summary>
        /// Return BCGameService Api Object
        /// </summary>
        public static BCGameService Api
        {
            get
            {
                // Built on the first read of Api, and every later read returns that same object.
                // Callbacks assigned on it and the SFConnection set by Init are therefore shared
                // by all callers.
                if (_api == null)
                {
                    _api = new BCGameService();
                }
                return _api;
            }
        }

        /// <summary>
        /// Colback when retry login. I = current step retry.
        /// </summary>
        public Action<int> OnConnectionRetryAction;

        /// <summary>
        /// Colback to check connect to server success
        /// </summary>
        public Action OnConnectionResumAction;

        /// <summary>
        /// Lag between client and server.
        /// </summary>
        public Action<int> OnPingPongAction;

        /// <summary>
        /// Init Api data.
        /// </summary>
        /// <param name="onServerResponse">Colback with key and data</param>
        /// <param name="onDisconnect">Connect to server fail if has error message.</param> 
        public override void Init(Action<string, Dictionary<string, object>, Action<Dictionary<string, object>>> onServerResponse, Action<string, string> onDisconnect, Action<string, Dictionary<string, object>> onWebResponse, Action<string, Dictionary<string, object>> onWebserviceError = null)
        {
            //! Init webservice
            BCWebService.Api.Init(BCConfig.Api.WebUrl, onWebResponse, onWebserviceError);

            //! Init feature client(Smartfox).
            BCFeatureClient.Api.RegisterDispatchEvent(onServerResponse, onDisconnect);

            //! Assign singleton smartfox instance.
            SFConnection = BCFeatureClient.Api;

            //! setup on connection retry colback
            SFConnection.OnConnectionRetryAction = (i) =>
            {
                // The lambda reads OnConnectionRetryAction when the event fires, not when Init
                // runs. A handler assigned after Init is still reached, and while the field is
                // null the retry step number is dropped.
                if (OnConnectionRetryAction != null)
                {
                    OnConnectionRetryAction(i);
                }
            };

            //! setup on Connection Resum Action colback
            SFConnection.OnConnectionResumAction = () =>
            {
                // Same late-bound forwarding as the retry event: OnConnectionResumAction is looked
                // up each time the connection reports that it has resumed.
                if (OnConnectionResumAction != null)
                {
                    OnConnectionResumAction();
                }
            };

            //! PingPong result
            SFConnection.OnPingPongAction = (lagValue) =>
            {
                // The lag value from the connection is passed on unchanged to whatever
                // OnPingPongAction holds at that moment, or ignored if nothing is assigned.
                if (OnPingPongAction != null)
                {
                    OnPingPongAction(lagValue);
                }
            };
        }

        /// <summary>
        /// Reports the device to the web service once per install, keyed by the PlayerPrefs flag
        /// "UPDATE_FIRST_OPEN".
        /// </summary>
        public void CheckFirstOpen()
        {
            // Once the flag exists, the method does nothing, so calling it on every launch sends
            // at most one successful report.
            if (!UnityEngine.PlayerPrefs.HasKey("UPDATE_FIRST_OPEN"))
            {
                var deviceId = Utils.GetDeviceUniqueIdentifier();
                SendWebRequest(
                    (dataResponse) =>
                    {
                        // The flag is written only inside the success callback. Until a success
                        // response arrives, each call sends the request again. Save() flushes the
                        // value to disk so a crash right after does not lose it.
                        UnityEngine.PlayerPrefs.SetInt("UPDATE_FIRST_OPEN", 1);
                        UnityEngine.PlayerPrefs.Save();
                    }
                    ,
                    "UPDATE_FIRST_OPEN",
                    "deviceId", Utils.GetDeviceUniqueIdentifier()
                    );
            }

        }

        /// <summary>
        /// Returns true while the "is_first_login" key has never been written, that is, until
        /// SetFirstLogin has run once on this device.
        /// </summary>
        public bool CheckFirstLogin()
        {
            return !UnityEngine.PlayerPrefs.HasKey("is_first_login");
        }

        /// <summary>
        /// Writes the first-login flag at most once. The HasKey guard makes repeated calls after
        /// the first a no-op, so Save() is not repeated.
        /// </summary>
        public void SetFirstLogin()
        {
            if (!UnityEngine.PlayerPrefs.HasKey("is_first_login"))
            {
                UnityEngine.PlayerPrefs.SetInt("is_first_login", 1);
                UnityEngine.PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Shows the loading indicator, then posts a REGISTER request with the credentials, nick,
        /// configured game OS and captcha id/answer. The captcha id comes from GetCaptcha's
        /// callback. Both the success and error callbacks run the same steps, so the caller
        /// receives either response and must check "ec" itself.
        /// </summary>
        public void Register(string userName, string nickName, string password, string confirmPassword, string phone, string email, string captchaID, string captcha, Action<Dictionary<string, object>> OnCompleteAction = null)
        {
            BCViewHelper.Api.ShowLoading();
            this.SendWebRequest(
                    (dataResponse) =>
                    {
                        // A non-zero "ec" marks a failure. Its "message" value is treated as a
                        // localisation key and shown through LanguageManager, but the callback
                        // still runs afterwards.
                        int statusCode = Utils.Get<int>(dataResponse, "ec");
                        if (statusCode != 0)
                        {
                            string message = Utils.Get<string>(dataResponse, "message");
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
                        }
                        DebugX.Log(Utils.DeepTrace(dataResponse));

                        //! send call back action
                        if (OnCompleteAction != null)
                        {
                            // OnCompleteAction is optional. When given, it receives the full
                            // response dictionary whether or not registration succeeded.
                            OnCompleteAction(dataResponse);
                        }

                        // The loading indicator is hidden last, after the caller's callback, so
                        // anything the callback shows appears while loading is still visible.
                        BCViewHelper.Api.HideLoading();
                    }
                    ,
                    (dataErrorResponse) =>
                    {
                        // Error responses are handled exactly like success responses: message box
                        // on non-zero "ec", debug trace, optional callback, then hide loading.
                        int statusCode = Utils.Get<int>(dataErrorResponse, "ec");
                        if (statusCode != 0)
                        {
                            string message = Utils.Get<string>(dataErrorResponse, "message");
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
                        }
                        DebugX.Log(Utils.DeepTrace(dataErrorResponse));
                        //! send call back action
                        if (OnCompleteAction != null)
                        {
                            OnCompleteAction(dataErrorResponse);
                        }

                        BCViewHelper.Api.HideLoading();
                    }
                    ,
                    ServerAction.REGISTER.ToString(),
                    "username", userName,
                    "password", password,
                    "confirmPassword", confirmPassword,
                    "nick", nickName,
                    "gameOS", BCConfig.Api.M_gameOS,
                    "cId", captchaID,
                    "captcha", captcha
                    );
        }
        
        /// <summary>
        /// Posts a FORGOT_PASSWORD request for the given user name and email. OnCompleteAction
        /// takes no data and is called only when the response "code" is 0.
        /// </summary>
        public void ForgotPassword(string userName, string email,Action OnCompleteAction)
        {
            //! show loading
            BCViewHelper.Api.ShowLoading();

            //! send request to webservice
            this.SendWebRequest(
                (dataResponse) =>
                {
                    //! hide loading
                    BCViewHelper.Api.HideLoading();

                    // This action reads "code" rather than the "ec" field used by Register. A
                    // non-zero value shows the localised message.
                    int code = Utils.Get<int>(dataResponse, "code");
                    if (code != 0)
                    {
                        string message = Utils.Get<string>(dataResponse, "message");
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));                       
                        // Returning here skips OnCompleteAction, so on failure the caller only
                        // sees the message box. Loading was already hidden at the top of the
                        // callback.
                        return;
                    }

                    //! forgot passsword success
                    if (OnCompleteAction != null)
                    {
                        OnCompleteAction();
                    }

                },
                ServerAction.FORGOT_PASSWORD.ToString(),
                "username", userName,
                "email", email
                );
        }

		/// <summary>
		/// Username/password login. On success it marks the first login, stores the credentials in
		/// AccountInfo and continues into OnLoginWithData. Loading is shown here, and this method
		/// does not hide it.
		/// </summary>
		public void LoginServer(string username, string password, EnumUserType accountType)
        {
            //! show loading
            BCViewHelper.Api.ShowLoading();
            // The "is_first_login" value is computed when this argument list is built, before the
            // response arrives. On a fresh install it sends 1; after the first successful login
            // SetFirstLogin has written the key, so later logins send 0.
            this.SendWebRequest(
                (dataResponse) =>
                {
                    //! Check first login
                    if (CheckFirstLogin())
                    {
                        SetFirstLogin();
                    }

                    //! set account informatication
                    BCModel.Api.AccountInfo.UserLoginType = EnumUserType.Normal;
					// The credentials are stored before OnLoginWithData runs, so the LoginSmartFox
					// call inside it sees this login's user name in AccountInfo.BaseUserName,
					// unless the Parse call there replaces it.
					BCModel.Api.AccountInfo.BaseUserName = username;
					BCModel.Api.AccountInfo.BasePassword = password;
					OnLoginWithData(dataResponse);
                }
                ,
                ServerAction.LOGIN.ToString(),
                "username", username,
                "password", password,
                "is_first_login", CheckFirstLogin() ? 1 : 0,
                "accountType", (int)accountType,
                "gameOS", BCConfig.Api.M_gameOS
                );
        }
        /// <summary>
        /// Facebook login in two modes. With a non-empty accessToken it posts LOGIN directly. With
        /// an empty one it first runs the Facebook SDK login through BCFacebook and then posts
        /// LOGIN with the token it returns.
        /// </summary>
        public void LoginFacebook(string accessToken = "")
        {
            BCViewHelper.Api.ShowLoading();
            // The direct path also sends the Firebase referral and deep link URLs held by
            // FirebaseDynamicLinks at call time. The SDK path below does not send them.
            if (!string.IsNullOrEmpty(accessToken))
            {
                //! login with access token
                this.SendWebRequest(
                    (dataResponse) =>
                    {
                        //! Check first login
                        if (CheckFirstLogin())
                        {
                            SetFirstLogin();
                        }

                        OnLoginWithData(dataResponse);
                        // The token is stored only after OnLoginWithData returns, so code running
                        // inside that call still sees the previous FBAccessToken.
                        BCModel.Api.AccountInfo.FBAccessToken = accessToken;
                    }
                    ,
                    (error) =>
                    {
                        // An error flagged "isExpiredToken" means the saved token can no longer be
                        // used. The method then calls itself with no token, which takes the SDK
                        // branch and asks Facebook for a fresh one.
                        bool isExpiredToken = Utils.Get<bool>(error, "isExpiredToken");
                        if (isExpiredToken)
                        {
                            // The recursive call shows loading again before starting the SDK
                            // login. Any other error shows its localised message instead.
                            LoginFacebook();
                        }
                        else
                        {
                            string message = Utils.Get<string>(error, "message");
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
                            BCViewHelper.Api.HideLoading();
                        }
                        BCViewHelper.Api.HideLoading();
                    }
                    ,
                    ServerAction.LOGIN.ToString(),
                    "facebookToken", accessToken,
                    "is_first_login", CheckFirstLogin() ? 1 : 0,
                    "accountType", (int)EnumUserType.Facebook,
                    "gameOS", BCConfig.Api.M_gameOS,
                    "ref_url", FirebaseDynamicLinks.Api.refLinkUrl,
                    "deep_url", FirebaseDynamicLinks.Api.deepLinkUrl);
            }
            else
            {
                // The callback receives the new token and its expiry time. The permissions
                // requested come from BCConfig.Api.FBPermissions.
                BCFacebook.Api.Login((token, expired) =>
                {
                    // An empty token from the SDK is treated as a failed or cancelled login: an
                    // error message is shown, loading is hidden and no request is sent.
                    if (string.IsNullOrEmpty(token))
                    {
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_LOGIN_FACEBOOK_ERROR"));
                        BCViewHelper.Api.HideLoading();
                    }
                    else
                    {
                        //! login with new fb token
                        this.SendWebRequest(
                        (dataResponse) =>
                        {
                            //! Check first login
                            if (CheckFirstLogin())
                            {
                                SetFirstLogin();
                            }

                            OnLoginWithData(dataResponse);
                            BCModel.Api.AccountInfo.FBAccessToken = token;
                            BCModel.Api.AccountInfo.UserLoginType = EnumUserType.Facebook;
                            // The expiry from the SDK is kept in AccountInfo next to the token and
                            // the Facebook login type, all written after OnLoginWithData has run.
                            BCModel.Api.AccountInfo.FBTokenExpiredTime = expired;
                        }
                        ,
                        ServerAction.LOGIN.ToString(),
                        "facebookToken", token,
                        "is_first_login", (CheckFirstLogin() ? 1 : 0),
                        "accountType", (int)EnumUserType.Facebook,
                        "gameOS", BCConfig.Api.M_gameOS
                        );
                    }
                }, BCConfig.Api.FBPermissions);
            }
        }

        /// <summary>
        /// Same LOGIN request and success handling as the SDK branch of LoginFacebook, but the
        /// token and expiry are supplied by the caller. This method does not call ShowLoading.
        /// </summary>
        public void LoginFacebookViaWebGL(string token, DateTime expireTime)
        {
            this.SendWebRequest(
                (dataResponse) =>
                {
                    //! Check first login
                    if (CheckFirstLogin())
                    {
                        SetFirstLogin();
                    }

                    OnLoginWithData(dataResponse);
                    BCModel.Api.AccountInfo.FBAccessToken = token;
                    BCModel.Api.AccountInfo.UserLoginType = EnumUserType.Facebook;
                    BCModel.Api.AccountInfo.FBTokenExpiredTime = expireTime;
                }
                ,
                ServerAction.LOGIN.ToString(),
                "facebookToken", token,
                "is_first_login", (CheckFirstLogin() ? 1 : 0),
                "accountType", (int)EnumUserType.Facebook,
                "gameOS", BCConfig.Api.M_gameOS
                );
        }

        /// <summary>
        /// Guest login tied to this device: sends the device identifier plus whatever BaseUserName
        /// AccountInfo holds at call time, with account type Trial.
        /// </summary>
        public void LoginDevice()
        {
            //! show loading
            BCViewHelper.Api.ShowLoading();

            // Read once before the request so the identifier sent matches the one for this login
            // attempt.
            string deviceId = Utils.GetDeviceUniqueIdentifier();

            this.SendWebRequest(
                (dataResponse) =>
                {
                    //! Check first login
                    if (CheckFirstLogin())
                    {
                        SetFirstLogin();
                    }

                    OnLoginWithData(dataResponse);
                    // The login type is set to Trial only after OnLoginWithData, so during that
                    // call UserLoginType still holds its previous value.
                    BCModel.Api.AccountInfo.UserLoginType = EnumUserType.Trial;
                }
                ,
                ServerAction.LOGIN.ToString(),
                "username", BCModel.Api.AccountInfo.BaseUserName,
                "is_first_login", CheckFirstLogin() ? 1 : 0,
                "deviceId", deviceId,
                "accountType", (int)EnumUserType.Trial,
                "gameOS", BCConfig.Api.M_gameOS
                );
        }

        /// <summary>
        /// Fetches a new captcha. The callback receives the captcha id first and the image URL
        /// second, and the id is what Register expects as captchaID.
        /// </summary>
        public void GetCaptcha(Action<string,string> OnCompleteAction)
        {
            this.SendWebRequest(
                (dataResponse) =>
                {
                    string Url = Utils.Get<string>(dataResponse, "url");
                    string cId = Utils.Get<string>(dataResponse, "cId");

                    if (OnCompleteAction!=null)
                    {
                        // The argument order differs from the read order above: cId comes before
                        // Url.
                        OnCompleteAction(cId, Url);
                    }
                }
                ,
                ServerAction.GET_CAPTCHA_INFO.ToString()
                );
        }
        /// <summary>
        /// OnLoginWithData.
        /// </summary>
        /// <param name="data"></param>
		private void OnLoginWithData(Dictionary<string, object> data)
		{
			//! Setup user data
			BCModel.Api.AccountInfo.Parse(data);
            //! Check has deeplink
            FirebaseDynamicLinks.Api.UpdateDeepLink();
            //! Check has reflink
            FirebaseDynamicLinks.Api.UpdateRefLink();
            //! Track user OS for analytic
            FirebaseDynamicLinks.Api.TrackingUserOS(Utils.GetGameOS());

			//! connect smartfox
			this.LoginSmartFox(BCModel.Api.AccountInfo.CurrentServer.Ip,
			BCModel.Api.AccountInfo.CurrentServer.Port,
			BCModel.Api.AccountInfo.BaseUserName,
			BCModel.Api.AccountInfo.LoginToken,
            BCModel.Api.AccountInfo.CurrentServer.Id,
            BCModel.Api.AccountInfo.CurrentServer.Zone,
            BCConfig.Api.M_Language,
            BCConfig.Api.M_VersionCode);
		}
        

        /// <summary>
        /// Create player
        /// </summary>
        public void CreatePlayer()
        {
            // Uses the overload without a callback, so any reply arrives through the server
            // response handler passed to Init. The server id, user name, nick and user id are read
            // from AccountInfo, so this only makes sense after a login has filled them in.
            this.SendServerRequest(
                ServerAction.CREATE_CHARACTER.ToString(),
                "serverId", BCModel.Api.AccountInfo.CurrentServer.Id,
                "username", BCModel.Api.AccountInfo.BaseUserName,
                "nick", BCModel.Api.AccountInfo.Nick,
                "wId", BCModel.Api.AccountInfo.UserId);
        }

        /// <summary>
        /// Login game web socket
        /// </summary>
        public void LoginWebGame()
        {
            // Passes null as the success callback, so this code does nothing with the reply. The
            // player id comes from Player.InfoBase rather than AccountInfo.
            this.SendWebRequest(
                null
                ,
                ServerAction.LOGIN_GAME.ToString(),
                "uid", BCModel.Api.Player.InfoBase.PlayerId,
                "gameServerId", BCModel.Api.AccountInfo.CurrentServer.Id);
        }

        /// <summary>
        /// Get time server.
        /// </summary>
        /// <param name="onCompleteAction"></param>
        public void GetTimeServer(Action<Dictionary<string,object>> onCompleteAction)
        {
            // Forwards the caller's callback unchanged, so it receives the raw response
            // dictionary.
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.GET_TIME_SERVER.ToString());
        }

        /// <summary>
        /// Get all mail
        /// </summary>
        /// <param name="onCompleteAction"></param>
        public void MailGetAll(Action<Dictionary<string, object>> onCompleteAction)
        {
            // Each mail method below is a thin SendServerRequest wrapper: the caller's callback
            // receives the raw response, and per-mail actions identify the mail with "id".
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.GET_ALL_MAIL.ToString());
        }

        /// <summary>
        /// MailRead
        /// </summary>
        /// <param name="id"></param>
        /// <param name="onCompleteAction"></param>
        public void MailRead(int id, Action<Dictionary<string, object>> onCompleteAction)
        {
            // The mail id is sent as an int under the key "id". Whether it exists is decided by
            // the server, not checked here.
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.MAIL_READ.ToString(),
                "id", id
                );
        }

        /// <summary>
        /// The "All" variants send no arguments and act on every mail the server holds for the
        /// player.
        /// </summary>
        public void MailReadAll(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.MAIL_READ_ALL.ToString()
                );
        }

        /// <summary>
        /// MAIL_RECEIVE targets one mail by id, parallel to MAIL_READ and MAIL_DELETE.
        /// </summary>
        public void MailReceive(int id, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.MAIL_RECEIVE.ToString(),
                "id", id
                );
        }

        public void MailReceiveAll(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.MAIL_RECEIVE_ALL.ToString()
                );
        }

        /// <summary>
        /// Deletion by id. MailDeleteAll below is the argument-free counterpart.
        /// </summary>
        public void MailDelete(int id, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.MAIL_DELETE.ToString(),
                "id", id
                );
        }

        public void MailDeleteAll(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.MAIL_DELETE_ALL.ToString()
                );
        }

        /// <summary>
        /// Sends the AccountInfo login token as "webServiceToken" together with the old and new
        /// passwords. The callback receives the response unchanged, and result checking is left to
        /// the caller.
        /// </summary>
        public void ChangePassword(string password,string newPassword,Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendWebRequest(
                (response) =>
                {
                    if (onCompleteAction != null)
                    {
                        onCompleteAction(response);
                    }
                },
                ServerAction.CHANGE_PASSWORD.ToString(),
                "webServiceToken",BCModel.Api.AccountInfo.LoginToken,
                "password", password,
                "newPassword", newPassword 
                );
        }

        /// <summary>
        /// Uses the same token scheme as ChangePassword and also sends the current server id. The
        /// response is passed straight to onCompleteAction.
        /// </summary>
        public void ChangePhoneAndCmnd(string phone, string cmnd, string email, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendWebRequest(
                (response) =>
                {
                    if (onCompleteAction != null)
                    {
                        onCompleteAction(response);
                    }
                },
                ServerAction.CHANGE_PHONE_AND_CMND.ToString(),
                "webServiceToken", BCModel.Api.AccountInfo.LoginToken,
                "phone", phone,
                "cmnd", cmnd,
                "email", email,
                "serverId", BCModel.Api.AccountInfo.CurrentServer.Id
                );
        }

        /// <summary>
        /// Links the logged-in account to Facebook with the given token. On success the caller's
        /// callback gets the response.
        /// </summary>
        public void SyncAccountToFB(string fbToken, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendWebRequest(
                (response) =>
                {
                    if (onCompleteAction != null)
                    {
                        onCompleteAction(response);
                    }
                }
                ,
                (error) =>
                {
                    // If the server says the Facebook token expired, the method runs the SDK login
                    // and then calls itself with the new token. The caller's callback only runs
                    // once a link attempt succeeds.
                    bool isExpiredToken = Utils.Get<bool>(error, "isExpiredToken");
                    if (isExpiredToken)
                    {
                        BCFacebook.Api.Login((newToken, expired) =>
                        {
                            // The new token is used as received. Its expiry value is not stored
                            // here, unlike in the login methods.
                            SyncAccountToFB(newToken, onCompleteAction);
                        }, BCConfig.Api.FBPermissions);
                    }
                    else
                    {
                        // Other errors show the localised message and hide loading.
                        // onCompleteAction is not called in this case.
                        string message = Utils.Get<string>(error, "message");
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(message));
                        BCViewHelper.Api.HideLoading();
                    }
                }
                ,
                ServerAction.LINK_ACCOUNT.ToString(),
                "webServiceToken", BCModel.Api.AccountInfo.LoginToken,
                "facebookToken", fbToken,
                "gameServerId", BCModel.Api.AccountInfo.CurrentServer.Id
                );
        }
        #region INTERACTIVE_PLAYER
        /// <summary>
        /// The quest and achievement calls below are server requests whose raw responses go to the
        /// caller. Reward claims identify the entry by an int id.
        /// </summary>
        public void GetLifeQuest(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.GET_LIST_LIFE_QUEST.ToString()
                );
        }

        /// <summary>
        /// The id is sent under the key "id".
        /// </summary>
        public void ReceiveLifeQuestReward(int id, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.RECEIVE_LIFE_QUEST_REWAWRD.ToString(),
                "id", id);
        }

        public void GetListAchievement(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.GET_LIST_ACHIEVEMENT.ToString()
                );
        }

        /// <summary>
        /// Unlike the quest reward call, the achievement id is sent under the key "uaId".
        /// </summary>
        public void ReceiveAchievementReward(int id, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                 onCompleteAction,
                 ServerAction.RECEIVE_ACHIEVEMENT_REWAWRD.ToString(),
                 "uaId", id
                 );
        }

        /// <summary>
        /// The new nick is sent as given. Any length or content rules are left to the server.
        /// </summary>
        public void ChangeUserNick(string nick, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.CHANGE_USER_NICK.ToString(),
                "nick", nick
                );
        }

        /// <summary>
        /// Gift codes go through the web service, identified by Player.InfoBase.PlayerId as "uid"
        /// and the current server id.
        /// </summary>
        public void SendGiftCode(string code, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendWebRequest(
                onCompleteAction,
                ServerAction.USER_USE_CODE.ToString(),
                "code", code,
                "uid", BCModel.Api.Player.InfoBase.PlayerId,
                "gameServerId", BCModel.Api.AccountInfo.CurrentServer.Id);
        }

        /// <summary>
        /// Selects which achievement title to show, by id.
        /// </summary>
        public void SendAchievementTitle(int id, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.CHANGE_ACHIEVEMENT_TITLE.ToString(),
                "id", id
                );
        }

        /// <summary>
        /// Only Consumable items produce a request. For any other EnumItemType nothing is sent and
        /// onCompleteAction is never invoked, so callers waiting on it for those types get no
        /// reply.
        /// </summary>
        public void InventoryUseItem(int id,int quantity,EnumItemType type,Action<Dictionary<string, object>> onCompleteAction)
        {
            switch (type)
            {
                case EnumItemType.Consumable:
                    this.SendServerRequest(
                        onCompleteAction,
                        ServerAction.USE_CONSUMABLE_ITEM.ToString(),
                        "id", id,
                        "quantity", quantity
                        );
                    break;
                // Non-consumable types fall through here without any request or callback.
                default:
                    break;
            }
        }

        /// <summary>
        /// The avatar id is a string, unlike the int ids elsewhere, and the callback is optional.
        /// </summary>
        public void ChangeAvatar(string id, Action<Dictionary<string, object>> onCompleteAction = null)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.CHANGE_AVATAR.ToString(),
                "id", id
                );
        }

        /// <summary>
        /// Sends the shop item id and quantity.
        /// </summary>
        public void BuyShopItem(int id,int quantity,Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.BUY_SHOP_ITEM.ToString(),
                "id", id,
                "quantity", quantity
                );
        }

        /// <summary>
        /// The int type selects which leaderboard the server returns.
        /// </summary>
        public void GetLeaderboard(int type,Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.GET_LEADERBOARD.ToString(),
                "type", type
                );
        }

        public void GetListEvent(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.GET_EVENT_SUMMARY.ToString()
                );
        }

        /// <summary>
        /// The event calls identify an event by its int type. Reward claims also send the specific
        /// eventDetailId.
        /// </summary>
        public void GetEventDetail(int type,Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.GET_EVENTS_DETAIL.ToString(),
                "type",type);
        }

        /// <summary>
        /// Both type and eventDetailId are needed to pick the reward row.
        /// </summary>
        public void ReceiveEventReward(int type,int eventDetailId,Action<Dictionary<string,object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.RECEIVE_REWARD_EVENT.ToString(),
                "type",type,"eventDetailId",eventDetailId);
        }

        public void GetTopEventLeatherBoard(int type,Action<Dictionary<string,object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.GET_TOP_EVENT_LEADERBOARD.ToString(),"type",type);

        }
        /// <summary>
        /// The id is sent under the key "event_id" rather than "eventDetailId".
        /// </summary>
        public void ReceiveFirstChargeReward(int eventDetailId, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.RECEIVE_EVENT_PAYMENT_FIRST_TIME_REWARD.ToString(),"event_id",eventDetailId);
        }

        public void GetVipInfo(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.OPEN_VIP_INFO.ToString()
                );
        }

        public void GetListPaymentIAPInfo(Action<Dictionary<string, object>> onCompleteAction)
        {
            // Payment calls use constants from paymentkey instead of a ServerAction name.
            this.SendServerRequest(onCompleteAction, paymentkey.GET_LIST_PAYMENT_IAP_INFO);
        }

        public void PaymentIAP(int id, string receipt, Action<Dictionary<string, object>> onCompleteAction)
        {
            // The store receipt string is sent under the key held in paymentkey.receip, next to
            // the product "id".
            this.SendServerRequest(onCompleteAction, paymentkey.PAYMENT_IAP, "id", id, paymentkey.receip, receipt);
        }

        /// <summary>
        /// The challenge, tournament and PK queries go through the web service and identify the
        /// user with AccountInfo.UserId, unlike SendGiftCode which sends the player id.
        /// </summary>
        public void GetListChallenge(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendWebRequest(
                onCompleteAction,
                ServerAction.GET_CHALLENGE_GAME_INFO.ToString(),
                "uid",BCModel.Api.AccountInfo.UserId,
                "serverId",BCModel.Api.AccountInfo.CurrentServer.Id
                );
        }

        /// <summary>
        /// Same request shape as GetListChallenge, with a different action.
        /// </summary>
        public void GetTournamentInfo(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendWebRequest(
                onCompleteAction,
                ServerAction.GET_TOURNAMENT_INFO.ToString(),
                "uid",BCModel.Api.AccountInfo.UserId,
                "serverId",BCModel.Api.AccountInfo.CurrentServer.Id
                );
        }

        /// <summary>
        /// Same request shape, for PK info.
        /// </summary>
        public void GetPKInfo(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendWebRequest(
                 onCompleteAction,
                 ServerAction.GET_PK_INFO.ToString(),
                 "uid", BCModel.Api.AccountInfo.UserId,
                 "serverId", BCModel.Api.AccountInfo.CurrentServer.Id);
        }

        /// <summary>
        /// Gun group purchase with a local VIP check against the cached skin config before any
        /// request is sent.
        /// </summary>
        public void BuyGunGroup(int groupID,Action<Dictionary<string, object>> onCompleteAction)
        {
            // Example: VIPLevel 3 and RequireVIP 3 pass, and the request is sent. VIPLevel 2
            // against RequireVIP 3 fails and only shows the message. The group is looked up by id
            // in the cache each time it is used.
            if (BCModel.Api.Player.InfoBase.VIPLevel>=BCCache.Api.DataConfig.Skins.GetGunGroupBaseOnGunGroupID(groupID).RequireVIP)
            {
                DebugX.Log(BCModel.Api.Player.InfoBase.VIPLevel + "; " + BCCache.Api.DataConfig.Skins.GetGunGroupBaseOnGunGroupID(groupID).RequireVIP);
                this.SendServerRequest(
                onCompleteAction,
                ServerAction.BUY_GUNGROUP.ToString(),
                "id", groupID
                );
            }
            else
            {
                // When the VIP check fails, no request is sent and onCompleteAction is never
                // called.
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_NOT_ENOUGH_VIP"));
            }
            
        }

        public void BuyGun(int gunID,Action<Dictionary<string,object>> onCompleteAction)
        {
            // Same VIP rule as BuyGunGroup, read from the single gun's config entry (RequireVip).
            if (BCModel.Api.Player.InfoBase.VIPLevel >= BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunID).RequireVip)
            {
                this.SendServerRequest(onCompleteAction,ServerAction.BUY_GUN.ToString(),"id",gunID);
            }
            else
            {
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_NOT_ENOUGH_VIP"));
            }
        }

        /// <summary>
        /// Wing, frame and border purchases have no local VIP check. Any requirement is left to the
        /// server.
        /// </summary>
        public void BuyWing(int wingID,Action<Dictionary<string,object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.BUY_WING.ToString(),"id",wingID);
        }

        public void BuyFrame(int frameID,Action<Dictionary<string,object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.BUY_FRAME.ToString(),"id",frameID);
        }

        public void BuyBorder(int borderID, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction, ServerAction.BUY_BORDER.ToString(), "id", borderID);
        }

        /// <summary>
        /// The Change* methods equip an already owned item by id. Each one sends only the id under
        /// "id".
        /// </summary>
        public void ChangeGunGroup(int gunGroupID,Action<Dictionary<string,object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.CHANGE_GUN_GROUP.ToString(),"id",gunGroupID);
        }

        public void ChangeGun(int gunID, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction, ServerAction.CHANGE_GUN.ToString(), "id", gunID);
        }

        public void ChangeWing(int wingID,Action<Dictionary<string,object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction, ServerAction.CHANGE_WING.ToString(), "id", wingID);
        }

        public void ChangeFrame(int frameID,Action<Dictionary<string,object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction, ServerAction.CHANGE_FRAME.ToString(), "id", frameID);
        }

        public void ChangeBorder(int borderID, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction, ServerAction.CHANGE_BORDER.ToString(), "id", borderID);
        }

        /// <summary>
        /// Replaces the contents of SecretKeys with the "key1"–"key3" values read from data.
        /// </summary>
        public void ChangeSecretKeys(Dictionary<string, object> data)
        {
            // Clearing first means each call replaces the previous three entries instead of adding
            // to them.
            SecretKeys.Clear();
            SecretKeys.Add("key1", Utils.Get<string>(data, "key1"));
            SecretKeys.Add("key2", Utils.Get<string>(data, "key2"));
            SecretKeys.Add("key3", Utils.Get<string>(data, "key3"));
        }

        /// <summary>
        /// The callback comes first here and the target user id is sent under "UserID".
        /// </summary>
        public void GetOtherUserInfo(Action<Dictionary<string,object>> onCompleteAction,int userID)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.GET_OTHER_USER_INFO.ToString(),
                "UserID",userID);
        }

        /// <summary>
        /// Sends the target user and item as "UserID" and "ItemID".
        /// </summary>
        public void SendOtherUserGift(Action<Dictionary<string, object>> onCompleteAction,int targetUserID,int itemID)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.USER_SEND_GIFT.ToString(),"UserID",targetUserID,
                "ItemID",itemID);
        }

        /// <summary>
        /// No arguments. The response goes straight to the caller.
        /// </summary>
        public void GetUserInfoFullViewNotify(Action<Dictionary<string,object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction,ServerAction.USER_INFO_FULL_VIEW_NOTIFY.ToString());
        }

        /// <summary>
        /// Uses the overload without a callback. type defaults to 1 when omitted.
        /// </summary>
        public void ExtendServerJoined(int type = 1)
        {
            SendServerRequest(
                ServerAction.JOINED_EXTEND_SERVER.ToString(),
                "type", type);
        }

        /// <summary>
        /// Counterpart of ExtendServerJoined, with the same default type of 1.
        /// </summary>
        public void ExtendServerLeft(int type = 1)
        {
            this.SendServerRequest(
                ServerAction.LEFT_EXTEND_SERVER.ToString(),
                "type", type);
        }

        /// <summary>
        /// The friend calls below are server requests returning the raw response. Per-friend
        /// actions send the other player's id under "id".
        /// </summary>
        public void FriendGetList(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_GET_FRIEND_LIST.ToString()
                );
        }

        public void FriendGetRequestList(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_GET_REQUEST_LIST.ToString()
                );
        }

        public void FriendGetRecommendList(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_GET_RECOMMEND_LIST.ToString()
                );
        }

        /// <summary>
        /// The request goes to the player id given. Duplicate or invalid targets are handled by the
        /// server.
        /// </summary>
        public void FriendSendRequest(int playerId, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_SEND_REQUEST.ToString(),
                "id", playerId
                );
        }

        public void FriendAcceptRequest(int playerId, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_ACCEPT_REQUEST.ToString(),
                "id", playerId
                );
        }

        public void FriendDenyRequest(int playerId, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_DENY_REQUEST.ToString(),
                "id", playerId
                );
        }

        /// <summary>
        /// FriendSendGift and FriendReceiveGift act on one friend. The "All" variants further down
        /// take no id.
        /// </summary>
        public void FriendSendGift(int playerId, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_SEND_GIFT.ToString(),
                "id", playerId
                );
        }

        public void FriendReceiveGift(int playerId, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_RECEIVE_GIFT.ToString(),
                "id", playerId
                );
        }

        /// <summary>
        /// Sends gifts to all friends in one request.
        /// </summary>
        public void FriendSendGiftAll(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_SEND_ALL_GIFT.ToString()
                );
        }

        public void FriendReceiveGiftAll(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_RECEIVE_ALL_GIFT.ToString()
                );
        }

        /// <summary>
        /// Chat uses the overload without a callback. Any reply arrives through the handler passed
        /// to Init.
        /// </summary>
        public void FriendSendChat(int playerId, string message)
        {
            this.SendServerRequest(
                ServerAction.FRIEND_SEND_CHAT.ToString(),
                "id", playerId,
                "message", message
                );
        }

        /// <summary>
        /// The search text goes under "param".
        /// </summary>
        public void FriendSearch(string searchStr, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_SEARCH_FRIEND.ToString(),
                "param", searchStr
                );
        }

        public void FriendAcceptAllRequest(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_ACCEPT_ALL_REQUEST.ToString()
                );
        }

        public void FriendDenyAllRequest(Action<Dictionary<string, object>> onCompleteAction)
        {
            // Denying all requests is sent as the FRIEND_DELETE_ALL_REQUEST action.
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_DELETE_ALL_REQUEST.ToString()
                );
        }

        /// <summary>
        /// Removes one friend by player id.
        /// </summary>
        public void FriendRemove(int playerId, Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(
                onCompleteAction,
                ServerAction.FRIEND_REMOVE.ToString(),
                "id", playerId
                );
        }

        #endregion

        /// <summary>
        /// Passes an explicit null error callback, so it uses the same overload as the calls that
        /// pass two callbacks. The current device identifier is added to the player id, notify id
        /// and push token.
        /// </summary>
        public void RegisterPushNotification(Action<Dictionary<string, object>> onCompleteAction, int playerId, string notifyId, string pushToken)
        {
            this.SendWebRequest(
                onCompleteAction,
                null,
                ServerAction.REGISTER_PUSH_NOTIFY.ToString(),
                "uid", playerId,
                "notifyId", notifyId,
                "pushNotifyToken", pushToken,
                "deviceId", Utils.GetDeviceUniqueIdentifier()
                );
        }

        /// <summary>
        /// No arguments. Forwards the caller's callback with the BROADCAST_READY action.
        /// </summary>
        public void SendBroadcastReady(Action<Dictionary<string, object>> onCompleteAction)
        {
            this.SendServerRequest(onCompleteAction, ServerAction.BROADCAST_READY.ToString());
        }
    }
}
