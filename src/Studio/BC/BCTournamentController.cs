/*
 * Drives tournament ("challenge") mode through a lazily created, scene-persistent singleton
 * component. Enter fetches connection data from BCGameService, and Init registers this object's
 * response and disconnect handlers with BCExternalService before logging into that server. Every
 * reply is routed by its command string through OnServerResponse. There, registration and join
 * flags are updated, whichever tournament view is live is refreshed, and battle traffic is
 * forwarded to BCBattleController. The public Cmd, Register and Enter methods only send requests;
 * their outcomes arrive later through that same dispatcher. Leave disconnects, restores lobby
 * state, fires OnLeaveComplete and destroys the object, so the next Api access builds a fresh
 * instance.
 */
using Sfs2X.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC
{
    public class BCTournamentController : MonoBehaviour
    {
        /// <summary>
        /// Unity reports a destroyed component as == null, so after Leave destroys the GameObject
        /// the getter creates a new controller. DontDestroyOnLoad keeps the instance across scene
        /// loads.
        /// </summary>
        private static BCTournamentController _api = null;
        public static BCTournamentController Api
        {
            get
            {
                if (_api == null)
                {
                    var go = new GameObject("_TournamentController");
                    _api = go.AddComponent<BCTournamentController>();
                    DontDestroyOnLoad(go);
                }

                return _api;
            }
        }

        /// <summary>
        /// Set from GET_USER_INFO's time_server value, after dividing milliseconds down to whole
        /// seconds.
        /// </summary>
        public DateTime TimeServerParsed;

        /// <summary>
        /// Joined means the server placed the player in a tournament room. CurrentJoinRoom and
        /// CurrentJoinRank hold that id and type.
        /// </summary>
        public bool IsJoined;
        public int CurrentJoinRank;
        public int CurrentJoinRoom;

        /// <summary>
        /// Registered means waiting for a tournament. CurrentRegisterRank keeps the type so that a
        /// cancel sends the same one.
        /// </summary>
        public bool IsRegistered;
        public int CurrentRegisterRank;
        public int CurrentPlayer;
        public int TotalPlayer;

        /// <summary>
        /// Stored by Enter and invoked only when GET_USER_INFO completes the login.
        /// </summary>
        private Action _onCompleteAction;
        private Dictionary<string, object> roomData;
        private Dictionary<string, object> loginData;
        private int _tournamentID;
        private int _tournamentType;
        private bool _isTournamentEnd = false;
        bool isInit = false;
        /// <summary>
        /// Set by CmdEnterTournament. LOGIN_BATTLE reads its Name, so it must be set before that
        /// reply arrives.
        /// </summary>
        TournamentData _currentTournamentData;

        /// <summary>
        /// ShowTournamentFloat and ShowTournamentView each clear the other reference, so at most
        /// one of these was set last. Every use checks for null.
        /// </summary>
        public TournamentView TournamentViewController;
        public TournamentFloatController TournamentFloatViewController;

        /// <summary>
        /// Assigned by QuitBattleTournament and fired inside Leave.
        /// </summary>
        public Action OnLeaveComplete;
        /// <summary>
        /// On first use this starts a login, and onCompleteAction runs after GET_USER_INFO. Once
        /// initialized, it runs the callback straight away.
        /// </summary>
        public void Enter(Action onCompleteAction = null)
        {
            _onCompleteAction = onCompleteAction;

            // isInit turns true as soon as Init starts the login, not when it succeeds. A second
            // Enter during login therefore calls back immediately.
            if (isInit)
            {
                if (onCompleteAction != null) onCompleteAction();
                return;
            }

            BCViewHelper.Api.ShowLoading();
            BCGameService.Api.GetTournamentInfo((ResponseData) =>
            {
                // The tournament server's address, port, zone and id come from the serverData
                // dictionary in the game-service reply.
                var connectData = new ExternalConnectionData(Utils.Get<Dictionary<string, object>>(ResponseData, "serverData"));
                Init(connectData);
            });
        }

        private void Init(ExternalConnectionData data)
        {
            isInit = true;
            // The handlers are registered before LoginRaw so that replies to the login already
            // have somewhere to go.
            BCExternalService.Api.Init(OnServerResponse, OnServerDisconnect);

            BCViewHelper.Api.ShowLoading();
            BCExternalService.Api.LoginRaw(data.ip, data.port, data.zone, data.serverId);
        }

        /// <summary>
        /// This is the single dispatcher for every reply on the tournament connection.
        /// onCallComplete is only used by the default branch.
        /// </summary>
        private void OnServerResponse(string cmd, Dictionary<string, object> data, Action<Dictionary<string, object>> onCallComplete)
        {
            // Any positive ec, for example 3, stops processing for every command. The localized es
            // message is shown and the loading overlay is hidden.
            var code = Utils.Get<int>(data, "ec");
            if (code > 0)
            {
                var messageCode = Utils.Get<string>(data, "es");
                BCViewHelper.Api.HideLoading();
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(messageCode));
                return;
            }

            switch (cmd)
            {
                // Registration reply. It shows success and marks the player registered only while
                // not already joined to a room.
                case "CHALLENGE_REGISTER":
                    {
                        var errorCode = Utils.Get<int>(data, "ec");
                        if (errorCode > 0)
                        {
                            var messageCode = Utils.Get<string>(data, "es");
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(messageCode));
                        }
                        else
                        {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_MESSAGE_REGISTER_CHALLENGE_SUCCESS"));
                            if (!IsJoined)
                            {
                                IsRegistered = true;
                                if (TournamentViewController != null)
                                {
                                    TournamentViewController.ChangeJoinButtonState(EnumTournamentJoinType.Registed);
                                }
                            }
                        }
                    }
                    break;
                // Cancel-registration reply. It clears the registered flag and resets the shown
                // count to 0 of TotalPlayer.
                case "CHALLENGE_QUIT_WAITING":
                    {
                        var errorCode = Utils.Get<int>(data, "ec");
                        if (errorCode > 0)
                        {
                            var messageCode = Utils.Get<string>(data, "es");
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(messageCode));
                        }
                        else
                        {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_CANCEL_REGISTER"));
                            IsRegistered = false;
                            if (TournamentViewController != null)
                            {
                                TournamentViewController.ChangeJoinButtonState(EnumTournamentJoinType.None);
                                // TotalPlayer is never assigned in this class. The count shown is
                                // whatever value it already holds.
                                TournamentViewController.SetPlayerCountText(0, TotalPlayer);
                            }
                        }
                    }
                    break;
                // Event-info reply. With neither type nor id present, the player has no
                // tournament, so flags and the notification are cleared. With both present, the
                // player is already in a room. With only one present, the flags are left as they
                // are.
                case "CHALLENGE_EVENT_INFO":
                    {
                        var errorCode = Utils.Get<int>(data, "ec");
                        if (errorCode > 0)
                        {
                            var messageCode = Utils.Get<string>(data, "es");
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(messageCode));
                        }
                        else
                        {
                            if (!data.ContainsKey("type") && !data.ContainsKey("id"))
                            {
                                IsJoined = false;
                                IsRegistered = false;
                                BCNotifyController.Api.DoneNotify(EnumNotifyType.Tournament);
                                if (TournamentViewController != null)
                                {
                                    TournamentViewController.ChangeJoinButtonState(EnumTournamentJoinType.None);
                                }
                            }
                            else if (data.ContainsKey("type") && data.ContainsKey("id"))
                            {
                                // The server's id and type become the current room and rank
                                // through SetJoinTournament.
                                var id = Utils.Get<int>(data, "id");
                                var type = Utils.Get<int>(data, "type");

                                IsJoined = true;
                                if (TournamentViewController != null)
                                {
                                    TournamentViewController.ChangeJoinButtonState(EnumTournamentJoinType.Joined);
                                }

                                SetJoinTournament(id, type);
                            }

                            // The tournament popup opens in every non-error case, and its
                            // component replaces the stored view reference.
                            BCViewHelper.Api.Popup.Show("TournamentView", (go) =>
                            {
                                Api.TournamentViewController = go.GetComponent<TournamentView>();
                            });
                        }
                    }
                    break;
                // Last step of the login handshake. The key change is fed from this reply, and the
                // server time is stored: for example, 5000 ms becomes 5 s before
                // BCUtils.GetDateTime.
                case "GET_USER_INFO":
                    BCExternalService.Api.ChangeSecretKeys(data);

                    var timeParsed = Utils.Get<long>(data, "time_server") / 1000;
                    TimeServerParsed = BCUtils.GetDateTime(timeParsed);

                    BCConfig.Api.LobbyState = GAME_STATE.TOURNAMENT;
                    // Paired with ExtendServerJoined... ExtendServerLeft(6) in Leave, using the
                    // same argument. The callback stored by Enter fires only here.
                    BCGameService.Api.ExtendServerJoined(6);
                    if (_onCompleteAction != null) _onCompleteAction();
                    BCViewHelper.Api.HideLoading();
                    break;
                // Battle login. Flags are reset because the player is now in a battle, not
                // waiting.
                case "LOGIN_BATTLE":
                    ResetTournament();

                    // Battle data is set up before the view and battle controller are initialised
                    // from this reply. battle_point and num_buy are applied only when present.
                    BCConfig.Api.GameBattleData.SetUpBattleData();
                    BCBattleController.Api.BattleView.InitBattle();
                    BCBattleController.Api.LoginBattle(data);

                    if (data.ContainsKey("battle_point"))
                    {
                        var battlePoint = Utils.Get<long>(data, "battle_point");
                        BCBattleController.Api.ChangeBattlePoint(battlePoint);
                    }

                    if (data.ContainsKey("num_buy"))
                    {
                        var numberQuickBuy = Utils.Get<int>(data, "num_buy");
                        BCConfig.Api.M_ChallengeQuickBuyNumber = numberQuickBuy;
                    }

                    // Dereferences _currentTournamentData, so one of the CmdEnterTournament
                    // overloads must have run first.
                    var _messageKey = LanguageManager.api.GetKey(_currentTournamentData.Name);

                    BCBattleController.Api.ChangeTournamentClassText(_messageKey);
                    BCViewHelper.Api.HideLoading();
                    break;
                // Both CHALLENGE_ROOM_INFO and CHALLENGE_BATTLE_INFO feed the same room-info
                // handler.
                case "CHALLENGE_ROOM_INFO":
                    BCBattleController.Api.ChallengeRoomInfo(data);
                    break;
                case "CHALLENGE_USER_FIRE":
                    BCBattleController.Api.UserFireResponse(data);
                    break;
                case "CHALLENGE_USER_FIRE_SKILL":
                    SkillController.Api.FireSkillResponse(data);
                    break;
                case "CHALLENGE_USER_CATCH_FISH":
                    BCBattleController.Api.CatchFishResponse(data);
                    break;
                case "CHALLENGE_USER_CATCH_SPECIAL_FISH":
                    BCBattleController.Api.CatchSpecialFishResponse(data);
                    break;
                case "CHALLENGE_USE_SKILL_CATCH_FISH":
                    BCBattleController.Api.SkillCatchFishResponse(data);
                    break;
                case "CHALLENGE_UPDATE_RESOURCE":
                    BCBattleController.Api.UpdateUserResourceResponse(data);
                    break;
                // Battle end. The join button and notification are cleared, a fish-clearing effect
                // plays, and the summary popup opens. Closing the popup triggers Leave.
                case "CHALLENGE_BATTLE_END":
                    BCNotifyController.Api.DoneNotify(EnumNotifyType.Tournament);
                    if (TournamentViewController != null)
                    {
                        TournamentViewController.ChangeJoinButtonState(EnumTournamentJoinType.None);
                    }
                    if (BCBattleController.Api != null)
                    {
                        // The effect must contain a child named Fade with a ClearFishFX. It is
                        // reparented onto the battle effect layer and destroyed after 2 seconds.
                        BCObjectPool.Api.GetEffectAsync("ClearFish",
                            effect =>
                            {
                                var clearFishFx = effect.transform.Find("Fade").gameObject.GetComponent<ClearFishFX>();
                                effect.transform.SetParent(BCBattleController.Api.BattleView.EffectContent);
                                effect.SetActive(true);
                                clearFishFx.AddClearFishList(BCBattleController.Api.FishManager);
                                Destroy(effect, 2f);
                            });
                    }
                    BCViewHelper.Api.PopupNotify.Show("TournamentSumaryView", (go) =>
                    {
                        var tournamentSumaryView = go.GetComponent<TournamentSumary>();
                        BCBattleController.Api.BattleView.HideAllUI();
                        // Leave only runs when the player closes the summary view, which
                        // disconnects and destroys this controller.
                        tournamentSumaryView.SetData(data, () =>
                        {
                            _isTournamentEnd = false;
                            Leave();
                        });
                        BCViewHelper.Api.HideLoading();
                    });
                    // Runs right after the popup is requested, not inside its callback.
                    ResetTournament();
                    break;
                // Event end only matters to a player still waiting in registration. Otherwise the
                // command is ignored.
                case "CHALLENGE_EVENT_END":
                    if (IsRegistered)
                    {
                        // With the floating widget showing, it is hidden and the game returns to
                        // demo mode if a demo battle exists, or to the lobby otherwise. Without
                        // the widget, the full view's button is reset instead.
                        if (TournamentFloatViewController != null)
                        {
                            BCViewHelper.Api.PopupNotify.Hide("TournamentFloat", false);
                            if (DemoBattleController.Api != null)
                            {
                                BCConfig.Api.GameState = GAME_STATE.DEMO;
                            }
                            else
                            {
                                BCConfig.Api.GameState = GAME_STATE.LOBBY;
                                BCConfig.Api.LobbyState = GAME_STATE.LOBBY;
                            }

                        }
                        else if (TournamentViewController != null)
                        {
                            TournamentViewController.ChangeJoinButtonState(EnumTournamentJoinType.None);
                        }
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_TOURNAMENT_EVENT_END"));
    
                        ResetTournament();
                    }
                    break;
                case "CHALLENGE_QUICK_BUY":
                    long goldQuickBuy = 0;
                    // In ammo mode the balance is bullet_left, otherwise it is battle_gold. Either
                    // one is passed to UpdateMyselfGold.
                    if (BCConfig.Api.GameBattleData.isUseAmmo)
                        goldQuickBuy = Utils.Get<long>(data, "bullet_left");
                    else
                        goldQuickBuy = Utils.Get<long>(data, "battle_gold");

                    BCBattleController.Api.UpdateMyselfGold(goldQuickBuy);

                    if (data.ContainsKey("num_buy"))
                    {
                        var numberQuickBuy = Utils.Get<int>(data, "num_buy");
                        BCConfig.Api.M_ChallengeQuickBuyNumber = numberQuickBuy;
                    }
                    break;

                case "CHALLENGE_BATTLE_INFO":
                    BCBattleController.Api.ChallengeRoomInfo(data);
                    break;

                case "CHALLENGE_USER_CHAT":
                    BCBattleController.Api.ShowChatBox(data);
                    break;

                // The server confirms the quit sent by QuitBattleTournament. Leave then fires the
                // stored OnLeaveComplete.
                case "CHALLENGE_USER_QUIT_BATTLE":
                    Leave();
                    break;

                // The live count goes to whichever tournament view currently exists.
                case "CHALLENGE_USER_COUNT":
                    var count = Utils.Get<int>(data, "user_count");
                    CurrentPlayer = count;

                    if (TournamentFloatViewController != null)
                    {
                        TournamentFloatViewController.SetPlayerCountText(CurrentPlayer, TotalPlayer);
                    }
                    if (TournamentViewController != null)
                    {
                        TournamentViewController.SetPlayerCountText(CurrentPlayer, TotalPlayer);
                    }
                    break;
                // Any other command is passed, with its completion callback, to the battle
                // controller. If no battle controller exists, it is dropped.
                default:
                    if (BCBattleController.Api != null)
                    {
                        BCBattleController.Api.OnServerResponse(cmd, data, onCallComplete);
                    }
                    break;
            }
        }

        /// <summary>
        /// Connection loss. Game and lobby state switch to lobby immediately, and Leave is handed
        /// to the message box as its callback.
        /// </summary>
        private void OnServerDisconnect(string type, string reason)
        {
            // An empty or null reason becomes UNKNOWN. The message key is ID_GUI_CONNECTION_ plus
            // the upper-cased reason.
            if (string.IsNullOrEmpty(reason))
            {
                reason = ClientDisconnectionReason.UNKNOWN;
            }

            BCViewHelper.Api.HideLoading();
            BCConfig.Api.GameState = GAME_STATE.LOBBY;
            BCConfig.Api.LobbyState = GAME_STATE.LOBBY;

            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_CONNECTION_" + reason.ToUpper()), Leave);
            DebugX.Log("OnServerDisconnect");
            // The battle UI is swapped for the Central screen only while a battle controller
            // exists.
            if (BCBattleController.Api != null)
            {
                BCViewHelper.Api.ShowBattle(false);
                BCViewHelper.Api.Main.Show("Central");
            }
        }

        /// <summary>
        /// Clears the waiting and joined flags and the room and register rank. The tournament id
        /// and type and CurrentJoinRank keep their values.
        /// </summary>
        public void ResetTournament()
        {
            IsJoined = false;
            IsRegistered = false;
            CurrentJoinRoom = 0;
            CurrentRegisterRank = 0;
        }

        /// <summary>
        /// The type is stored before sending so that CancelRegisterTournament can send it back. The
        /// reply arrives as CHALLENGE_REGISTER.
        /// </summary>
        public void RegisterTournament(int type)
        {
            CurrentRegisterRank = type;
            BCExternalService.Api.SendRequest("CHALLENGE_REGISTER", "type", type);
        }

        /// <summary>
        /// The reply arrives as CHALLENGE_QUIT_WAITING.
        /// </summary>
        public void CancelRegisterTournament()
        {
            BCExternalService.Api.SendRequest("CHALLENGE_QUIT_WAITING", "type", CurrentRegisterRank);
        }

        /// <summary>
        /// Sends the enter request only. Unlike the CmdEnterTournament overloads, it changes no
        /// view or state, and it lists type before id.
        /// </summary>
        public void EnterTournament(int type, int roomID)
        {
            BCExternalService.Api.SendRequest("CHALLENGE_ENTER", "type", type, "id", roomID);
        }

        /// <summary>
        /// The callback goes along with the request instead of coming through the command switch.
        /// </summary>
        public void GetLeaderBoard(Action<Dictionary<string, object>> onComplete, int id)
        {
            BCExternalService.Api.SendRequest(onComplete, "TOURNAMENT_GET_LEADERBOARD", "id", id);
        }

        /// <summary>
        /// Tears down the tournament session. isInit is cleared so the next Enter logs in again.
        /// </summary>
        public void Leave()
        {
            isInit = false;
            BCExternalService.Api.Disconnect();
            if (BCBattleController.Api != null)
            {
                BCViewHelper.Api.ShowBattle(false);
                BCViewHelper.Api.Main.Show("Central");
            }

            // Undoes ExtendServerJoined(6) from GET_USER_INFO.
            BCGameService.Api.ExtendServerLeft(6);
            BCConfig.Api.GameState = GAME_STATE.LOBBY;
            BCConfig.Api.LobbyState = GAME_STATE.LOBBY;

            // Fires before Destroy, so listeners run while this instance still exists.
            OnLeaveComplete?.Invoke();

            // Destroying the object makes Api build a new controller on next access.
            Destroy(this.gameObject);
        }

        /// <summary>
        /// The battle view is shown first, and CHALLENGE_ENTER is sent only from ShowBattle's
        /// callback. The LOGIN_BATTLE reply then finds its view in place.
        /// </summary>
        public void CmdEnterTournament(TournamentData data,int roomID)
        {
            BCViewHelper.Api.ShowLoading();
            _tournamentID = roomID;
            _tournamentType = data.Type;
            _currentTournamentData = data;
            BCConfig.Api.GameState = GAME_STATE.TOURNAMENT;
            // The room id and tournament type are also kept for CmdQuickBuy and GetTournamentType.
            BCViewHelper.Api.ShowBattle(true, (go) =>
            {
                BCExternalService.Api.SendRequest("CHALLENGE_ENTER", "id", roomID, "type",
                    data.Type);
            });
        }

        /// <summary>
        /// Enters by id and type, taking the tournament definition from the cached config keyed by
        /// tournamentType.
        /// </summary>
        public void CmdEnterTournament(int tournamentID, int tournamentType)
        {
            _tournamentID = tournamentID;
            // _tournamentType is not assigned by this overload.
            _currentTournamentData = BCCache.Api.DataConfig.TournamentDatas[tournamentType];

            BCViewHelper.Api.ShowLoading();
            BCConfig.Api.GameState = GAME_STATE.TOURNAMENT;

            // The canvas and battle screen are switched by hand. Inside Battle.Show's callback,
            // the tournament popup is closed before the enter request is sent.
            BCViewHelper.Api.BattleCanvasGo.SetActive(true);
            BCViewHelper.Api.Main.Hide("Central", false, false);
            BCViewHelper.Api.Battle.Show("Battle", (dataResponse) =>
            {
                BCViewHelper.Api.Popup.Hide("TournamentView", false);
                BCExternalService.Api.SendRequest("CHALLENGE_ENTER", "id", tournamentID, "type", tournamentType);
            }, true,null,true,false);
        }

        public int GetTournamentID()
        {
            return _tournamentID;
        }
        public int GetTournamentType()
        {
            return _tournamentType;
        }
        /// <summary>
        /// Uses the id saved when entering or joining. The reply updates the balance in the
        /// CHALLENGE_QUICK_BUY branch.
        /// </summary>
        public void CmdQuickBuy()
        {
            BCExternalService.Api.SendRequest("CHALLENGE_QUICK_BUY", "id", _tournamentID);
        }

        /// <summary>
        /// Records the same id and type both as the current tournament used by requests and as the
        /// join room and rank.
        /// </summary>
        public void SetJoinTournament(int id, int type)
        {
            _tournamentID = id;
            _tournamentType = type;
            CurrentJoinRoom = id;
            CurrentJoinRank = type;
            IsJoined = true;
        }

        /// <summary>
        /// Loads the prefab asynchronously and places a copy, centred, on the notify popup layer.
        /// Clicking it reopens the full view.
        /// </summary>
        public void ShowTournamentFloat()
        {
            BCCache.Api.GetButtonPrefabAsync("TournamentFloat", (go) =>
            {
                var tournamentFloat = Instantiate(go);
                tournamentFloat.SetActive(true);
                tournamentFloat.transform.SetParent(BCViewHelper.Api.PopupNotify.gameObject.transform);
                tournamentFloat.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                TournamentFloatViewController = tournamentFloat.GetComponent<TournamentFloatController>();
                TournamentFloatViewController.SetPlayerCountText(CurrentPlayer, TotalPlayer);
                // Dropping the full view's reference makes count updates go only to this widget.
                TournamentFloatViewController.OnClickAction = ShowTournamentView;
                TournamentViewController = null;
            });
        }

        /// <summary>
        /// Opens the full popup and drops the floating widget's reference, so updates target the
        /// popup.
        /// </summary>
        public void ShowTournamentView()
        {
            BCViewHelper.Api.Popup.Show("TournamentView", (go) =>
            {
                TournamentViewController = go.GetComponent<TournamentView>();
                TournamentFloatViewController = null;
            });
        }

        public bool IsInit()
        {
            return isInit;
        }

        /// <summary>
        /// Only sends the quit request. Leave and the stored callback run when the server answers
        /// with CHALLENGE_USER_QUIT_BATTLE.
        /// </summary>
        public void QuitBattleTournament(Action onLeaveComplete = null)
        {
            BCExternalService.Api.SendRequest("CHALLENGE_USER_QUIT_BATTLE");
            BCViewHelper.Api.HideLoading();
            OnLeaveComplete = onLeaveComplete;
        }

        /// <summary>
        /// The reply data is passed through to onComplete, which must not be null.
        /// </summary>
        public void SendChat(Action<Dictionary<string, object>> onComplete, int chatID)
        {
            BCExternalService.Api.SendRequest((data) => { onComplete(data); }
                , "CHALLENGE_USER_CHAT", "id", chatID);
        }
    }
}
