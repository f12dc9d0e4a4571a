/*
 * Singleton that runs PK mode over its own server connection. Enter asks BCGameService for
 * connection details and, unless already initialised, logs in through BCPKService with
 * OnServerResponse and OnServerDisconnect as handlers. Every server command then passes through
 * OnServerResponse. Matchmaking starts the countdown on the central PK button, and the waiting
 * room popup gets room and join/leave updates. Battle start enters the room, in-battle events go
 * to BCBattleController, and the end message opens the results popup. The _isInit flag decides
 * whether Enter reconnects; Leave clears it, disconnects, and sets game and lobby state back to
 * LOBBY.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Util;
using UnityEngine;
using UnityEngine.UI;


namespace Studio.BC
{
    public class BCPKController : MonoBehaviour
    {
        /// <summary>
        /// Backing field for Api; the instance is created on first access.
        /// </summary>
        private static BCPKController _api;
        /// <summary>
        /// Invoked at the end of every Leave. QuitBattlePK sets it and nothing here clears it, so
        /// it also fires on later leaves.
        /// </summary>
        public Action OnLeaveComplete;
        public BCPKWaitingRoomView WaitingRoomView;
        /// <summary>
        /// Key into GunData that CheckPKGun moves up by one step at a time as bullets run low.
        /// </summary>
        public int CurrentPKGunID;
        /// <summary>
        /// Mode ID that BCPKEndView uses to find the reward pool in the cached config.
        /// </summary>
        public int PKID;
        public BCPKData CurrentPKData;
        public BCPKFindingRoomButton PKFindingMatch;
        public Text2 PKCounter;
        public BCCentralView CentralView;
        /// <summary>
        /// CheckPKGun reads this with CurrentPKGunID as the key and expects keys 0 to Count - 1.
        /// </summary>
        public Dictionary<int, BulletMultipleInfo> GunData;//MinBullet Máy thứ i
        /// <summary>
        /// Callback for the pending Enter, run once when the GET_USER_INFO response arrives.
        /// </summary>
        private Action _onEnterCompleteAction;
        /// <summary>
        /// True from InitConnection until Leave. While it is set, Enter skips the connection step
        /// and calls back at once.
        /// </summary>
        private bool _isInit = false;

        public static BCPKController Api
        {
            get
            {
                // Built on first access on a new GameObject marked DontDestroyOnLoad, so the one
                // instance and its state survive scene loads.
                if (_api == null)
                {
                    var go = new GameObject("_BCPKController");
                    _api = go.AddComponent<BCPKController>();
                    DontDestroyOnLoad(go);
                }
                return _api;
            }
        }

        public void Enter(Action onEnterCompleteAction = null)
        {
            _onEnterCompleteAction = onEnterCompleteAction;
            if (_isInit)
            {
                if (onEnterCompleteAction != null) onEnterCompleteAction();
                return;
            }

            // Loading stays up until GET_USER_INFO, an error response or a disconnect hides it.
            BCViewHelper.Api.ShowLoading();
            BCGameService.Api.GetPKInfo(serverData =>
            {
                // Connection details sit under the serverData key of the response.
                var data = new ExternalConnectionData(Utils.Get<Dictionary<string, object>>(serverData, "serverData"));
                InitConnection(data);
            });
        }

        private void InitConnection(ExternalConnectionData data)
        {
            // Set before login, so a second Enter while still connecting calls back at once
            // instead of starting another login.
            _isInit = true;
            // Handlers are registered before LoginRaw so they are already in place when its
            // responses arrive.
            BCPKService.Api.Init(OnServerResponse, OnServerDisconnect);
            BCViewHelper.Api.ShowLoading();
            BCPKService.Api.LoginRaw(data.ip, data.port, data.zone, data.serverId);
        }

        private void OnServerResponse(string cmd, Dictionary<string, object> dataResponse, Action<Dictionary<string, object>> onCallComplete)
        {
            // Any non-zero ec is an error. es holds a localisation key shown in a message box, and
            // the command is not dispatched further. Only a failed PK_JOIN_MATCH_MAKING also
            // leaves PK mode.
            var er = Utils.Get<int>(dataResponse, "ec");
            if (er != 0)
            {
                var err = Utils.Get<string>(dataResponse, "es");
                BCViewHelper.Api.HideLoading();
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(err));
                if (cmd == "PK_JOIN_MATCH_MAKING")
                {
                    Leave();
                }

                return;
            }

            switch (cmd)
            {
                // Login finished: PK becomes the active game and lobby state, then the pending
                // Enter callback runs.
                case "GET_USER_INFO":
                    BCGameService.Api.ExtendServerJoined(7);
                    BCConfig.Api.GameState = GAME_STATE.PK;
                    BCConfig.Api.LobbyState = GAME_STATE.PK;
                    BCViewHelper.Api.HideLoading();
                    // The field is cleared before the call, so the callback runs only once per
                    // Enter even if the server sends this command again.
                    var enterComplete = _onEnterCompleteAction;
                    _onEnterCompleteAction = null;
                    if (enterComplete != null) enterComplete();

                    break;

                case "PK_JOIN_MATCH_MAKING":
                    // The finding button is fetched lazily from the central view's PK slot the
                    // first time it is needed.
                    if(PKFindingMatch == null)
                    {
                        PKFindingMatch = CentralView.ButtonControllers[(int)EnumCentralButton.PK].gameObject.GetComponent<BCPKFindingRoomButton>();
                    }
                    // StartFindingMatch ignores zero or negative values, so no countdown is shown
                    // for them.
                    var timeLeft = Utils.Get<int>(dataResponse, "timeLeft");
                    PKFindingMatch.StartFindingMatch(timeLeft);
                    break;

                case "PK_ROOM_WAIT_INFO":
                    // Room found, so the matchmaking countdown stops before the waiting room popup
                    // opens.
                    if (PKFindingMatch != null)
                    {
                        PKFindingMatch.StopCounter();
                    }
                    // The popup loads asynchronously. Data is applied and loading hidden only once
                    // the view exists.
                    BCViewHelper.Api.Popup.Show("PKWaitingRoomView", (go) =>
                    {
                        BCViewHelper.Api.HideLoading();
                        WaitingRoomView = go.GetComponent<BCPKWaitingRoomView>();
                        WaitingRoomView.SetData(dataResponse);
                    });
                    
                    break;

                case "PK_ROOM_WAIT_USER_LEFT":
                    // Join and leave updates are dropped when no waiting room view is registered.
                    if (WaitingRoomView != null)
                    {
                        WaitingRoomView.UserLeftWaiting(dataResponse);
                    }
                    break;

                case "PK_ROOM_WAIT_USER_JOIN":
                    if (WaitingRoomView != null)
                    {
                        WaitingRoomView.UserJoinWaiting(dataResponse);
                    }
                    break;
                
                case "PK_EVENT_INFO":
                    // With an id, the central view is hidden, the battle opens and PK_ENTER is
                    // sent for that room. Without one, matchmaking is requested instead.
                    if (dataResponse.ContainsKey("id"))
                    {
                        BCViewHelper.Api.Main.Hide("Central");
                        BCViewHelper.Api.ShowBattle(true, (go) =>
                        {
                            // PK_ENTER
                            var id = Utils.Get<int>(dataResponse, "id");
                            // The PK_ENTER reply is only logged; battle setup happens in the
                            // LOGIN_BATTLE case.
                            PKEnter(data =>
                            {
                                DebugX.Log(Utils.DeepTrace(data));
                            }, id);
                        });
                    }
                    else
                    {
                        ////PK_JOIN_MATCH_MAKING
                        BCPKService.Api.SendRequest("PK_JOIN_MATCH_MAKING");
                    }

                    break;

                // Not enough players: PK popups close, the message is shown, and PK mode is left.
                case "PK_ROOM_WAIT_CANCEL":
                    HidePKPopUps();
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_PK_WAITING_NOT_ENOUGH_USER"));
                    Leave();
                    break;

                case "PK_BATTLE_START":
                    // Same entry path as PK_EVENT_INFO with an id: hide the central view, open the
                    // battle, then send PK_ENTER once it is shown.
                    var roomID = Utils.Get<int>(dataResponse, "id");
                    BCViewHelper.Api.Main.Hide("Central");
                    BCViewHelper.Api.ShowBattle(true, (go) =>
                    {
                        PKEnter(data =>
                        {
                            DebugX.Log(Utils.DeepTrace(data));
                        }, roomID);
                    });

                    break;
                case "LOGIN_BATTLE":
                    // Waiting popups close first, and battle data and view are prepared before
                    // LoginBattle applies the response.
                    HidePKPopUps();
                    BCConfig.Api.GameBattleData.SetUpBattleData();
                    BCBattleController.Api.BattleView.InitBattle();
                    BCBattleController.Api.LoginBattle(dataResponse);
                    // pk_point is optional and only overrides the battle point when present.
                    if (dataResponse.ContainsKey("pk_point"))
                    {
                        var pointPK = Utils.Get<long>(dataResponse, "pk_point");
                        BCBattleController.Api.ChangeBattlePoint(pointPK);
                    }
                    BCViewHelper.Api.HideLoading();
                    break;

                // PK_ROOM_INFO and PK_BATTLE_INFO are handled the same way.
                case "PK_ROOM_INFO":
                    BCBattleController.Api.ChallengeRoomInfo(dataResponse);
                    break;

                case "PK_USER_FIRE":
                    BCBattleController.Api.UserFireResponse(dataResponse);
                    break;

                case "PK_USER_CATCH_FISH":
                    BCBattleController.Api.CatchFishResponse(dataResponse);
                    break;

                case "PK_USER_CATCH_SPECIAL_FISH":
                    BCBattleController.Api.CatchSpecialFishResponse(dataResponse);
                    break;

                case "PK_UPDATE_RESOURCE":
                    BCBattleController.Api.UpdateUserResourceResponse(dataResponse);
                    break;

                case "PK_BATTLE_END":
                    // The results popup's close action is Leave, so the connection stays open
                    // until the player dismisses it.
                    BCViewHelper.Api.PopupNotify.Show("PKEndView", (go) =>
                    {
                        BCNotifyController.Api.DoneNotify(EnumNotifyType.PK);
                        var view = go.GetComponent<BCPKEndView>();
                        view.SetData(dataResponse, () =>
                        {
                            // PK_LEAVE
                            Leave();
                        });
                        BCViewHelper.Api.HideLoading();
                    });

                    break;

                case "PK_BATTLE_INFO":
                    BCBattleController.Api.ChallengeRoomInfo(dataResponse);
                    break;

                case "PK_USER_CHAT":
                    BCBattleController.Api.ShowChatBox(dataResponse);
                    break;

                case "PK_USER_QUIT_BATTLE":
                    // Reply to QuitBattlePK; Leave then runs OnLeaveComplete.
                    Leave();
                    break;
                default:
                    // Commands not listed here are forwarded with their callback to
                    // BCBattleController.
                    if (BCBattleController.Api != null)
                    {
                        BCBattleController.Api.OnServerResponse(cmd, dataResponse, onCallComplete);
                    }
                    break;
            }
        }

        private void OnServerDisconnect(string type, string reason)
        {
            // An empty reason falls back to UNKNOWN, so the localisation key is always
            // ID_GUI_CONNECTION_ plus a non-empty uppercased reason.
            if (string.IsNullOrEmpty(reason))
            {
                reason = ClientDisconnectionReason.UNKNOWN;
            }

            BCViewHelper.Api.HideLoading();
            // Leave is passed to the message box as its callback rather than called here.
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_CONNECTION_" + reason.ToUpper()), Leave);

            // State goes back to LOBBY right away, before Leave runs.
            BCConfig.Api.GameState = GAME_STATE.LOBBY;
            BCConfig.Api.LobbyState = GAME_STATE.LOBBY;
            
            DebugX.LogError("OnServerDisconnect");
            if (BCBattleController.Api != null)
            {
                //Close battle scene và quay về hồ lobby
                BCViewHelper.Api.ShowBattle(false);
                // The battle scene closes and the central lobby view is shown again.
                BCViewHelper.Api.Main.Show("Central");
            }
            
            HidePKPopUps();
        }

        public void Leave()
        {
            // Cleared first, so the next Enter fetches fresh connection info and logs in again.
            _isInit = false;
            BCPKService.Api.Disconnect();
            if (BCBattleController.Api != null)
            {
                BCViewHelper.Api.ShowBattle(false);
            }
            // Pairs with the ExtendServerJoined(7) call made on GET_USER_INFO.
            BCGameService.Api.ExtendServerLeft(7);

            BCConfig.Api.GameState = GAME_STATE.LOBBY;
            BCConfig.Api.LobbyState = GAME_STATE.LOBBY;

            if (OnLeaveComplete != null) OnLeaveComplete();
        }

        public void QuitBattlePK(Action onLeaveComplete = null)
        {
            // This only sends the request. The leave itself happens when the server answers
            // PK_USER_QUIT_BATTLE, and that is when onLeaveComplete runs.
            BCPKService.Api.SendRequest("PK_USER_QUIT_BATTLE");
            BCViewHelper.Api.HideLoading();
            OnLeaveComplete = onLeaveComplete;
        }


        /// <summary>
        /// Closes the waiting room popup if one is registered and stops the finding countdown;
        /// either may be absent.
        /// </summary>
        public void HidePKPopUps()
        {
            if (WaitingRoomView != null)
            {
                BCViewHelper.Api.Popup.Hide("PKWaitingRoomView");
            }

            if (PKFindingMatch != null)
            {
                PKFindingMatch.StopCounter();
            }
        }

        /// <summary>
        /// Picks the gun for the remaining bullets. Below the last entry, it steps up one when
        /// bulletCount is at or under the next entry's LevelIndex. Example: three entries,
        /// CurrentPKGunID 0, GunData[1].LevelIndex 100 and 80 bullets give ID 1 and CHANGE_BULLET;
        /// 120 bullets give ENOUGH_BULLET. On the last entry, only zero or fewer bullets give
        /// OUT_OF_BULLET.
        /// </summary>
        public EnumPKGunStatus CheckPKGun(long bulletCount)
        {
            if (CurrentPKGunID < GunData.Count - 1)
            {
                if (bulletCount <= GunData[CurrentPKGunID + 1].LevelIndex)
                {
                    CurrentPKGunID++;
                    return EnumPKGunStatus.CHANGE_BULLET;
                }

                return EnumPKGunStatus.ENOUGH_BULLET;
            }
            else
            {
                if (bulletCount <= 0)
                    return EnumPKGunStatus.OUT_OF_BULLET;

                return EnumPKGunStatus.ENOUGH_BULLET;
            }
        }

        /// <summary>
        /// Shows the PK button only when the central view and current PK data exist and the fee is
        /// positive. Otherwise it hides the button if the view exists.
        /// </summary>
        public void ShowPKButton()
        {
            if (CentralView != null && CurrentPKData != null && CurrentPKData.Fee > 0 && CentralView.ButtonControllers[(int)EnumCentralButton.PK] != null)
            {
                CentralView.ButtonControllers[(int) EnumCentralButton.PK].gameObject.SetActive(true);
            }
            else if (CentralView != null && CentralView.ButtonControllers[(int)EnumCentralButton.PK] != null)
            {
                CentralView.ButtonControllers[(int) EnumCentralButton.PK].gameObject.SetActive(false);
            }
        }
        
        #region Server Handles

        /// <summary>
        /// Sends PK_ENTER with the room id and hands the server reply to onComplete.
        /// </summary>
        public void PKEnter(Action<Dictionary<string, object>> onComplete, int roomID)
        {
            BCPKService.Api.SendRequest(data =>
            {
                onComplete(data);
            }, "PK_ENTER",
                "id", roomID);
        }

        public void SendChat(Action<Dictionary<string, object>> onComplete, int chatID)
        {
            BCPKService.Api.SendRequest(data =>
                {
                    onComplete(data);

                }, "PK_USER_CHAT",
                "id", chatID);
        }
        public void SendFire(float angle, int bulletMultiple, int gunID, int lockedFishId)
        {
            // The angle is multiplied by the factor for the player's own station before it is
            // sent.
            angle *= BCBattleController.Api.GetAngleView(BCBattleController.Api.MySelfInfo.StationId);
            BCPKService.Api.SendRequest("PK_USER_FIRE",
                "GunID", gunID,
                "BulletMultiple", bulletMultiple,
                "Angle", angle,
                "LockedFishID", lockedFishId);
        }

        public void SendCatchFish(int fishID, int bulletMultiple, int gunID)
        {
            // The catch request also carries SkillController's current skill effect list.
            BCPKService.Api.SendRequest("PK_USER_CATCH_FISH",
                "FishID", fishID,
                "BulletMultiple", bulletMultiple,
                "GunID", gunID,
                "skill_effect_list", SkillController.Api.SkillEffectList());
        }

        public void SendCatchSpecialFish(int fishId, int effectID, List<int> ids, int gunID)
        {
            BCPKService.Api.SendRequest("PK_USER_CATCH_SPECIAL_FISH",
                "FishID", fishId,
                "effect_id", effectID,
                "ids", ids,
                "GunID", gunID);
        }

        #endregion
    }

    
}
