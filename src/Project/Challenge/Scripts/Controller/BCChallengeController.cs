/*
 * Runs the challenge game mode over an external socket server as one lazily created component that
 * survives scene loads. Enter fetches connection data through BCGameService, and Init registers
 * this class's response and disconnect handlers and then logs in; the GET_USER_INFO reply runs the
 * callback that Enter stored. OnServerResponse routes each command by name to views, the battle
 * controller or the skill controller, and passes unknown commands on to the battle controller. The
 * Cmd and Send methods only send requests, and their results come back through that dispatcher.
 * Leave disconnects and destroys the object, so the next access to Api builds a new one.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;
using Studio.BC;
using UnityEngine.SceneManagement;

namespace Studio.BC
{
	public class BCChallengeController : MonoBehaviour
	{
		/// <summary>
		/// Created on first access to Api; once Leave destroys its GameObject, Unity's null
		/// comparison makes the getter create a fresh instance.
		/// </summary>
		private static BCChallengeController _api;

		private Dictionary<string, object> roomData;
		private Dictionary<string, object> loginData;
		/// <summary>
		/// Set by either CmdEnterChallenge overload and sent as the id of CHALLENGE_QUICK_BUY.
		/// </summary>
		private int _challengeId;
		/// <summary>
		/// Taken from the battle_id of a CHALLENGE_ROOM_INFO reply; CHALLENGE_BATTLE_INFO does not
		/// update it.
		/// </summary>
		private int _ChallengebattleId;
		private bool _isChallengeEnd;
		/// <summary>
		/// Stored by Enter and run when the GET_USER_INFO reply arrives, or at once if the session
		/// is already initialised.
		/// </summary>
		private Action onCompleteAction;
		/// <summary>
		/// Set by Init and cleared by Leave; while it is true, Enter skips the server connection.
		/// </summary>
		private bool isInited;
		/// <summary>
		/// Run when a CHALLENGE_USER_QUIT_BATTLE reply is dispatched; QuitBattleChallenge assigns
		/// it.
		/// </summary>
		public Action OnQuitComplete;
		public static BCChallengeController Api
		{
			get
			{
				if (_api == null)
				{
					GameObject go = new GameObject("_ChallengeController");
					_api = go.AddComponent<BCChallengeController>();
					DontDestroyOnLoad(go);
				}
				return _api;
			}
		}

		/// <summary>
		/// On the first call this fetches the server address, connects and logs in, and the
		/// callback runs later from the dispatcher. On later calls it runs the callback straight
		/// away. The callback is stored either way, so a new call replaces any pending one.
		/// </summary>
		public void Enter(Action onCompleteAction = null)
		{
			this.onCompleteAction = onCompleteAction;
			if (isInited)
			{
				if (onCompleteAction != null)
				{
					onCompleteAction();
				}
				return;
			}
			BCViewHelper.Api.ShowLoading();
			BCGameService.Api.GetListChallenge(delegate (Dictionary<string, object> response) 
			{
				ExternalConnectionData data = new ExternalConnectionData(Studio.Utils.Get<Dictionary<string, object>>(response, "serverData"));
				Init(data);
			});
		}

		private void Init(ExternalConnectionData data)
		{
			isInited = true;
			// Handlers are registered before LoginRaw so that the replies to the login reach
			// OnServerResponse.
			BCExternalService.Api.Init(OnServerResponse, OnServerDisconnect);
			BCViewHelper.Api.ShowLoading();
			BCExternalService.Api.LoginRaw(data.ip, data.port, data.zone, data.serverId);
		}

		private void OnServerResponse(string cmd, Dictionary<string ,object> data, Action<Dictionary<string, object>> onCallComplete)
		{
			// Any non-zero ec stops handling for every command: loading is hidden, the localized
			// es text is shown, and the command's own case does not run.
			int ec = Studio.Utils.Get<int>(data, "ec");
			if (ec != 0)
			{
				string es = Studio.Utils.Get<string>(data, "es");
				BCViewHelper.Api.HideLoading();
				BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(es));
				return;
			}
			switch (cmd)
			{
				case "GET_USER_INFO":
					{
						BCExternalService.Api.ChangeSecretKeys(data);
						BCConfig.Api.LobbyState = GAME_STATE.CHALLENGE;
						// Paired with ExtendServerLeft(2) in Leave.
						BCGameService.Api.ExtendServerJoined(2);
						if (onCompleteAction != null)
						{
							onCompleteAction();
						}
						break;
					}
				case "GET_LIST_CHALLENGE":
					{
						BCViewHelper.Api.Popup.Show("ChallengeView", (GameObject go) =>
						{
							BCChallengeView view = go.GetComponent<BCChallengeView>();
							// Loading is hidden only when the popup carries a BCChallengeView.
							if (view != null)
							{
								ChallengeActiveData challengeActiveData = new ChallengeActiveData(data);
								view.SetData(challengeActiveData);
								BCViewHelper.Api.HideLoading();
							}
						});
						break;
					}
				case "LOGIN_BATTLE":
					{
						// Battle data and the battle view are prepared before LoginBattle hands
						// the login reply to the battle controller.
						BCConfig.Api.GameBattleData.SetUpBattleData();
						BCBattleController.Api.BattleView.InitBattle();
						BCBattleController.Api.LoginBattle(data);

						// battle_point and num_buy are optional, and a value is applied only when
						// its key is present.
						if (data.ContainsKey("battle_point"))
						{
							long battlePoint = Studio.Utils.Get<long>(data, "battle_point");
							BCBattleController.Api.ChangeBattlePoint(battlePoint);
						}
						if (data.ContainsKey("num_buy"))
						{
							int numBuy = Studio.Utils.Get<int>(data, "num_buy");
							BCConfig.Api.M_ChallengeQuickBuyNumber = numBuy;
						}
						BCViewHelper.Api.HideLoading();
						break;
					}
				case "CHALLENGE_ROOM_INFO":
				{
					BCBattleController.Api.ChallengeRoomInfo(data);
					if (data.ContainsKey("battle_id"))
					{
						_ChallengebattleId = Studio.Utils.Get<int>(data, "battle_id");
					}
					break;
				}
				case "CHALLENGE_USER_FIRE":
					{
						BCBattleController.Api.UserFireResponse(data);
						break;
					}
				case "CHALLENGE_USER_FIRE_SKILL":
					{
						SkillController.Api.FireSkillResponse(data);
						break;
					}
				case "CHALLENGE_USER_CATCH_FISH":
					{
						BCBattleController.Api.CatchFishResponse(data);
						break;
					}
				case "CHALLENGE_USER_CATCH_SPECIAL_FISH":
					{
						BCBattleController.Api.CatchSpecialFishResponse(data);
						break;
					}
				case "CHALLENGE_USE_SKILL_CATCH_FISH":
					{
						BCBattleController.Api.SkillCatchFishResponse(data);
						break;
					}
				case "CHALLENGE_UPDATE_RESOURCE":
					{
						BCBattleController.Api.UpdateUserResourceResponse(data);
						break;
					}
				case "CHALLENGE_BATTLE_END":
					{
						BCViewHelper.Api.PopupNotify.Show("EndChallengeView", (GameObject go) =>
						{
							EndChallengeView view = go.GetComponent<EndChallengeView>();
							int rank = Studio.Utils.Get<int>(data, "rank");
							long battlePoint = Studio.Utils.Get<long>(data, "battle_point");
							// The close callback returns both game states to the lobby after the
							// player dismisses the end screen.
							view.InitEndChallengeView(battlePoint, rank, () => 
							{
								_isChallengeEnd = false;
								BCViewHelper.Api.ShowBattle();
								BCConfig.Api.GameState = GAME_STATE.LOBBY;
								BCConfig.Api.LobbyState = GAME_STATE.LOBBY;
							});
							BCViewHelper.Api.HideLoading();
						});
						break;
					}
				case "CHALLENGE_QUICK_BUY":
					{
						if (data.ContainsKey("battle_gold"))
						{
							long battleGold = Studio.Utils.Get<long>(data, "battle_gold");
							BCBattleController.Api.UpdateMyselfGold(battleGold);
						}

						if (data.ContainsKey("num_buy"))
						{
							int numBuy = Studio.Utils.Get<int>(data, "num_buy");
							BCConfig.Api.M_ChallengeQuickBuyNumber = numBuy;
						}
						break;
					}
				case "CHALLENGE_USER_CHAT":
					{
						BCBattleController.Api.ShowChatBox(data);
						break;
					}
				case "CHALLENGE_BATTLE_INFO":
					{
						BCBattleController.Api.ChallengeRoomInfo(data);
						break;
					}
				case "CHALLENGE_USER_QUIT_BATTLE":
					{
						if (OnQuitComplete != null)
						{
							OnQuitComplete();
						}
						break;
					}
				default:
					{
						// Commands that this class does not handle are forwarded with the reply
						// callback, so battle-level messages still get processed.
						if (BCBattleController.Api != null)
						{
							BCBattleController.Api.OnServerResponse(cmd, data, onCallComplete);
						}
						break;
					}
			}
		}

		public int GetChallengeID()
		{
			return _challengeId;
		}

		public int GetChallengeBattleID()
		{
			return _ChallengebattleId;
		}

		private void OnServerDisconnect(string type, string reason)
		{
			// An empty reason is replaced with UNKNOWN so that ToUpper and the localization key
			// ID_GUI_CONNECTION_<REASON> always get a value.
			if (string.IsNullOrEmpty(reason))
			{
				reason = Sfs2X.Util.ClientDisconnectionReason.UNKNOWN;
			}
			BCViewHelper.Api.HideLoading();
			BCConfig.Api.GameState = GAME_STATE.LOBBY;
			BCConfig.Api.LobbyState = GAME_STATE.LOBBY;
			if (BCBattleController.Api != null)
			{
				BCViewHelper.Api.ShowBattle(false, null, "Central");
				BCViewHelper.Api.Main.Show("Central");
			}
			// Leave is the message box callback, so closing the box tears the session down.
			BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_CONNECTION_" + reason.ToUpper()), Leave);
			DebugX.LogError("OnServerDisconnect");
		}

		public void Leave()
		{
			// Clearing isInited makes the next Enter reconnect from scratch.
			isInited = false;
			BCExternalService.Api.Disconnect();
			BCViewHelper.Api.Popup.Hide("ChallengeView", false, false);
			BCGameService.Api.ExtendServerLeft(2);
			BCConfig.Api.GameState = GAME_STATE.LOBBY;
			BCConfig.Api.LobbyState = GAME_STATE.LOBBY;
			Destroy(gameObject);
		}

		public void LeaveBattle()
		{
			CmdGetListChallenge();
		}

		/// <summary>
		/// Sends the quit request and then asks for the challenge list again, which reopens
		/// ChallengeView when it is answered. The onComplete callback is only stored here; the
		/// dispatcher runs it when the quit reply comes in.
		/// </summary>
		public void QuitBattleChallenge(Action onComplete = null)
		{
			BCViewHelper.Api.ShowBattle();
			BCExternalService.Api.SendRequest("CHALLENGE_USER_QUIT_BATTLE");
			LeaveBattle();
			BCConfig.Api.GameState = GAME_STATE.LOBBY;
			BCConfig.Api.LobbyState = GAME_STATE.LOBBY;
			BCViewHelper.Api.HideLoading();
			OnQuitComplete = onComplete;
		}

		public void CmdGetListChallenge()
		{
			BCViewHelper.Api.ShowLoading();
			BCExternalService.Api.SendRequest("GET_LIST_CHALLENGE");
		}

		public void SendFire(float angle, int bulletMultiple, int gunID, int lockedFishId)
		{
			// The angle is multiplied by the view factor for the player's own station. If that
			// factor is -1, for example, 30 is sent as -30.
			angle = angle * BCBattleController.Api.GetAngleView(BCBattleController.Api.MySelfInfo.StationId);
			BCExternalService.Api.SendRequest("CHALLENGE_USER_FIRE", "GunID", gunID, "BulletMultiple", bulletMultiple, "Angle", angle, "LockedFishID", lockedFishId);
		}

		public void SendCatchFish(int fishID, int bulletMultiple, int gunID)
		{
			// The current skill effect list is sent together with the catch, so the server sees
			// any active effects.
			BCExternalService.Api.SendRequest("CHALLENGE_USER_CATCH_FISH", "FishID", fishID, "BulletMultiple", bulletMultiple, "GunID", gunID, "skill_effect_list", SkillController.Api.SkillEffectList());
		}

		public void SendCatchSpecialFish(int fishId, int effectID, List<int> ids, int gunID)
		{
			BCExternalService.Api.SendRequest("CHALLENGE_USER_CATCH_SPECIAL_FISH", "FishID", fishId, "effect_id", effectID, "ids", ids, "GunID", gunID);
		}

		public void UserFireSkill(float angle, float posX, float posY, int gunID, int skillId)
		{
			BCExternalService.Api.SendRequest("CHALLENGE_USER_FIRE_SKILL", "Angle", angle, "PosX", posX, "PosY", posY, "GunID", gunID, "SkillID", skillId);
		}

		/// <summary>
		/// Plays the hit effect locally for each listed fish that is still in FishManager and skips
		/// ids that are gone. It then sends the whole list, converted to an object list.
		/// </summary>
		public void SendSkillCatchFish(int skillId, int gunID, List<int> listFish)
		{
			foreach (int id in listFish)
			{
				if (BCBattleController.Api.FishManager.ContainsKey(id))
				{
					BCBattleController.Api.FishManager[id].PlayBulletHit();
				}
			}

			BCExternalService.Api.SendRequest("CHALLENGE_USE_SKILL_CATCH_FISH", "GunID", gunID, "SkillID", skillId, "ListFish", Studio.Socket.SUtils.ToListObject(listFish));
		}

		public void SendChangeWing(int id)
		{
			// Nothing is sent when the id is already the active wing. A wing that is not in
			// WingActiveList only produces a message.
			if (id != BCModel.Api.Player.InfoBase.Active_Wing)
			{
				if (BCModel.Api.Player.InfoBase.WingActiveList.ContainsKey(id))
				{
					BCExternalService.Api.SendRequest("CHANGE_WING", "id", id);
				}
				else
				{
					BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_NO_WING"));
				}
			}
		}

		public void SendChat(Action<Dictionary<string, object>> onComplete, int chatID)
		{
			BCExternalService.Api.SendRequest((Dictionary<string, object> data) => 
			{ 
				onComplete(data);
			}, "CHALLENGE_USER_CHAT", "id", chatID);
		}

		public void CmdQuickBuy()
		{
			BCExternalService.Api.SendRequest("CHALLENGE_QUICK_BUY", "id", GetChallengeID());
		}

		public void CmdRegisterChallenge(int id, Action<Dictionary<string, object>> onCompleteAction)
		{
			BCViewHelper.Api.ShowLoading();
			BCExternalService.Api.SendRequest(onCompleteAction, "CHALLENGE_REGISTER", "id", id);
		}

		/// <summary>
		/// CHALLENGE_ENTER is sent only from the ShowBattle callback, after the battle view is up,
		/// so the server's room replies find the view ready.
		/// </summary>
		public void CmdEnterChallenge(ChallengeData data)
		{
			BCViewHelper.Api.ShowLoading();
			_challengeId = data.Id;
			BCConfig.Api.GameState = GAME_STATE.CHALLENGE;
			BCViewHelper.Api.ShowBattle(true, (GameObject go) =>
			{
				BCExternalService.Api.SendRequest("CHALLENGE_ENTER", "id", data.Id);
			}, "Central");
		}

		/// <summary>
		/// Unlike the other overload, this one switches the canvases directly and closes the
		/// ChallengeView popup before sending CHALLENGE_ENTER from the Battle view's show callback.
		/// </summary>
		public void CmdEnterChallenge(int challengeId)
		{
			_challengeId = challengeId;
			BCViewHelper.Api.ShowLoading();
			BCConfig.Api.GameState = GAME_STATE.CHALLENGE;
			BCViewHelper.Api.BattleCanvasGo.SetActive(true);
			BCViewHelper.Api.Main.Hide("Central", false, false);
			BCViewHelper.Api.Battle.Show("Battle", (GameObject dataResponse) =>{
				BCViewHelper.Api.Popup.Hide("ChallengeView", false, false);
				BCExternalService.Api.SendRequest("CHALLENGE_ENTER", "id", challengeId);
			}, true, null, true, false, false);
		}

		public void CmdGetChallengeLeaderboard(int id, Action<Dictionary<string, object>> onCompleteAction)
		{
			BCViewHelper.Api.ShowLoading();
			BCExternalService.Api.SendRequest(onCompleteAction, "CHALLENGE_GET_LEADERBOARD", "id", id);
		}
	}
}
