/*
 * Runs the client side of a battle where players shoot bullets at fish: it turns local input into
 * fire and skill requests, and turns server commands into fish, bullets, rewards and seat updates
 * on the battle view. OnEnable resets state and, in battle mode, opens the connection through
 * LoginBattle, whose handlers send every server command to OnServerResponse. The login chain runs
 * GET_USER_INFO, then QUICK_PLAY, then LOGIN_BATTLE and ROOM_INFO. Update handles aiming, target
 * locking, fire-rate limiting and the idle kick each frame. Fish, paths and bullets live in shared
 * collections, and server seats pass through GetStationView so players in seats 2 and 3 see a
 * mirrored table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Studio.Socket;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

namespace Studio.BC
{
	public partial class BCBattleController : MonoBehaviour, ISServerResponse
	{
		/// <summary>
		/// Points at the active controller. OnEnable sets it, and both a successful quit and
		/// BattleDisconnect set it back to null; the wheel item delivery checks it for null before
		/// touching the battle.
		/// </summary>
		public static BCBattleController Api;
		public bool IsAutoFire;

		/// <summary>
		/// Invoked at the end of the ROOM_INFO branch and at the end of ChallengeRoomInfo, once
		/// room setup is done; when it is null, nothing is called.
		/// </summary>
		public Action OnInitCompleted;
		/// <summary>
		/// Stored by QuitBattle and run only when the server answers USER_QUIT_BATTLE with a
		/// success code.
		/// </summary>
		public Action OnQuitComplete;
		public BCBattleView BattleView;
		/// <summary>
		/// Live fish keyed by server fish id. AddFish keeps the first fish registered for an id. A
		/// value can be null after its object is destroyed, so readers check both the key and the
		/// value.
		/// </summary>
		public Dictionary<int, BCFish> FishManager;
		List<BCFishPath> _pathManager;
		List<BCBullet> _bulletManager;
		/// <summary>
		/// Maps a server seat to the seat drawn on screen. It stays empty unless the local player
		/// sits in seat 2 or 3. When no entry exists, GetStationView returns the server seat
		/// unchanged.
		/// </summary>
		Dictionary<int, int> _stationViewManager;
		/// <summary>
		/// Only the presence of a key is read, by GetAngleView; the stored values are never looked
		/// up.
		/// </summary>
		Dictionary<int, float> _stationAngleViewManger;
		/// <summary>
		/// Time, as realtimeSinceStartup, of the last local shot. Update keeps at least
		/// M_BulletDelay between shots, and locking a fish resets it.
		/// </summary>
		private float _timeLastShot;
		private float _battleBoardScaleValue;
		/// <summary>
		/// Seconds since the last medal effect. Update adds deltaTime every frame, and
		/// InstanceFishFx resets it to zero when it shows a medal.
		/// </summary>
		private float _medalEffectTime;
		/// <summary>
		/// FISH_SIZE value, as an int, of the fish whose medal was shown last. A fish with a higher
		/// value can show a new medal before the cooldown ends.
		/// </summary>
		private int _medalEffectID;
		/// <summary>
		/// Server id of the fish the local gun is locked on, or 0 when there is no lock.
		/// </summary>
		public int LockFishId;
		/// <summary>
		/// Number of bosses alive. SPAWN_BOSS raises it and RemovePathFish lowers it for boss
		/// paths; when it reaches zero the background music starts again.
		/// </summary>
		private int _bossCount;
		private int _otherUserInfoID;
		private int _otherUserInfoStationID;
		private OtherUserInfoView _otherUserInfoViewGo;
		/// <summary>
		/// Set to false once LOGIN_BATTLE is handled and back to true when the local seat leaves.
		/// </summary>
		private bool _isUserLeft = true;
		private bool _isShowIdleTimeoutWarning;
		/// <summary>
		/// True while the player is picking a target: the next click that lands on a fish locks it.
		/// </summary>
		public bool IsCheckLockFish = false;
		/// <summary>
		/// Idle time in seconds, grown by Update. Once it reaches AFKKickThreshHold the battle is
		/// quit with a timeout message.
		/// </summary>
		public float AFKKickTimer;
		/// <summary>
		/// Keeps the idle quit from being sent again on later frames after the threshold is
		/// crossed.
		/// </summary>
		private bool _isKicked;
		public UserInfo MySelfInfo;
		/// <summary>
		/// Holds the not-enough-money box so that ShowNotEnoughMoneyBox opens at most one.
		/// </summary>
		private BCConfirmBox _confirmNoMoney;

		void OnEnable()
		{
			// Every lock, fire, idle and boss flag is reset here because the component can be
			// disabled and enabled again for a new battle.
			Api = this;

			AFKKickTimer = 0;
			_isKicked = false;
			LockFishId = 0;
			IsAutoFire = false;
			IsCheckLockFish = false;
			_isUserLeft = true;
			_bossCount = 0;
			_isShowIdleTimeoutWarning = false;

			_timeLastShot = 0;
			_medalEffectTime = 0;

			PlaySoundBackground();

			// Each battle gets fresh collections. LoginBattle fills the seat maps with
			// Dictionary.Add, which throws on an existing key, so the maps must start empty.
			_pathManager = new List<BCFishPath>();
			FishManager = new Dictionary<int, BCFish>();
			_bulletManager = new List<BCBullet>();
			_stationViewManager = new Dictionary<int, int>();
			_stationAngleViewManger = new Dictionary<int, float>();

			BattleView = GetComponent<BCBattleView>();

			if (BattleView.BackGround != null)
			{
				BattleView.BackGround.BackgroundFadeAway(false);
			}

			// The bullet and net pools are filled later, when the cached prefabs finish loading
			// asynchronously.
			StartLoadResource();

			// While the battle is enabled, resource updates from the game controller are routed to
			// this class. OnDisable removes the hook.
			BCGameController.Api.OnUpdateBattleResources = UpdateUserResourceResponse;

			// In plain battle mode the server connection starts as soon as the component is
			// enabled.
			if (BCConfig.Api.GameState == GAME_STATE.BATTLE)
			{
				BCGameService.Api.ExtendServerJoined();
				LoginBattle();
			}

			// Outside demo mode the lobby state switches to BATTLE. OnDisable and BattleDisconnect
			// switch it back under the same test.
			if (BCConfig.Api.LobbyState == GAME_STATE.LOBBY && !BCConfig.Api.DemoGameState())
			{
				BCConfig.Api.LobbyState = GAME_STATE.BATTLE;
			}
		}

		/// <summary>
		/// Reverses OnEnable. In battle mode it reports leaving, then removes the resource hook and
		/// returns both states to lobby. ClearAll then disconnects the client and destroys every
		/// fish, path and bullet, and finally the skill state is reset.
		/// </summary>
		void OnDisable()
		{
			if (BCConfig.Api.GameState == GAME_STATE.BATTLE)
			{
				BCGameService.Api.ExtendServerLeft();
			}
			BCGameController.Api.OnUpdateBattleResources = null;

			if (BCConfig.Api.LobbyState == GAME_STATE.BATTLE && !BCConfig.Api.DemoGameState())
			{
				BCConfig.Api.LobbyState = GAME_STATE.LOBBY;
			}
			BCConfig.Api.GameState = GAME_STATE.LOBBY;

			ClearAll();
			SkillController.Api.OnSkillCompleteAction(0);
		}

		/// <summary>
		/// Each frame: advance the medal timer, let LockFish use up a click meant to pick or drop a
		/// target, handle the idle kick, then fire if firing is allowed.
		/// </summary>
		void Update()
		{
			_medalEffectTime += Time.deltaTime;

			bool isPointer = CheckPointer();
			// A false return means this frame's click went to target selection. No shot is fired,
			// and the idle timer does not advance on that frame.
			if (!LockFish(isPointer))
				return;

			//Confirm quit when being idle for too long
			if (AFKKickTimer >= BCConfig.Api.AFKKickThreshHold && !_isKicked)
			{
				// The quit request goes out once. The timeout message box appears only after the
				// server confirms the quit and runs the stored callback.
				_isKicked = true;
				QuitBattle(() =>
					BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_SYSTEM_IDLE_TIMEOUT"))
				);
			}
			else
			{
				AFKKickTimer += Time.deltaTime;
			}

			float shootDelayTime = BCConfig.Api.M_BulletDelay;
			// Firing needs the skill-ready flag and a pointer that is not over UI. A held or
			// pressed left button triggers a shot, and so does auto fire, which is switched on
			// when a fish is locked.
			if (SkillController.Api.IsReadyCastSkill && !isPointer)
			{
				// Check if current skill is target shoot and touch not hit skill's button
				if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || IsAutoFire)
				{
					// Limit shoot speed
					if (Time.realtimeSinceStartup - _timeLastShot >= shootDelayTime && BCConfig.Api.AllBattleGameState())
					{
						// Set setting panel to hide and update scribe list
						if (!BCConfig.Api.DemoGameState())
						{
							BattleView.SetSettingPanelState(true);
							BattleView.RightScene_LeaderBoard.HideLeaderBoard();
						}

						// The shot time is stamped before the target is worked out. A shot that
						// UserFire later refuses for range or money still counts against the
						// delay.
						_timeLastShot = Time.realtimeSinceStartup;
						// Set show all skills to not show
						BattleView.UserInDeskList[MySelfInfo.StationId].OnHideTaskButtonClick();

						// Set hide extra skill 
						BattleView.SkillGroupsView.HideAllExtraSkills();

						Vector3 holderPosition;
						// A locked fish that still exists is the aim point. Otherwise the mouse
						// position in world space is used and the lock id sent becomes 0.
						int _lockFishID = LockFishId;
						if (_lockFishID > 0 && FishManager.ContainsKey(_lockFishID) && FishManager[_lockFishID] != null)
						{
							holderPosition = FishManager[_lockFishID].transform.position;
						}
						else
						{
							_lockFishID = 0;
							holderPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
						}

						Vector3 gunPosition = BattleView.GetGunPosition(MySelfInfo.StationId);
						Vector3 direction = (holderPosition - gunPosition).normalized;
						// Angle in degrees from the gun to the target, measured from +x. For
						// example, a target straight above the gun gives direction (0, 1), and
						// Atan2 turns that into 90.
						float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

						// No shot is fired while this seat's task button panel is open.
						if(!BattleView.UserInDeskList[MySelfInfo.StationId].IsShowTaskButton)
						{
							// A chosen skill that has not been cast yet uses up the shot as a
							// skill fire at the target point. Otherwise a normal bullet is fired.
							if (SkillController.Api.SkillId > 0 && !SkillController.Api.IsCastSkill)
							{
								SkillController.Api.SendFireSkill(angle, holderPosition.x, holderPosition.y);
							}
							else
							{
								UserFire(angle, _lockFishID);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only on resume are bullets destroyed and the bullet, effect and net containers emptied.
		/// Fish are kept, and the bullet list is cleared to match.
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			DebugX.LogError("OnApplicationPause:: " + pauseStatus);
			if (!pauseStatus)
			{
				foreach (BCBullet bcBullet in _bulletManager)
				{
					if (bcBullet != null)
					{
						bcBullet.Destroy();
					}
				}
				_bulletManager.Clear();
				Utils.ClearAllChild(BattleView.BulletContent);
				Utils.ClearAllChild(BattleView.EffectContent);
				Utils.ClearAllChild(BattleView.NetContent);
			}
		}

		public void StartLoadResource()
		{
			BCCache.Api.GetBulletPrefabAsync("bul_1", (GameObject prefab) =>
			{
				BCObjectPool.Api.InitBullet(prefab);
			});

			BCCache.Api.GetNetPrefabAsync("web_1", (GameObject prefab) =>
			{
				BCObjectPool.Api.InitNet(prefab);
			});
		}

		/// <summary>
		/// Reports whether the pointer is over a UI element. On touch devices the first touch's
		/// finger id is tested; otherwise the mouse is tested.
		/// </summary>
		bool CheckPointer()
		{
			if (Input.touchSupported && Input.touchCount > 0)
			{
				return EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId);
			}
			else
			{
				return EventSystem.current.IsPointerOverGameObject();
			}
		}

		/// <summary>
		/// Turning selection off also drops the current lock. Turning it on keeps any existing
		/// lock.
		/// </summary>
		public void CheckLockFish(bool isCheck)
		{
			IsCheckLockFish = isCheck;
			if (!isCheck)
			{
				LockFishId = 0;
			}
		}

		/// <summary>
		/// Handles target locking and keeps an existing lock valid. It returns false only when a
		/// click was used to lock a fish or to drop a lock, so Update stops for that frame. A miss
		/// with no lock returns true, and the click fires normally.
		/// </summary>
		bool LockFish(bool isPointer)
		{
			if (IsCheckLockFish || LockFishId > 0)
			{
				if (Input.GetMouseButtonDown(0) && !isPointer)
				{
					var cam = BCViewHelper.Api.BattleCamera;
					Ray ray = cam.ScreenPointToRay(Input.mousePosition);

					RaycastHit hit;

					// The raycast sees only colliders on the Fish layer, up to M_WaterDeep along
					// the ray from the battle camera.
					int layerMask = 1 << LayerMask.NameToLayer("Fish");

					if (Physics.Raycast(ray, out hit, BCConfig.Api.M_WaterDeep, layerMask))
					{
						//Hit any fish
						BCFish fish = hit.collider.gameObject.GetComponent<BCFish>();
						// Both the Fish tag and a BCFish component are needed to lock. A
						// Fish-layer hit without them still returns false and uses up the click.
						if (hit.collider.gameObject.tag == "Fish" && fish != null)
						{
							LockFishId = fish.FishId;
                            IsCheckLockFish = false;
                            BattleView.LockFishState();
							// Locking switches on auto fire and restarts the shot delay from now.
							IsAutoFire = true;
							_timeLastShot = Time.realtimeSinceStartup;
							// Disable skill hint
							SkillController.Api.DisableSkillHint();
						}
						return false;
					}
					else
					{
						// Clicking empty water while locked drops the lock and returns to
						// selection mode.
						if (LockFishId > 0)
						{
							IsCheckLockFish = true;
							LockFishId = 0;
							RefreshLockFish();
							return false;
						}
						else
						{
							return true;
						}
					}
				}
			}

			// On every frame a lock stays only while the fish exists, has at least one corner on
			// screen and lies inside the gun's angle range. While it stays, the aim line is
			// redrawn from the bullet spawn point to the fish.
			if (LockFishId > 0)
			{
				if (FishManager.ContainsKey(LockFishId) && FishManager[LockFishId] != null && CheckOverlapFish(FishManager[LockFishId].GetRect()))
				{
					var fish = FishManager[LockFishId];
					Vector3 holderPosition = fish.transform.position;
					Vector3 gunPosition = BattleView.GetGunPosition(MySelfInfo.StationId);
					Vector3 direction = (holderPosition - gunPosition).normalized;
					float newAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
					Vector3 bulletPosition = BattleView.GetBulletPosition(MySelfInfo.StationId);

					if (CheckMaxRangeGun(newAngle, MySelfInfo.StationId))
					{
						BattleView.UpdateLockFish(
							new Vector2(bulletPosition.x, bulletPosition.y),
							new Vector2(holderPosition.x, holderPosition.y),
							newAngle);
						return true;
					}
				}

                // release lock fish
                IsCheckLockFish = true;
                // Any failed check ends up here: selection mode is switched back on so a new fish
                // can be picked, and the lock line is hidden.
                LockFishId = 0;
                CheckLockFish(IsCheckLockFish);
                BattleView.UpdateUnLockFish();
                BattleView.LockFishState();
            }
            return true;
		}

		/// <summary>
		/// Check if fish bounds are inside scene view
		/// </summary>
		/// <param name="fishRect"></param>
		/// <returns></returns>
		public bool CheckOverlapFish(List<Vector2> fishRect)
		{
			// The scene is a rectangle centred on the origin. With a main size of 1920 by 1080, a
			// corner counts when x is strictly between -960 and 960 and y is strictly between -540
			// and 540. One corner inside is enough, and an empty list gives false.
			Vector2 mainSize = BCViewHelper.Api.GetMainSize();
			foreach (Vector2 vector2 in fishRect)
			{
				if (vector2.x > -mainSize.x / 2 &&
					vector2.x < mainSize.x / 2 &&
					vector2.y > -mainSize.y / 2 &&
					vector2.y < mainSize.y / 2)
				{
					return true;
				}
			}
			return false;
		}

		private float GetLatencySpawnFish(Dictionary<string, object> dataResponse)
		{
			// time_server is the server timestamp. BCModel turns it into a latency, which the
			// spawn handlers cast to int and use for fish birth times.
			long timeServer = Utils.Get<long>(dataResponse, "time_server");
			float latency = BCModel.Api.GetLatency(timeServer);
			return latency;
		}

		/// <summary>
		/// Dispatches every server command by name. Unknown commands are ignored, and onComplete is
		/// not called by any branch here.
		/// </summary>
		public void OnServerResponse(string cmd, Dictionary<string, object> dataResponse, Action<Dictionary<string, object>> onComplete)
		{
			switch (cmd)
			{
				case "GET_USER_INFO"://When the request to the server 'LOGIN' was sent, this is the first response to be recieved
					// The battle data is set up and the view is built before the keys change.
					// QUICK_PLAY is sent only after the new keys are in place.
					BCConfig.Api.GameBattleData.SetUpBattleData();
					BattleView.InitBattle();
					BCBattleService.Api.ChangeSecretKeys(dataResponse);
					BCBattleService.Api.SendRequest("QUICK_PLAY");
					break;
				case "LOGIN_BATTLE"://After receive secret key from "GET_USER_INFO", send request "QUICK_PLAY" then it will response LOGIN_BATTLE
					// The board is reset before LoginBattle builds the seat maps and seats the
					// local player.
					BattleView.ResetBattleBoard();
					LoginBattle(dataResponse);

					BCBattleService.Api.SendBroadcastReady(delegate (Dictionary<string, object> data)
					{
						DebugX.Log("Ready Broadcast: " + data.DeepTrace());
					});
					break;
				// Last step of the login chain. It seats the players already at the table, sets up
				// the room quest and the next world boss, clears the skill timers, raises
				// OnInitCompleted and hides the loading screen.
				case "ROOM_INFO":
					RoomInfo(dataResponse);
					var questData = Utils.Get<Dictionary<string, object>>(dataResponse, "quest_data");

					RoomQuestInit(questData);
					var nextBoss = Utils.Get<float>(dataResponse, "nTSP");
					var nextBossKind = Utils.Get<int>(dataResponse, "NextBossKind");
					// NextBossKind 0 means no boss is scheduled. Otherwise the FishWiki entry for
					// that kind supplies the multiple range shown with the countdown.
					if (nextBossKind > 0)
					{
						FishWikiData F = BCCache.Api.DataConfig.FishWiki[nextBossKind];
						BattleView.WorldBoss.WorldBossInit(nextBoss, nextBossKind, F.MultipleMin, F.MultipleMax);
					}

					BattleView.OnPreloadComplete();

					// Fix disconnected is on
					SkillController.Api.IceSkillEffectTimeLeft = 0;
					SkillController.Api.SlowSkillEffectTimeLeft = 0;
					SkillController.Api.SpeedSkillEffectTimeLeft = 0;
					// All three timers were just set to zero, so the list passed on is always [0,
					// 0, 0], in the order slow, ice, speed.
					List<float> skillEffectsTimeLeft = new List<float>();
					skillEffectsTimeLeft.Add(SkillController.Api.SlowSkillEffectTimeLeft);
					skillEffectsTimeLeft.Add(SkillController.Api.IceSkillEffectTimeLeft);
					skillEffectsTimeLeft.Add(SkillController.Api.SpeedSkillEffectTimeLeft);
					BattleView.ResetEffectSkills(skillEffectsTimeLeft);

					if (OnInitCompleted != null)
					{
						OnInitCompleted();
					}
					BCViewHelper.Api.HideLoading();
					break;
				case "USER_JOIN":
					UserJoinResponse(dataResponse);	
					break;
				case "USER_LEFT":
					UserLeftResponse(dataResponse);
					break;
				case "SPAWN_FISH":
					SpawnFishResponse(dataResponse);
					break;
				case "SPAWN_PARADE_FISH":
					StartCoroutine(SpawnParadeRealTimeResponse(dataResponse));
					break;
				case "SPAWN_BOSS":
					// The boss count goes up as soon as the command arrives, before the boss path
					// exists.
					_bossCount++;
					StartCoroutine(SpawnBossFishResponse(dataResponse));
					break;
				case "CLEAR_FISH":
					StartCoroutine(ClearFishResponse());
					break;
				case "USER_CATCH_FISH":
					CatchFishResponse(dataResponse);
					break;
				case "C_BD":
					BossDieResponse(dataResponse);
					break;
				case "USER_FIRE":
					UserFireResponse(dataResponse);
					break;
				case "USER_FIRE_SKILL":
					SkillController.Api.FireSkillResponse(dataResponse);
					break;
				case "USE_SKILL_CATCH_FISH":
					SkillCatchFishResponse(dataResponse);
					break;
				case "UPDATE_USER_RESOURCE":
					UpdateUserResourceResponse(dataResponse);
					break;
				case "ROOM_QUEST":
					RoomQuestUpdate(dataResponse);
					break;
				case "BATTLE_USER_QUEST":
					UserQuestInit(dataResponse);
					break;
				case "LUCKY_MATCH_SPIN":
					LuckyQuestSpin(dataResponse);
					break;
				case "LEVEL_UP_REWARD":
					// The reward applies only when the levelled seat, after mapping, is the local
					// seat. The highest Level in the reward list is kept, so entries for level 5
					// and then 7 leave the player at 7. Every suite_common_id is passed to the
					// view.
					var stationLevelup = Utils.Get<int>(dataResponse, "StationID");
					var levelupstationId = GetStationView(stationLevelup);
					if (MySelfInfo.StationId == levelupstationId)
					{
						var suitIds = new List<int>();
						var rewardList = Utils.Get<List<object>>(dataResponse, "reward");
						foreach (Dictionary<string, object> i in rewardList)
						{
							var charLevel = Utils.Get<int>(i, "Level");
							if (charLevel > MySelfInfo.Level)
								MySelfInfo.Level = charLevel;
							suitIds.Add(Utils.Get<int>(i, "suite_common_id"));
						}
						BattleView.UserLevelUpAddItem(suitIds);
					}
					break;
				case "USER_CHAT":
					ShowChatBox(dataResponse);
					break;
				case "SEND_GIFT_EFFECT":
					SendGiftEffect(dataResponse);
					break;
				case "ACTIVE_ENERGY_SKILL":// Active user skill
					SkillController.Api.IsReadyCastUserSkill = true;
					BattleView.SetActiveEnergySkill(MySelfInfo.StationId, true);
					break;
				case "USER_CATCH_SPECIAL_FISH":
					CatchSpecialFishResponse(dataResponse);
					break;
				case "USER_QUIT_BATTLE":
					{
						// On success the battle canvas is hidden, the static instance is cleared
						// and the callback stored by QuitBattle runs. Any other code shows the
						// server's error text.
						var ec = Utils.Get<int>(dataResponse, "ec");
						var es = Utils.Get<string>(dataResponse, "es");
						if (ec == (int)EnumResponseCode.Error_Success)
						{
							BCGameService.Api.ExtendServerLeft();
							BCViewHelper.Api.BattleCanvasGo.SetActive(false);
							BCViewHelper.Api.ShowBattle();
							Api = null;

							if (OnQuitComplete != null)
							{
								OnQuitComplete();
							}
						}
						else
						{
							BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(es));
						}
					}
					break;
				case "UPDATE_OTHER_USER_RESOURCE":
					{
						// On success with a gem value, the desk whose user id matches gets the new
						// gem count. Every other case shows the error text, including a success
						// that carries no gem.
						var ec = Utils.Get<int>(dataResponse, "ec");
						var es = Utils.Get<string>(dataResponse, "es");
						if (ec == (int)EnumResponseCode.Error_Success && dataResponse.ContainsKey("gem"))
						{
							int uid = Utils.Get<int>(dataResponse, "UserID");
							long gem = Utils.Get<long>(dataResponse, "gem");
							BattleView.UserInDeskList.Find(x => x.UserInfo.UserId == uid).UpdateGem(gem);
						}
						else
						{
							BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(es));
						}
					}
					break;
				case "CHANGE_WING":
					ChangeWingResponse(dataResponse);
					break;
				case "BOSS_REWARD":
					BossRewardResponse(dataResponse);
					break;
				case "JACKPOT_BOSS_REWARD":
					JackPotResponse(dataResponse);
					break;
				case "JACKPOT_PRICE_UPDATE":
					UpdateJackpotPrice(dataResponse);
					break;
				case "BROADCAST_MSG":
					{
						// Broadcasts are skipped in review mode. The text is built from the
						// language key and its parameters and shown at priority 1, with no
						// interval and no link.
						var ec = Utils.Get<int>(dataResponse, "ec");
						if (ec == (int)EnumResponseCode.Error_Success && !BCConfig.Api.IsReview)
						{
							var param = Utils.Get<List<object>>(dataResponse, "param");
							var desc = Utils.Get<string>(dataResponse, "desc");
							var text = LanguageManager.api.GetKey(desc, param);
							DebugX.Log(Utils.DeepTrace(dataResponse));

							Dictionary<string, object> dict = new Dictionary<string, object>();
							dict.Add("Interval", 0);
							dict.Add("Priority", 1);
							dict.Add("Msg", text);
							dict.Add("UrlLink", string.Empty);
							BCViewHelper.Api.ShowBroadcast(new BroadcastInfo().Parse(dict));
						}
					}
					break;
				case "BATTLE_NOTIFY":
					{
						var ec = Utils.Get<int>(dataResponse, "ec");
						if (ec == (int)EnumResponseCode.Error_Success)
						{
							// Only KickUser is handled. Both callbacks given to the box quit the
							// battle if one is running and then log out, so either answer leads to
							// logout.
							var type = (EnumBattleNotify)Utils.Get<int>(dataResponse, "type");
							var msg = Utils.Get<string>(dataResponse, "message");
							if (type == EnumBattleNotify.KickUser)
							{
								BCViewHelper.Api.ShowConfirmBox(LanguageManager.api.GetKey(msg), () =>
								{
									if (BCConfig.Api.AllBattleGameState())
									{
										BCConfig.Api.GameBattleData.QuitBattle(() => BCGameController.Api.Logout());
									}
									else
									{
										BCGameController.Api.Logout();
									}
								}, () =>
								{
									if (BCConfig.Api.AllBattleGameState())
									{
										BCConfig.Api.GameBattleData.QuitBattle(() => BCGameController.Api.Logout());
									}
									else
									{
										BCGameController.Api.Logout();
									}
								});
							}
						}
					}
					break;
				case "NOTIFY_USER_FINISH_QUEST":
					BattleView.UserInDeskList[MySelfInfo.StationId].ShowNotify(true);
					break;
				case "ITEM_EXP_VALUE_NOTIFY":
					ItemExpValueNotify(dataResponse);
					break;
			}
		}

		/// <summary>
		/// Rolls the state back the same way OnDisable does but does not clear any objects, then
		/// shows the battle screen and clears the static instance. It runs on a server disconnect
		/// and when the local seat leaves.
		/// </summary>
		public void BattleDisconnect()
		{
			if (BCConfig.Api.GameState == GAME_STATE.BATTLE)
			{
				BCGameService.Api.ExtendServerLeft();
			}
			if (BCConfig.Api.LobbyState == GAME_STATE.BATTLE && !BCConfig.Api.DemoGameState())
			{
				BCConfig.Api.LobbyState = GAME_STATE.LOBBY;
			}
			BCConfig.Api.GameState = GAME_STATE.LOBBY;
			BCViewHelper.Api.ShowBattle();

			Api = null;
		}
		/// <summary>
		/// Quit Battle
		/// </summary>
		/// <param name="onComplete"></param>
		public void QuitBattle(Action onComplete = null)
		{
			// Only the request is sent here; onComplete runs later, from the USER_QUIT_BATTLE
			// success branch. A second call before that replaces the stored callback.
			BCBattleService.Api.SendRequest("USER_QUIT_BATTLE");
			OnQuitComplete = onComplete;
		}

		#region WebResponse

		/// <summary>
		/// Only logs the command; LOGIN and REGISTER have empty cases.
		/// </summary>
		void OnWebResponse(string cmd, Dictionary<string, object> data)
		{
			DebugX.Log("OnWebResponse:" + cmd);
			switch (cmd)
			{
				case "LOGIN":
					break;
				case "REGISTER":

					break;
			}
		}

		void OnWebserviceError(string cmd, Dictionary<string, object> data)
		{
			// The message goes through GetKey once here and a second time when it is shown.
			BCViewHelper.Api.HideLoading();
			var es = Utils.Get<string>(data, "message");
			es = LanguageManager.api.GetKey(es);
			BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(es));
		}
		#endregion

		internal void OnServerDisconnect(string type, string reason)
		{
			// The reason is upper-cased and added to a key prefix, so a reason of "timeout" looks
			// up ID_GUI_CONNECTION_TIMEOUT.
			BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_CONNECTION_" + reason.ToUpper()));
			BattleDisconnect();
		}

		/// <summary>
		/// Reads and writes the level on MySelfInfo, so it needs LOGIN_BATTLE to have been handled
		/// first.
		/// </summary>
		public int MyselfLevel
		{
			get
			{
				return MySelfInfo.Level;
			}
			set
			{
				MySelfInfo.Level = value;
			}
		}

		public long MyselfGem()
		{
			return MySelfInfo.Gem;
		}

		/// <summary>
		/// Show Myself Info
		/// </summary>
		public void ShowUserInfo()
		{
			// The popup opens asynchronously, and the user info feature is opened only if the
			// popup has a BCUserInfoFullView.
			BCViewHelper.Api.Popup.Show("UserInfoFullView", delegate (GameObject go)
			{
				var userFullInfo = go.GetComponent<BCUserInfoFullView>();
				if (userFullInfo != null)
				{
					userFullInfo.OpenFeature(EnumFeature.UserInfo);
				}
			});
		}

		//Show Other User Info
		public void ShowOtherUserInfo(int stationID, int userID)
		{
			// The other user's data is fetched first, then the popup opens with it. The desk is
			// read by stationID as an index into the view's seat list.
			BCGameService.Api.GetOtherUserInfo((Dictionary<string, object> dataResponse) =>
			{
				BCViewHelper.Api.Popup.Show("OtherUserInfo", delegate (GameObject go)
				{
					_otherUserInfoViewGo = go.GetComponent<OtherUserInfoView>();
					_otherUserInfoViewGo.InitUserInfo(userID, BattleView.UserInDeskList[stationID].UserInfo, dataResponse);
				});
			}, userID);

		}

		/// <summary>
		///  stationView [0,1,2,3,..,N] ~ 0,1,2,0,1,2,..., (relative of real index ex. 2,3),(1,4),..
		/// </summary>
		/// <param name="stationReal"></param>
		/// <returns></returns>
		public int GetStationView(int stationReal)
		{
			// With no flip every seat maps to itself. With the local player in seat 2 or 3, seats
			// 0 and 1 swap with 2 and 3, so server seat 2 becomes view seat 0 and view seat 1
			// holds server seat 3.
			if (!_stationViewManager.ContainsKey(stationReal))
			{
				return stationReal;
			}
			else
			{
				return _stationViewManager[stationReal];
			}
		}

		/// <summary>
		/// Returns 1 when the view is not flipped and -1 for seats 0 to 3 when it is, because the
		/// flip adds all four keys. Multiplying an angle by this mirrors the aim between server and
		/// screen.
		/// </summary>
		public float GetAngleView(int stationView)
		{
			if (!_stationAngleViewManger.ContainsKey(stationView))
			{
				return 1f;
			}
			else
			{
				return -1f;
			}
		}

		/// <summary>
		/// Only the flip in LoginBattle fills the seat map, so any entry means the table is drawn
		/// upside down.
		/// </summary>
		private bool HasFlipView()
		{
			return (_stationViewManager.Count > 0);
		}

		#region BattleResponse
		/// <summary>
		/// Shows the loading screen and starts the battle service with this controller's handlers.
		/// From then on, server answers arrive through OnServerResponse.
		/// </summary>
		public void LoginBattle()
		{
			BCViewHelper.Api.ShowLoading();
			BCBattleService.Api.Init(OnServerResponse, OnServerDisconnect, OnWebResponse, OnWebserviceError);
		}

		public void LoginBattle(Dictionary<string, object> dataResponse)
		{
			// Get State Login - UserJoin and Set for UserInDesk	
			UserInDeskInfo userInDeskInfo = new UserInDeskInfo().Parse(dataResponse);
			// The same response is parsed twice: once as the desk entry for the view and once as
			// the local player's info.
			MySelfInfo = new UserInfo().Parse(dataResponse);

			// Seats 2 and 3 get a mirrored table: seats swap in pairs and GetAngleView negates
			// angles for seats 0 to 3. Seats 0 and 1 leave both maps empty.
			if (MySelfInfo.StationId == 2 || MySelfInfo.StationId == 3)
			{
				_stationViewManager.Add(0, 2);
				_stationViewManager.Add(1, 3);
				_stationViewManager.Add(2, 0);
				_stationViewManager.Add(3, 1);
				
				_stationAngleViewManger.Add(2, -1);
				_stationAngleViewManger.Add(3, -1);
				_stationAngleViewManger.Add(0, 1);
				_stationAngleViewManger.Add(1, 1);
			}
			int stationView = GetStationView(userInDeskInfo.StationId);
			userInDeskInfo.StationId = stationView;
			
			BattleView.MySelf(userInDeskInfo);

			// From here on MySelfInfo.StationId holds the view seat. Every desk index and seat
			// comparison in this class relies on that.
			int stationViewSelf = GetStationView(MySelfInfo.StationId);
			MySelfInfo.StationId = stationViewSelf;

			SkillController.Api.SetUp(MySelfInfo.StationId, BattleView);
			SkillController.Api.UpdateUserSkillEnergy(MySelfInfo.UserSkillPercent);
			BattleView.SetActiveEnergySkill(MySelfInfo.StationId, false);
			_isUserLeft = false;
			// The shot delay is counted from login.
			_timeLastShot = Time.realtimeSinceStartup;

			_isShowIdleTimeoutWarning = false;

			// Set item card
			BattleView.SkillGroupsView.SetAllItemCardQuantities();
		}

		public void SetEffectItemCardQuantity(int shopId, int quantity)
		{
			// Only shop ids 101 to 104 update a card, and each one passes its own id as both the
			// skill id and the shop id. Other ids are ignored.
			switch (shopId)
			{
				case 101:
					BattleView.SetSkillQuantity(EnumIngameSkillType.EFFECT_SKILL, 101, quantity, shopId);
					break;
				case 102:
					BattleView.SetSkillQuantity(EnumIngameSkillType.EFFECT_SKILL, 102, quantity, shopId);
					break;
				case 103:
					BattleView.SetSkillQuantity(EnumIngameSkillType.EFFECT_SKILL, 103, quantity, shopId);
					break;
				case 104:
					BattleView.SetSkillQuantity(EnumIngameSkillType.EFFECT_SKILL, 104, quantity, shopId);
					break;
			}
		}

		public void ChangeBattlePoint(long battlePoint)
		{
			BattleView.ChangeChallengeBattlePoint(battlePoint);
		}

		public void ChangeTournamentClassText(string str)
		{
			BattleView.ChangeTournamentClassText(str);
		}

		public void UserJoinResponse(Dictionary<string, object> dataResponse)
		{
			/*
			 *  GetStationView. interpreter station id in user-in-desk from view
			 *  
			 */

			UserInDeskInfo userInDeskInfo = new UserInDeskInfo().Parse(dataResponse);

			// The server seat is converted to a view seat before the view places the arriving
			// player.
			userInDeskInfo.StationId = GetStationView(userInDeskInfo.StationId);

			if (dataResponse.ContainsKey("total_player"))
			{
				int totalPlayer = Utils.Get<int>(dataResponse, "total_player");
				BattleView.ChangeChallengeTotalPlayer(totalPlayer);
			}

			BattleView.UserCome(userInDeskInfo);
		}

		public void UserLeftResponse(Dictionary<string, object> dataResponse)
		{
			int stationId = Utils.Get<int>(dataResponse, "StationID");
			int stationView = GetStationView(stationId);
			if (dataResponse.ContainsKey("total_player"))
			{
				int totalPlayer = Utils.Get<int>(dataResponse, "total_player");
				BattleView.ChangeChallengeTotalPlayer(totalPlayer);
			}

			BattleView.UserLeft(stationView);

			// Check my self
			if (stationView == MySelfInfo.StationId)
			{
				// If the seat that left is the local one, the controller disconnects and goes back
				// to the battle screen.
				_isUserLeft = true;
				BattleDisconnect();
			}
		}

		/// <summary>
		/// Each key is optional. Gold and gem redraw the local desk only when the value has
		/// changed. battle_point and pk_point feed the same challenge display, so when both are
		/// present the pk_point value is what stays shown.
		/// </summary>
		public void UpdateUserResourceResponse(Dictionary<string, object> dataResponse)
		{
			//Update Gold
			if (dataResponse.ContainsKey("Gold"))
			{
				var oldGold = MySelfInfo.Gold;
				var gold = Utils.Get<long>(dataResponse, "Gold");
				if (gold != oldGold)
				{
					MySelfInfo.Gold = gold;
					BattleView.UserInDeskList[MySelfInfo.StationId].GoldText.text = Utils.ToMoneyFormat(gold);
				}
			}

			//Update battle point
			if (dataResponse.ContainsKey("battle_point"))
			{
				long battlePoint = Utils.Get<long>(dataResponse, "battle_point");
				BattleView.ChangeChallengeBattlePoint(battlePoint);
			}

			//Update pk point
			if (dataResponse.ContainsKey("pk_point"))
			{
				long pkPoint = Utils.Get<long>(dataResponse, "pk_point");
				BattleView.ChangeChallengeBattlePoint(pkPoint);
			}

			//Update gem
			if (dataResponse.ContainsKey("gem"))
			{
				var gem = Utils.Get<long>(dataResponse, "gem");
				var oldGem = MySelfInfo.Gem;

				if (gem != oldGem)
				{
					MySelfInfo.Gem = gem;
					BattleView.UserInDeskList[MySelfInfo.StationId].GemText.text = Utils.ToMoneyFormat(gem);
				}
			}
		}

		public void RoomInfo(Dictionary<string, object> dataResponse)
		{
			// Seats every player already in the room at their view station; an empty list changes
			// nothing.
			List<object> listUserInDesk = Utils.Get<List<object>>(dataResponse, "UserInfoInDesk");

			int countUser = listUserInDesk.Count;
			if (countUser > 0)
			{
				foreach (Dictionary<string, object> dict in listUserInDesk)
				{
					UserInDeskInfo userInDeskInfo = new UserInDeskInfo().Parse(dict);
					int stationView = GetStationView(userInDeskInfo.StationId);
					userInDeskInfo.StationId = stationView;

					BattleView.UserCome(userInDeskInfo);
				}
			}

		}

		/// <summary>
		/// Challenge-mode version of room setup. Each part is optional, and it ends by marking
		/// preload complete and raising OnInitCompleted whatever was present.
		/// </summary>
		public void ChallengeRoomInfo(Dictionary<string, object> dataResponse)
		{
			if (dataResponse.ContainsKey("UserInfoInDesk"))
			{
				List<object> listUserInDesk = Utils.Get<List<object>>(dataResponse, "UserInfoInDesk");

				int countUser = listUserInDesk.Count;
				if (countUser > 0)
				{
					foreach (Dictionary<string, object> dict in listUserInDesk)
					{
						UserInDeskInfo userInDeskInfo = new UserInDeskInfo().Parse(dict);
						int stationView = GetStationView(userInDeskInfo.StationId);
						userInDeskInfo.StationId = stationView;

						BattleView.UserCome(userInDeskInfo);
					}
				}
			}

			if (dataResponse.ContainsKey("total_player"))
			{
				int totalPlayer = Utils.Get<int>(dataResponse, "total_player");
				BattleView.ChangeChallengeTotalPlayer(totalPlayer);
			}

			if (dataResponse.ContainsKey("rank"))
			{
				int rank = Utils.Get<int>(dataResponse, "rank");
				BattleView.ChangeChallengeRank(rank);
			}

			if (dataResponse.ContainsKey("timeLeft"))
			{
				long timeLeft = Utils.Get<long>(dataResponse, "timeLeft");
				BattleView.InitChallengeTimeLeft(timeLeft);
			}
			BattleView.OnPreloadComplete();
			if (OnInitCompleted != null)
			{
				OnInitCompleted();
			}
		}

		private void ClearAll()
		{
			// The client disconnects before any object is destroyed. Each list is walked before it
			// is cleared, and null entries are skipped.
			BCBattleClient.Api.Disconnect();
			foreach (BCBullet bcBullet in _bulletManager)
			{
				if (bcBullet != null)
				{
					bcBullet.Destroy();
				}
			}
			foreach (BCFishPath bcFishPath in _pathManager)
			{
				if (bcFishPath != null)
				{
					bcFishPath.Destroy();
				}
			}
			foreach (BCFish bcFish in FishManager.Values)
			{
				if (bcFish != null)
				{
					bcFish.Destroy();
				}
			}
			Utils.ClearAllChild(BattleView.BulletContent);
			Utils.ClearAllChild(BattleView.EffectContent);
			Utils.ClearAllChild(BattleView.NetContent);
			Utils.ClearAllChild(BattleView.FishContent);
			Utils.ClearAllChild(BattleView.TopPriorityContent);

			// Reset lock target
			BattleView.LockFishState(false, false);
			// The lock view and the lock id are reset together with the objects, so the next
			// battle starts with no lock.
			BattleView.UpdateUnLockFish();

			_bulletManager.Clear();
			FishManager.Clear();
			_pathManager.Clear();
			_bossCount = 0;

			// Reset skill state
			SkillController.Api.SkillId = 0;
			LockFishId = 0;
		}

		#endregion

		#region BattleBlueprint

		public void RoomQuestInit(Dictionary<string, object> questData)
		{
			// Reads the quest fields from the ROOM_INFO quest_data block and passes them to the
			// room quest view unchanged.
			int quest_id = Utils.Get<int>(questData, "ID");
			int quest_target = Utils.Get<int>(questData, "quest_target");
			int current_quantity = Utils.Get<int>(questData, "current_quantity");
			int quest_quantity = Utils.Get<int>(questData, "quest_quantity");
			int boss_id = Utils.Get<int>(questData, "BossID");

			BattleView.RoomQuest.RoomQuestInit(quest_id, quest_target, current_quantity, quest_quantity, boss_id);
		}

		public void RoomQuestUpdate(Dictionary<string, object> questData)
		{
			int quest_id = Utils.Get<int>(questData, "ID");
			int quest_target = Utils.Get<int>(questData, "quest_target");
			int current_quantity = Utils.Get<int>(questData, "current_quantity");
			int quest_quantity = Utils.Get<int>(questData, "quest_quantity");
			// In a quest update, reward is the gem reward handed to the view.
			int gemReward = Utils.Get<int>(questData, "reward");

			BattleView.RoomQuest.RoomQuestUpdate(quest_id, quest_target, current_quantity, quest_quantity, gemReward);
		}

		public void UserQuestInit(Dictionary<string, object> userQuestData)
		{
			BattleView.UserQuest.UserQuestInit(userQuestData);
		}

		public void LuckyQuestSpin(Dictionary<string, object> rewardData)
		{
			// Ignored when no user quest is open.
			if (BattleView.UserQuest.UserQuest != null)
			{
				BattleView.UserQuest.UserQuest.CardButtonClickResponse(rewardData);

			}
		}

		public void SpawnFishResponse(Dictionary<string, object> dataResponse)
		{
			// Fish in one message appear one after another. With separation 0.5 and three fish,
			// the coroutines wait 0, 0.5 and 1.0 seconds. Latency is truncated to an int, so 1.8
			// becomes 1, and every fish gets that value as its birth time.
			List<object> list = Utils.Get<List<object>>(dataResponse, "ListFish");
			float latency = GetLatencySpawnFish(dataResponse);

			float interval = Utils.Get<float>(dataResponse, "separation");
			float separationTime = 0;
			int _latencyTemp = (int)latency;

			foreach (Dictionary<string, object> item in list)
			{
				var fishId = Utils.Get<int>(item, "FishID");
				// A FishID of 0 is logged as an error, but the fish is still spawned.
				if (fishId == 0)
				{
					DebugX.LogError("Error SpawnFish Response: \n" + Utils.DeepTrace(dataResponse));
				}
				StartCoroutine(SpawnFishSeparation(separationTime, item, _latencyTemp));
				separationTime += interval;
			}
		}

		IEnumerator SpawnFishSeparation(float separationTime, Dictionary<string, object> fishObject, int latency)
		{
			// Parsing waits until the delay is over, so each fish is built only when it appears.
			yield return new WaitForSeconds(separationTime);

			FishInfo fishInfo = new FishInfo().Parse(fishObject);
			fishInfo.BirthTime = latency;

			InstanceFish(fishInfo);
		}

		public IEnumerator SpawnParadeRealTimeResponse(Dictionary<string, object> dataResponse)
		{
			ParadeFishRealTimeInfo spawnParadeRealTimeInfo = new ParadeFishRealTimeInfo().Parse(dataResponse);
			// Latency is added to the server birth time. Below 3 the arrival warning plays, and in
			// every case spawning waits 3 seconds.
			spawnParadeRealTimeInfo.BirthTime += (int)GetLatencySpawnFish(dataResponse);
			if (spawnParadeRealTimeInfo.BirthTime < 3)
			{
				InstanceNotifyFx("CaTranFX");
			}
			yield return new WaitForSeconds(3f);
			bool hasFlipView = HasFlipView();

			string pathKind = "" + spawnParadeRealTimeInfo.PathKind;
			FishPathChild pathChild = BCConfig.Api.M_FishPathData.GetFishPathFromKind(pathKind);
			Vector3 pos = BCConfig.Api.M_FishPathData.GetPathStartPos(pathKind);
			// A start left of x 0 on a left-facing path gives -1, which turns the path 180 degrees
			// about y. The same path starting on the right gives 1 and no turn.
			int pathDirection = (pos.x < 0) ? (pathChild.IsLeft ? -1 : 1) : (pathChild.IsLeft ? 1 : -1);
			// In a flipped view the start height is mirrored, so y 200 becomes MaxHeight minus
			// 200, and the path is also turned 180 degrees about x.
			pos.y = (hasFlipView) ? ScreenSize.MaxHeight - pos.y : pos.y;

			Vector3 scale = BCConfig.Api.M_FishPathData.GetPathScale(pathKind);
			Vector3 angle = Vector3.zero;
			angle.y = (pathDirection == -1) ? 180 : 0;
			angle.x = (hasFlipView) ? 180 : 0;

			BCObjectPool.Api.GetPathAsync(pathKind, pathGo =>
			{
				// The fish container can be gone by the time the pooled path arrives. In that case
				// the path object is destroyed instead of being placed.
				if (BattleView.FishContent == null)
				{
					Destroy(pathGo);
					return;
				}

				pathGo.transform.SetParent(BattleView.FishContent, false);
				pathGo.transform.localScale = scale;

				pathGo.transform.localPosition = pos;
				pathGo.transform.localRotation = Quaternion.Euler(angle);
				pathGo.SetActive(true);
				pathGo.GetComponent<BCFishPath>().InitParadeFish(pathKind, spawnParadeRealTimeInfo,
					pathChild, hasFlipView, BattleView.IsFlipFish);
			});
		}

		IEnumerator SpawnBossFishResponse(Dictionary<string, object> dataResponse)
		{
			BossFishInfo bossFishInfo = new BossFishInfo().Parse(dataResponse);
			bossFishInfo.BirthTime += (int)GetLatencySpawnFish(dataResponse);

			// A boss whose latency-adjusted birth time is 2 or less waits 2 seconds and shows the
			// appear effect. An older boss skips both and has 2 taken off its birth time, so 5
			// becomes 3.
			if (bossFishInfo.BirthTime <= 2)
			{
				yield return new WaitForSeconds(2);
				InstanceBossAppearFx(bossFishInfo.FishKind);
			}
			else
			{
				bossFishInfo.BirthTime -= 2;
			}

			var nextBossTime = Utils.Get<float>(dataResponse, "nTSP");
			var nextBossKind = Utils.Get<int>(dataResponse, "NextBossKind");
			var remainTime = Utils.Get<int>(dataResponse, "remaining_time");
			if (nextBossKind > 0)
			{
				FishWikiData F = BCCache.Api.DataConfig.FishWiki[nextBossKind];
				BattleView.WorldBoss.WorldBossInit(nextBossTime, nextBossKind, F.MultipleMin, F.MultipleMax);
			}

			// For fish kind 105 with remaining time above 0, the jackpot panel is shown with that
			// time.
			if(bossFishInfo.FishKind == 105 && remainTime > 0)
			{
				BattleView.ShowJackpot(remainTime);
			}

			bool hasFlipView = HasFlipView();

			string pathKind = "" + bossFishInfo.PathKind;
			FishPathChild pathChild = BCConfig.Api.M_FishPathData.GetFishPathFromKind(pathKind);
			Vector3 pos = BCConfig.Api.M_FishPathData.GetPathStartPos(pathKind);
			Vector3 scale = BCConfig.Api.M_FishPathData.GetPathScale(pathKind);

			pos.y = (hasFlipView) ? ScreenSize.MaxHeight - pos.y : pos.y;

			// Unlike normal and parade fish, boss paths get no y rotation for direction; only the
			// flip turns them about x.
			Vector3 angle = Vector3.zero;
			angle.x = (hasFlipView) ? 180 : 0;

			BCObjectPool.Api.GetPathAsync(pathKind, pathGo =>
			{
				if (BattleView.FishContent == null)
				{
					Destroy(pathGo);
					return;
				}

				pathGo.transform.SetParent(BattleView.FishContent, false);
				pathGo.transform.localScale = scale;

				pathGo.transform.localPosition = pos;
				pathGo.transform.localRotation = Quaternion.Euler(angle);
				pathGo.SetActive(true);

				pathGo.GetComponent<BCFishPath>().InitBossFish(pathKind,
					bossFishInfo, pathChild, hasFlipView, BattleView.IsFlipFish);

			});
		}

		/// <summary>
		/// Places one pooled path for a normal fish. When flipped, the incoming position is changed
		/// in place. Direction compares x with ScreenSize.MiddleWidth rather than with 0 as parade
		/// paths do, and the scale is a uniform M_ScalePath.
		/// </summary>
		void InstanceFish(FishInfo fishInfo, int fishDemoId = 0)
		{
			bool hasFlipView = HasFlipView();
			string pathKind = "" + fishInfo.PathKind;
			FishPathChild pathChild = BCConfig.Api.M_FishPathData.GetFishPathFromKind(pathKind);
			Vector3 scale = Vector3.one * BCConfig.Api.M_ScalePath;

			float y = fishInfo.Pos.y;
			fishInfo.Pos.y = (hasFlipView) ? ScreenSize.MaxHeight - y : y;
			int pathDirection = (fishInfo.Pos.x < ScreenSize.MiddleWidth) ? (pathChild.IsLeft ? -1 : 1) : (pathChild.IsLeft ? 1 : -1);
			Vector3 angle = Vector3.zero;
			angle.x = (hasFlipView) ? 180 : 0;
			angle.y = (pathDirection == -1) ? 180 : 0;

			// fishDemoId fills in the id only when it is positive and the parsed id is 0.
			if (fishDemoId > 0 && fishInfo.FishId == 0)
			{
				fishInfo.FishId = fishDemoId;
			}

			BCObjectPool.Api.GetPathAsync(pathKind + "", pathGo =>
			{
				pathGo.transform.SetParent(BattleView.FishContent, false);
				pathGo.transform.localScale = scale;

				pathGo.transform.localPosition = fishInfo.Pos;
				pathGo.transform.localRotation = Quaternion.Euler(angle);
				pathGo.SetActive(true);
				pathGo.GetComponent<BCFishPath>().InitFish(pathKind + "", fishInfo, pathChild,
					hasFlipView, BattleView.IsFlipFish, pathDirection);
			});
		}

		public void AddFish(BCFish bcFish)
		{
			// Null fish and repeated ids are ignored, so the first fish registered for an id
			// stays.
			if (bcFish != null && !FishManager.ContainsKey(bcFish.FishId))
			{
				FishManager.Add(bcFish.FishId, bcFish);
			}
		}

		public void RemoveFish(BCFish bcFish)
		{
			if (FishManager.ContainsKey(bcFish.FishId))
			{
				FishManager.Remove(bcFish.FishId);
			}
		}

		public void AddPathFish(BCFishPath bcPath)
		{
			if (!_pathManager.Contains(bcPath))
			{
				_pathManager.Add(bcPath);
			}
		}

		public void RemovePathFish(BCFishPath bcPath)
		{
			// Removing a boss path lowers the boss count. At zero or below, the count is clamped
			// to 0 and the background music starts again.
			if (bcPath.PathKind == PATH_KIND.BOSS)
			{
				_bossCount--;
				if (_bossCount <= 0)
				{
					_bossCount = 0;
					PlaySoundBackground();
				}
			}
			_pathManager.Remove(bcPath);
		}

		public void FlipAllFishManager(bool isFlip)
		{
			// Applies the top flip to every registered fish.
			foreach (KeyValuePair<int, BCFish> keyValuePair in FishManager)
			{
				keyValuePair.Value.TopFlip(isFlip);
			}
		}

		public IEnumerator ClearFishResponse()
		{
			// Non-boss fish leave FishManager at once, so catch and lock code stops seeing them,
			// and every path record is dropped. After 2 seconds the ClearFish effect receives the
			// collected fish to fade, and the effect is destroyed 2 seconds after it appears.
			Dictionary<int, BCFish> clearFishList = new Dictionary<int, BCFish>();
			foreach (BCFish bcFish in FishManager.Values)
			{
				if (!bcFish.IsBoss && bcFish != null && !clearFishList.ContainsKey(bcFish.FishId))
				{
					clearFishList.Add(bcFish.FishId, bcFish);
				}
			}
			foreach (BCFish bcFish in clearFishList.Values)
			{
				if (bcFish != null)
				{
					FishManager.Remove(bcFish.FishId);
				}
			}
			_pathManager.Clear();
			yield return new WaitForSeconds(2);

			BCObjectPool.Api.GetEffectAsync("ClearFish", effect =>
			{
				ClearFishFX clearFishFx = effect.transform.Find("Fade").gameObject.GetComponent<ClearFishFX>();
				effect.transform.SetParent(BattleView.EffectContent);
				effect.SetActive(true);
				clearFishFx.AddClearFishList(clearFishList);
				Destroy(effect, 2);
			});
			PlaySoundBackground();
		}

		public void SpawnFishTesting(int fishKind, int pathKind)
		{
			// Builds a minimal fish record at a fixed position with no FishID, then spawns it the
			// same way as a server fish.
			Dictionary<string, object> dict = new Dictionary<string, object> {
				{
					"PosZ",
					300
				},
				{
					"PathKind",
					pathKind
				},
				{
					"PosX",
					1400
				},
				{
					"PosY",
					400
				},
				{
					"FishKind",
					fishKind
				},
				{
					"ItemID",
					0
				}
			};
			InstanceFish(new FishInfo().Parse(dict), 0);
		}

		public void SpawnParadeFishTesting(int fishKind, int pathKind)
		{
			int fishNum = BCConfig.Api.M_FishPathData.GetFishPathFromKind(pathKind + "").FishNum;
			DebugX.Log(fishNum);
			List<object> list = new List<object>();
			// Ids run from 1 to FishNum - 1, so a path with FishNum 10 gets 9 fish.
			for (int i = 1; i < fishNum; i++)
			{
				Dictionary<string, object> dict = new Dictionary<string, object> {
					{ "FishID", i },
					{ "FishKind", fishKind },
					{ "SpecialKind", 0 }
				};
				list.Add(dict);
			}

			// time_server is the whole seconds since 1970 by the local clock, multiplied by 1000.
			long timestamp = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
			double milliseconds = timestamp * 1000;
			Dictionary<string, object> dict2 = new Dictionary<string, object> {
				{ "PathKind", pathKind },
				{ "BirthTime", 0 },
				{ "time_server", milliseconds },
				{ "ListFish", list }
			};
			StartCoroutine(SpawnParadeRealTimeResponse(dict2));
		}
		#endregion
		#region CatchFish
		/// <summary>
		/// Send Line FID, Win Magnification, GunID, LockedFish
		/// </summary>
		public void SendCatchFish(int fishId, int bulletMultiple, int gunID)
		{
			// The skill effects active at the moment of the hit are sent with it.
			BCBattleService.Api.SendRequest("USER_CATCH_FISH",
				"FishID", fishId,
				"BulletMultiple", bulletMultiple,
				"GunID", gunID,
				"skill_effect_list", SkillController.Api.SkillEffectList());
		}

		/// <summary>
		/// Catch Line Responses
		/// Set Win Line
		/// </summary>
		/// <param name="dataResponse"></param>
		public void CatchFishResponse(Dictionary<string, object> dataResponse)
		{
			// Handles one caught fish for any seat. The special-fish and skill handlers build
			// responses of the same shape and pass them here.
			var stationId = Utils.Get<int>(dataResponse, "StationID");
			var stationView = GetStationView(stationId);

			var gunId = Utils.Get<int>(dataResponse, "GunID");
			var fishId = Utils.Get<int>(dataResponse, "FishID");

			// The reward shown is the last one present of GoldReward, battle_point_reward and
			// pk_point_reward, in that order. pk_point_reward wins when all three are sent, and
			// none gives 0.
			long gold = 0;
			if (dataResponse.ContainsKey("GoldReward"))
			{
				gold = Utils.Get<long>(dataResponse, "GoldReward");
			}
			if (dataResponse.ContainsKey("battle_point_reward"))
			{
				gold = Utils.Get<long>(dataResponse, "battle_point_reward");
			}
			if (dataResponse.ContainsKey("pk_point_reward"))
			{
				gold = Utils.Get<long>(dataResponse, "pk_point_reward");
			}

			// effect_on_fish applies skill effects to a possibly different fish. Effects that are
			// not allowed on bosses or parade fish are skipped for those path kinds.
			if (dataResponse.ContainsKey("effect_on_fish"))
			{
				Dictionary<string, object> catchFishEffectDetailDict = Utils.Get<Dictionary<string, object>>(dataResponse, "effect_on_fish");
				var fishId2 = Utils.Get<int>(catchFishEffectDetailDict, "fish_effect_id");
				var skillEffectList = Utils.Get<List<object>>(catchFishEffectDetailDict, "skill_effect_list");

				if (FishManager.ContainsKey(fishId2) && FishManager[fishId2] != null)
				{
					var fish = FishManager[fishId2];
					foreach (int skillEffectId in skillEffectList)
					{
						SkillItemData skillData = BCCache.Api.DataConfig.GetSkillBaseOnSkillID(skillEffectId);

						if (!skillData.IsEffectOnBoss && fish.GetPathFish().PathKind == PATH_KIND.BOSS)
						{
							continue;
						}
						if (!skillData.IsEffectOnParadeFish && fish.GetPathFish().PathKind == PATH_KIND.PARADE_FISH)
						{
							continue;
						}

						fish.AddFishEffect(skillData, null);
					}
				}
			}

			// FishID 0 means no fish was caught, and nothing beyond the effects above happens.
			bool isCatched = (fishId > 0);
			if (isCatched)
			{
				bool isMine = stationView == MySelfInfo.StationId;
				if (isMine)
				{
					// The level-up view plays only when the level rises, but the stored level
					// follows the server either way.
					if (dataResponse.ContainsKey("Level"))
					{
						int level = Utils.Get<int>(dataResponse, "Level");
						if (level > MySelfInfo.Level)
						{
							BattleView.UserUpdateLevel(stationView, level);
						}
						MySelfInfo.Level = level;
					}

					if (dataResponse.ContainsKey("Exp"))
					{
						MySelfInfo.Exp = Utils.Get<long>(dataResponse, "Exp");
					}

					if (dataResponse.ContainsKey("energy"))
					{
						SkillController.Api.UpdateUserSkillEnergy(Utils.Get<int>(dataResponse, "energy"));
					}
				}

				//Update Gold
				if (dataResponse.ContainsKey("TotalGold"))
				{
					// For the local seat, TotalGold shows the gain together with the new total;
					// other seats only get the total.
					long totalGold = Utils.Get<long>(dataResponse, "TotalGold");
					if (isMine)
					{
						MySelfInfo.Gold = totalGold;
						BattleView.UserUpdateGoldCatchFish(stationView, gold, totalGold);
					}
					else
					{
						BattleView.UserUpdateGold(stationView, totalGold);
					}
				}

				// If the locked fish died, the lock is released and every bullet drops its lock
				// id.
				if (LockFishId == fishId)
				{
					RefreshLockFish();
					foreach (BCBullet item in _bulletManager)
					{
						if (item != null)
						{
							item.LockedFishId = 0;
						}
					}
				}

				// Special fish take their own death path. Only when that returns false do the
				// plain reward effect and death animation play here.
				bool hasProcessed = ProcessSpecialFishDie(dataResponse, gold, gunId);

				if (hasProcessed)
				{
					return;
				}

				if (FishManager.ContainsKey(fishId) && FishManager[fishId] != null)
				{
					BCFish bcFish = FishManager[fishId];
					InstanceFishFx(stationView, gold, bcFish);

					bcFish.PlayDie();
				}
			}
		}

		/// <summary>
		/// Splits one special catch into one response per caught fish. Rewards come from each
		/// entry, while TotalGold and Level come from the outer message, and each response goes to
		/// CatchFishResponse. Energy is applied only for the local seat, and a missing catched_fish
		/// list stops here.
		/// </summary>
		public void CatchSpecialFishResponse(Dictionary<string, object> dataResponse)
		{
			var stationID = Utils.Get<int>(dataResponse, "StationID");
			bool isMine = GetStationView(stationID) == MySelfInfo.StationId;

			if (dataResponse.ContainsKey("energy"))
			{
				int energy = Utils.Get<int>(dataResponse, "energy");
				if (isMine)
				{
					SkillController.Api.UpdateUserSkillEnergy(energy);
				}
			}

			var fishCatches = Utils.Get<List<object>>(dataResponse, "catched_fish");
			if (fishCatches != null)
			{
				foreach (Dictionary<string, object> catchData in fishCatches)
				{
					Dictionary<string, object> dataCatchTemp = new Dictionary<string, object>();
					if (catchData.ContainsKey("GoldReward"))
					{
						dataCatchTemp.Add("GoldReward", Utils.Get<long>(catchData, "GoldReward"));
					}
					if (dataResponse.ContainsKey("TotalGold"))
					{
						dataCatchTemp.Add("TotalGold", Utils.Get<long>(dataResponse, "TotalGold"));
					}
					if (dataResponse.ContainsKey("Level"))
					{
						dataCatchTemp.Add("Level", Utils.Get<int>(dataResponse, "Level"));
					}
					if (catchData.ContainsKey("battle_point_reward"))
					{
						dataCatchTemp.Add("battle_point_reward", Utils.Get<long>(catchData, "battle_point_reward"));
					}
					if (catchData.ContainsKey("pk_point_reward"))
					{
						dataCatchTemp.Add("pk_point_reward", Utils.Get<long>(catchData, "pk_point_reward"));
					}

					dataCatchTemp.Add("special_fish_info", Utils.Get<Dictionary<string, object>>(catchData, "special_fish_info"));
					dataCatchTemp.Add("FishID", Utils.Get<int>(catchData, "FishID"));
					dataCatchTemp.Add("StationID", stationID);

					CatchFishResponse(dataCatchTemp);
				}
			}
		}

		/// <summary>
		/// Drops the lock and returns to selection mode, so the next click can lock a new fish.
		/// </summary>
		public void RefreshLockFish()
		{
			LockFishId = 0;
			BattleView.UpdateUnLockFish();
			IsCheckLockFish = true;
			CheckLockFish(IsCheckLockFish);
			BattleView.LockFishState();
		}

		public void UpdateMyselfGold(long totalGold)
		{
			MySelfInfo.Gold = totalGold;
			BattleView.UserUpdateGold(MySelfInfo.StationId, totalGold);
		}

		/// <summary>
		/// Returns true when it has handled the fish's death itself, which makes CatchFishResponse
		/// stop. Returns false for fish ids not in FishManager and for group types not listed
		/// below.
		/// </summary>
		private bool ProcessSpecialFishDie(Dictionary<string, object> data, long goldReward, int gunID)
		{
			int fishId = Utils.Get<int>(data, "FishID");
			var stationId = Utils.Get<int>(data, "StationID");
			var stationView = GetStationView(stationId);
			bool isMine = MySelfInfo.StationId == stationView;

			if (!FishManager.ContainsKey(fishId))
			{
				return false;
			}

			// Game logic
			var fish = FishManager[fishId];

			// A fish carrying an item flies the item to the catcher's avatar, then plays the
			// reward and death. It returns true even when no item view is found in the fish, and
			// in that case nothing plays.
			if (fish.HasItem)
			{
				Vector3 itemPosInFish = fish.transform.position;
				var foundItemView = fish.transform.GetComponentInChildren<BCSpecialFishItemView>();
	
				if (foundItemView != null)
				{
					Vector3 targetPos = BattleView.UserInDeskList[stationView].AvatarImage.transform.position;
					BCObjectPool.Api.GetEffectAsync("FishItemDelivery", (goDelivery) =>
					{
						// Add delivery go to top priority content
						goDelivery.transform.SetParent(BattleView.TopPriorityContent);

						// At currect itemPosition
						BCSpecialFishItemDeliveryView deliveryView = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
						deliveryView.transform.position = foundItemView.transform.position;
						// Hide original item
						foundItemView.gameObject.SetActive(false);
						goDelivery.SetActive(true);

						// Init appearTime, flyTime, targetPos
						deliveryView.Init(foundItemView.itemData, targetPos);

						// Instance fish fx and remove fish
						InstanceFishFx(stationView, goldReward, fish, FISH_SIZE.NONE, FISH_SIZE.NONE);
						fish.PlayDie();
					});
				}

				return true;
			}

#region open table data
			var fishConfig = BCCache.Api.DataConfig.FishWiki[fish.FishKind];

			// The fish's FishWiki group picks the effect. For the local seat only, King, Bomb,
			// BlackHole and Lighting report the ids they gather through SendCatchSpecialFish.
			switch (fishConfig.GroupType)
			{
				case EnumFishGroupType.King:
					{
						// All fish must die together
						{
							// King: every fish of the configured child kind that has a corner on
							// screen is hit and reported.
							var fishChildKind = BCCache.Api.DataConfig.FishKingData[fishConfig.FishKind];

							var childFishList = FishManager.Values.ToList().FindAll(x => x.FishKind == fishChildKind.FishChildId);

							var ids = new List<int>();

							foreach (var childFish in childFishList)
							{
								if (childFish != null)
								{
									// out of scene
									if (!CheckOverlapFish(childFish.GetRect()))
									{
										continue;
									}
									ids.Add(childFish.FishId);
									childFish.PlayBulletHit();
								}
							}

							if (isMine)
							{
								if (BCConfig.Api.GameBattleData.SendCatchSpecialFish != null)
								{
									BCConfig.Api.GameBattleData.SendCatchSpecialFish(fishId, fishConfig.EffectId, ids, gunID);
								}
								else
								{
									BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
								}
							}
							InstanceFishFx(stationView, goldReward, fish, FISH_SIZE.NONE, FISH_SIZE.NONE);
							fish.PlayDie();
						}

						break;
					}
				case EnumFishGroupType.Bomb:
					{
						// Bomb: every registered fish with a corner on screen is hit and reported,
						// including the caught fish itself. The caught fish is destroyed once the
						// explosion effect is placed.
						var fishList = FishManager.Values.ToList();

						var ids = new List<int>();
						foreach (var childFish in fishList)
						{
							if (childFish != null)
							{
								//out of scene
								if (!CheckOverlapFish(childFish.GetRect()))
								{
									continue;
								}
								ids.Add(childFish.FishId);
								childFish.PlayBulletHit();
							}
						}
						if (isMine)
						{
							if (BCConfig.Api.GameBattleData.SendCatchSpecialFish != null)
							{
								BCConfig.Api.GameBattleData.SendCatchSpecialFish(fishId, fishConfig.EffectId, ids, gunID);
							}
							else
							{
								BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
							}
						}

						SpecialFishEffectData effectData = BCCache.Api.DataConfig.SpecialFishFx[fishConfig.EffectId];
						var effectName = effectData.EffectName;
						var goldRewardTemp = goldReward;
						BCObjectPool.Api.GetEffectAsync(effectName, bulletHitHxGo =>
						{
							bulletHitHxGo.name = effectName;
							bulletHitHxGo.transform.SetParent(BattleView.NetContent, false);
							bulletHitHxGo.transform.position = new Vector3(fish.transform.position.x, fish.transform.position.y, 0);
							bulletHitHxGo.transform.localScale = Vector3.one;
							bulletHitHxGo.transform.SetAsLastSibling();
							bulletHitHxGo.SetActive(true);
							StartCoroutine(BCObjectPool.Api.DelayPushEffect(BCConfig.Api.M_BulletHitFxTime, bulletHitHxGo.name, bulletHitHxGo));
							InstanceFishFx(stationView, goldRewardTemp, fish, FISH_SIZE.NONE, FISH_SIZE.NONE);
							fish.Destroy();
						});

						break;
					}
				case EnumFishGroupType.BlackHole:
					{
						// Black hole: the effect calls back with its own position. Every on-screen
						// fish within EffectValue of that position is hit and reported.
						FishWikiData blackholeFishInfo = fishConfig;
						SpecialFishEffectData effectData = BCCache.Api.DataConfig.SpecialFishFx[fishConfig.EffectId];
						var effectName = effectData.EffectName;

						var goldRewardTemp = goldReward;
						BCObjectPool.Api.GetEffectAsync(effectName, go =>
						{
							go.name = effectName;

							go.SetActive(true);
							var blackHoleFxView = go.GetComponent<BCBlackHoleFishFxView>();
							blackHoleFxView.transform.SetParent(BattleView.NetContent, false);
							blackHoleFxView.transform.position = new Vector3(fish.transform.position.x, fish.transform.position.y, 0);
							blackHoleFxView.transform.localScale = Vector3.one;
							blackHoleFxView.gameObject.SetActive(true);
							blackHoleFxView.Init(effectData);
							blackHoleFxView.transform.SetAsLastSibling();
							blackHoleFxView.OnUpdateBlackHoldFx = (fxData) =>
							{
								List<int> fishList = new List<int>();
								foreach (BCFish otherFish in FishManager.Values)
								{
									if (otherFish != null)
									{
										//out of view
										if (!CheckOverlapFish(otherFish.GetRect()))
										{
											continue;
										}

										// The fish's z is set to zero first, so only x and y count
										// toward the distance.
										Vector3 fishPos = otherFish.transform.position;
										fishPos.z = 0;
										float distance = (fishPos - fxData.transform.position).magnitude;

										if (distance <= fxData.Data.EffectValue)
										{
											fishList.Add(otherFish.FishId);
											otherFish.PlayBulletHit();
										}
									}
								}
								if (isMine)
								{
									if (BCConfig.Api.GameBattleData.SendCatchSpecialFish != null)
									{
										BCConfig.Api.GameBattleData.SendCatchSpecialFish(fishId, fishConfig.EffectId, fishList, gunID);
									}
									else
									{
										BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
									}
								}
							};
							blackHoleFxView.OnCompleteFx = (fxData) =>
							{
							};
							InstanceFishFx(stationView, goldRewardTemp, fish, FISH_SIZE.NONE, FISH_SIZE.NONE);
							fish.PlayDie();
						});
						break;
					}
				case EnumFishGroupType.Lighting:
					{
						// Lighting: the candidates are on-screen fish of a different kind, sorted
						// nearest first.
						var chainList = new List<BCFish>();
						foreach (var bcFish2 in FishManager.Values)
						{
							if (bcFish2 != null && bcFish2.FishKind != fish.FishKind && CheckOverlapFish(bcFish2.GetRect()))
							{
								chainList.Add(bcFish2);
							}
						}

						//nearest first
						chainList.Sort((bcFish, bcFish2) =>
						   {
							   var distance = (fish.transform.position - bcFish.transform.position).magnitude;
							   var distance2 = (fish.transform.position - bcFish2.transform.position).magnitude;
							   return distance.CompareTo(distance2);
						   });

						var effectData = BCCache.Api.DataConfig.SpecialFishFx[fishConfig.EffectId];
						// The chain length is EffectValue, capped by the number of candidates.
						// With EffectValue 3 and 5 candidates it is 3, and it becomes 4 once the
						// caught fish is put at the front. The loop then draws the links
						// caught-n1, n1-n2 and n2-n3 and reports all four ids.
						var chainStartCount = effectData.EffectValue;
						if (chainList.Count < chainStartCount)
						{
							chainStartCount = chainList.Count;
						}

						float delayFxTime = 0.2f;

						if (chainStartCount > 0)
						{
							chainStartCount++;

							chainList.Insert(0, fish);

							var ids = new List<int>();

							for (var i = 0; i < chainStartCount - 1; i++)
							{
								var curFish = chainList[i];
								var nextFish = chainList[i + 1];
								curFish.PlayBulletHit();
								// Both ends of each link are paused. 0.2 seconds later a delayed
								// call resumes the reported fish, plays the reward and death, and
								// sends the report.
								curFish.GetPathFish().Pause();
								nextFish.GetPathFish().Pause();
								ids.Add(curFish.FishId);
								if (i == chainStartCount - 2)
								{
									ids.Add(nextFish.FishId);
									nextFish.PlayBulletHit();
								}
								var effectName = effectData.EffectName;

								BCObjectPool.Api.GetEffectAsync(effectName, (go) =>
								{
									go.name = effectName;
									var chainFishFxView = go.GetComponent<BCLightFishFxView>();
									chainFishFxView.transform.SetParent(BattleView.NetContent, false);
									go.SetActive(true);
									// If either end is gone when the pooled effect arrives, the
									// effect goes straight back to the pool.
									if (curFish != null && nextFish != null)
									{
										chainFishFxView.Init(curFish.gameObject, nextFish.gameObject);
									}
									else
									{
										BCObjectPool.Api.PushEffect(go.name, go);
									}
								});

							}

							LeanTween.delayedCall(delayFxTime, () =>
							{
								foreach (int id in ids)
								{
									if (FishManager.ContainsKey(id))
									{
										BCFish bcFish = FishManager[id];
										if (bcFish != null)
										{
											bcFish.PlaySwim();
											bcFish.GetPathFish().Resume();
										}
									}

								}
								InstanceFishFx(stationView, goldReward, fish, FISH_SIZE.NONE, FISH_SIZE.NONE);
								fish.PlayDie();
								if (isMine)
								{
									if (BCConfig.Api.GameBattleData.SendCatchSpecialFish != null)
									{
										BCConfig.Api.GameBattleData.SendCatchSpecialFish(fishId, fishConfig.EffectId, ids, gunID);
									}
									else
									{
										BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
									}
								}
							});
						}
						else
						{
							// With no candidates, the fish just dies with its reward effect.
							InstanceFishFx(stationView, goldReward, fish, FISH_SIZE.NONE, FISH_SIZE.NONE);
							fish.PlayDie();
						}

						break;
					}
				case EnumFishGroupType.Wheel:
					{
						// Wheel: the fish dies for every seat, but only a catch by the local seat
						// spins the wheel. The spin uses the server's idSuiteDropRate against the
						// suite rewards named by EffectValue.
						var fishPosition = fish.transform.position;
						InstanceFishFx(stationView, goldReward, fish, FISH_SIZE.NONE, FISH_SIZE.NONE);
						fish.PlayDie();
						if(!MySelfInfo.StationId.Equals(stationView))
						{
							return true;
						}
						var specialFishInfo = Utils.Get<Dictionary<string, object>>(data, "special_fish_info");
						var idSuiteDropRate = Utils.Get<int>(specialFishInfo, "idSuiteDropRate");
						var effectData = BCCache.Api.DataConfig.SpecialFishFx[fishConfig.EffectId];
						var suitId = effectData.EffectValue;
						var rewards = BCCache.Api.DataConfig.GetSuiteDropRateRewards(suitId);

						BCObjectPool.Api.GetEffectAsync(effectData.EffectName, goFx =>
						{
							goFx.name = effectData.EffectName;
							var wheelFx = goFx.GetComponent<BCSpinFishFxView>();
							goFx.SetActive(true);
							Vector3 spinEffectPosition = fishPosition;
							spinEffectPosition.z = 0;

							BCUserInDesk targetDesk = BattleView.UserInDeskList[stationView];

							wheelFx.transform.SetParent(targetDesk.transform, false);
							wheelFx.transform.localScale = targetDesk.transform.localScale;
							wheelFx.transform.SetAsLastSibling();
							wheelFx.transform.position = spinEffectPosition;
							wheelFx.Init(rewards, idSuiteDropRate, targetDesk.Gun.transform.position);

							// When spinning over
							LeanTween.delayedCall(wheelFx.TotalDelay(), () =>
							{
								// if got item drop
								if (wheelFx.dropItem == null)
								{
									// When the spin ends without a drop item, nothing flies.
									return;
								}

								// A drop item flies from the wheel's win marker to the avatar,
								// with its appear time doubled.
								BCObjectPool.Api.GetEffectAsync("FishItemDelivery", goDelivery =>
								{
									{
										// Add delivery go to top priority content
										if (BCBattleController.Api != null)
										{
											goDelivery.name = "FishItemDelivery";
											BCSpecialFishItemDeliveryView deliveryView = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
											deliveryView.transform.SetParent(wheelFx.transform.parent);

											goDelivery.SetActive(true);

											deliveryView.AppearTime *= 2;

											deliveryView.transform.position = wheelFx.goFxWin.transform.position;
											Vector3 parentLocalScale2 = wheelFx.transform.parent.localScale;
											// If the wheel ends up mirrored in world space
											// (negative lossy y scale), the delivery takes its
											// parent's scale with y negated.
											if(wheelFx.transform.lossyScale.y < 0)
											{
												parentLocalScale2.y *= -1;
											}
											deliveryView.transform.localScale = parentLocalScale2;
											// Init appearTime, flyTime, targetPos
											deliveryView.Init(wheelFx.dropItem, targetDesk.AvatarImage.transform.position );
										}
									}
								});
							});
						});


						break;
					}
				// Group types not listed fall back to the normal death in CatchFishResponse.
				default:
					return false;
			}
#endregion
			return true;
		}

		public void SendCatchSpecialFish(int fishId, int effectID, List<int> ids, int gunID)
		{
			BCBattleService.Api.SendRequest("USER_CATCH_SPECIAL_FISH",
				"FishID", fishId,
				"effect_id", effectID,
				"ids", ids,
				"GunID", gunID);
		}

		/// <summary>
		/// The boss winner is matched by user id, not by seat, and the local gold is raised here by
		/// the reward. The effect starts from the winner's active desk. If no active desk has that
		/// user, the effect plays with seat -1, which leaves the gun and avatar positions at zero.
		/// </summary>
		void BossDieResponse(Dictionary<string, object> dataResponse)
		{
			int fishID = Utils.Get<int>(dataResponse, "BossID");
			int UserID = Utils.Get<int>(dataResponse, "UserID");
			int Gold = Utils.Get<int>(dataResponse, "GoldReward");
			bool isMine = UserID == MySelfInfo.UserId;

			if (isMine)
			{
				long num = Gold + MySelfInfo.Gold;
				MySelfInfo.Gold = num;
			}

			bool isBoss = fishID > 0;
			if (isBoss && FishManager.ContainsKey(fishID) && FishManager[fishID] != null)
			{
				BCFish bcFish = FishManager[fishID];
				foreach (BCUserInDesk item in BattleView.UserInDeskList)
				{
					if (item.isActiveAndEnabled && UserID == item.UserInfo.UserId)
					{
						int stationId = GetStationView(item.UserInfo.StationId);
						InstanceFishFx(stationId, Gold, bcFish);

						bcFish.PlayDie();
						return;
					}
				}
				InstanceFishFx(-1, Gold, bcFish);

				bcFish.PlayDie();
			}
		}

		void BossRewardResponse(Dictionary<string, object> dataResponse)
		{
			// BossID is used as the FishManager key. The reward effect is forced to the GOLD size,
			// the boss is not killed here, and the gold display updates whether or not the boss is
			// still registered.
			long gold = Utils.Get<long>(dataResponse, "GoldReward");
			int fishKind = Utils.Get<int>(dataResponse, "BossID");
			int stationId = Utils.Get<int>(dataResponse, "StationID");
			int stationView = GetStationView(stationId);
			long totalGold = Utils.Get<long>(dataResponse, "TotalGold");

			if (FishManager.ContainsKey(fishKind) && FishManager[fishKind] != null)
			{
				BCFish bcFish = FishManager[fishKind];
				InstanceFishFx(stationView, gold, bcFish, FISH_SIZE.NONE, FISH_SIZE.GOLD);
			}

			bool isMine = stationView == MySelfInfo.StationId;
			if (isMine)
			{
				BattleView.UserUpdateGoldCatchFish(stationView, gold, totalGold);
			}
			else
			{
				BattleView.UserUpdateGold(stationView, totalGold);
			}

		}

		void JackPotResponse(Dictionary<string, object> dataResponse)
		{
			// Like the boss reward, but here the boss dies and the jackpot panel closes, and only
			// when the boss is still registered.
			long gold = Utils.Get<long>(dataResponse, "GoldReward");
			int fishKind = Utils.Get<int>(dataResponse, "BossID");
			int stationId = Utils.Get<int>(dataResponse, "StationID");
			int stationView = GetStationView(stationId);
			long totalGold = Utils.Get<long>(dataResponse, "TotalGold");

			if (FishManager.ContainsKey(fishKind) && FishManager[fishKind] != null)
			{
				BCFish bcFish = FishManager[fishKind];
				InstanceFishFx(stationView, gold, bcFish);
				bcFish.PlayDie();
				BattleView.HideJackpot();
			}

			bool isMine = stationView == MySelfInfo.StationId;
			if (isMine)
			{
				BattleView.UserUpdateGoldCatchFish(stationView, gold, totalGold);
			}
			else
			{
				BattleView.UserUpdateGold(stationView, totalGold);
			}
		}

		void UpdateJackpotPrice(Dictionary<string, object> dataResponse)
		{
			long jackpotPrice = Utils.Get<long>(dataResponse, "JackpotPrice");

			BattleView.UpdateJackpotPrice(jackpotPrice);
		}

		/// <summary>
		/// Checks money and game state, then shows the shot, reports it and spawns the local
		/// bullet. Demo mode never fires here.
		/// </summary>
		public void UserFire(float angle, int lockFishId)
		{
			BulletMultipleInfo bulletKindInfo = BattleView.GetBulletMultipleFromStationID(MySelfInfo.StationId);
			GunKindInfo gunKindInfo = BattleView.GetGunKindFromStationID(MySelfInfo.StationId);

			// Check gold or game state
			switch (BCConfig.Api.GameState)
			{
				case GAME_STATE.DEMO:
					return;
				case GAME_STATE.PK:
					// PK mode keeps its ammo in Gold. At 0 or below, the shot is refused with a
					// message.
					if (MySelfInfo.Gold <= 0)
					{
						BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_PK_OUT_OF_BULLET"));
						return;
					}
					break;
				case GAME_STATE.BATTLE:
				case GAME_STATE.CHALLENGE:
				case GAME_STATE.TOURNAMENT:
					// Check battle quick buy
					if (BCConfig.Api.GameBattleData.isBuyMore)
					{
						// With quick buy on, the buy flow opens for a player out of gold (below
						// the cheapest multiple) or out of ammo (0 or less in ammo mode). A lock
						// whose cooldown is above zero is released first.
						if (MySelfInfo.Gold < gunKindInfo.BulletMultiple[0].Money && !BCConfig.Api.GameBattleData.isUseAmmo// Out of gold
							|| MySelfInfo.Gold <= 0 && BCConfig.Api.GameBattleData.isUseAmmo)// Out of ammo
						{

							// Release lock fish
							float currentCooldown = BattleView.CheckLockFishCoolDown();
							if (currentCooldown > 0)
							{
								RefreshLockFish();
							}

							if (BCConfig.Api.GameBattleData.NotEnoughMoneyAction != null)
							{
								List<BuyMoreData> buyMoreListData = null;
								// Challenge and tournament modes look up their buy-more lists;
								// plain battle passes null.
								switch (BCConfig.Api.GameState)
								{
									case GAME_STATE.CHALLENGE:
										buyMoreListData = BCCache.Api.DataConfig.Challenges.Find(x => x.BattleID == BCChallengeController.Api.GetChallengeBattleID()).BuyMoreListData;
										break;
									case GAME_STATE.TOURNAMENT:
										buyMoreListData = BCCache.Api.DataConfig.TournamentDatas[BCTournamentController.Api.GetTournamentType()].BuyMoreListData;
										break;
								}

								BCConfig.Api.GameBattleData.NotEnoughMoneyAction(gunKindInfo, BCConfig.Api.GameBattleData.isUseAmmo, buyMoreListData);
							}
							else
							{
								BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
							}
							return;
						}
					}
					// Without ammo, a player who cannot pay the current multiple, when it is above
					// the first one, is switched to the first multiple and this shot is skipped.
					// With 50 gold, multiple 100 and first multiple 10, the gun drops to 10.
					if(MySelfInfo.Gold < bulletKindInfo.Money && BCConfig.Api.GameState != GAME_STATE.DEMO && bulletKindInfo.Money > gunKindInfo.BulletMultiple[0].Money && !BCConfig.Api.GameBattleData.isUseAmmo)
					{
						BattleView.UserInDeskList[MySelfInfo.StationId].UpdateGunMultiple(gunKindInfo.BulletMultiple[0].Money);
						ChangeMyselfGunInGame(gunKindInfo.ID, gunKindInfo.BulletMultiple[0].Money);
						return;
					}
					break;
				default:
					break;
			}
			// end check gold & game state

			if (CheckMaxRangeGun(angle, MySelfInfo.StationId))
			{
				// An angle outside the range fires nothing. Inside it, the local seat plays the
				// shot before the server confirms it.
				BattleView.UserShot(MySelfInfo.StationId, angle);
				if (BCConfig.Api.GameBattleData.SendUserFire != null)
				{
					BCConfig.Api.GameBattleData.SendUserFire(angle, bulletKindInfo.Money, gunKindInfo.ID, lockFishId);
				}
				else
				{
					BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
				}
				BCBullet bcBullet = InstanceFire(MySelfInfo.StationId, angle, bulletKindInfo.Money, lockFishId, gunKindInfo.ID);
				// Marks the bullet as belonging to the local player.
				bcBullet.IsMine = true;
				AddBullet(bcBullet);
			}
		}

		public void ShowNotEnoughMoneyBox(GunKindInfo gunKindInfo, bool isBuyMore, List<BuyMoreData> buyMoreData)
		{
			// Only the first call opens a box, because the field is not cleared here. Both
			// callbacks quit the battle and open the diamond shop once the quit succeeds.
			if(_confirmNoMoney == null)
			{
				_confirmNoMoney = BCViewHelper.Api .ShowConfirmBox(LanguageManager.api.GetKey("ID_GUI_BATTLE_NOT_ENOUGH_MONEY"), ()=> {
					QuitBattle(() => BCGameController.Api.ShowGemView(EnumChargeUnit.Diamond));
				}, () =>
				{
					QuitBattle(() => BCGameController.Api.ShowGemView(EnumChargeUnit.Diamond));
				});
			}
		}

		public void ShowQuickBuy(GunKindInfo gunKindInfo, bool isUseAmmo, List<BuyMoreData> buyMoreListData)
		{
			BCViewHelper.Api.Popup.Show("ChallengeQuickBuyView", delegate (GameObject go)
			{
				ChallengeQuickBuyView challengeQuickBuy = go.GetComponent<ChallengeQuickBuyView>();
				// When the quick-buy view finishes, the battle is quit if the player still cannot
				// pay the cheapest multiple.
				challengeQuickBuy.InitQuickBuy(buyMoreListData, isUseAmmo, () =>
				{
					if (MySelfInfo.Gold < gunKindInfo.BulletMultiple[0].Money)
					{
						QuitBattle();
					}
				});
			});
		}

		public void AddBullet(BCBullet bcBullet)
		{
			if (!_bulletManager.Contains(bcBullet))
			{
				_bulletManager.Add(bcBullet);
			}
		}

		public int GunGroupID
		{
			get
			{
				// Reads and writes the local desk's gun, so MySelfInfo must already hold the view
				// seat.
				return BattleView.UserInDeskList[MySelfInfo.StationId].CurrentGunGroupID;
			}
			set
			{
				BattleView.UserInDeskList[MySelfInfo.StationId].CurrentGunGroupID = value;
			}
		}

		public int GunID
		{
			get
			{
				return BattleView.UserInDeskList[MySelfInfo.StationId].CurrentGunKindID;
			}
			set
			{
				BattleView.UserInDeskList[MySelfInfo.StationId].CurrentGunKindID = value;
			}
		}

		public void ChangeMyselfGunInGame(int gunID, int bulletMultiple)
		{
			// Updates the desk's gun, sets the gun skill icon from the gun's skin data, and plays
			// the change_gun effect, which is destroyed after 1.5 seconds.
			BattleView.UserInDeskList[MySelfInfo.StationId].UpdateGunKindID(MySelfInfo.StationId, bulletMultiple, gunID);

			int skillId = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunID).SkillID;
			BattleView.SkillGroupsView.SetSkillIcon(EnumIngameSkillType.GUN_SKILL, 1, skillId);

			InstanceChangeGunFx("change_gun", MySelfInfo.StationId, 1.5f);
		}

		public void RemoveBullet(BCBullet bcBullet)
		{
			_bulletManager.Remove(bcBullet);
		}

		/// <summary>
		/// Seats 0 and 1 accept two closed ranges and seats 2 and up accept two open ranges. With
		/// MinAngleGun 10 and MaxAngleGun 200, seats 0 and 1 accept -10 to 190 or -190 to -180.
		/// Seats 2 and up accept strictly between -190 and 10, or strictly between 180 and 190.
		/// </summary>
		bool CheckMaxRangeGun(float angle, int stationId)
		{
			if ((angle > -(BCConfig.Api.MaxAngleGun - BCConfig.Api.MinAngleGun) && angle < BCConfig.Api.MinAngleGun
				|| angle > (BCConfig.Api.MaxAngleGun - (2 * BCConfig.Api.MinAngleGun)) && angle < (BCConfig.Api.MaxAngleGun - BCConfig.Api.MinAngleGun)) && stationId > 1
				||
				((angle >= -BCConfig.Api.MinAngleGun && angle <= BCConfig.Api.MaxAngleGun - BCConfig.Api.MinAngleGun)
				|| (angle >= -(BCConfig.Api.MaxAngleGun - BCConfig.Api.MinAngleGun) && angle <= -(BCConfig.Api.MaxAngleGun - (2 * BCConfig.Api.MinAngleGun)))) && stationId <= 1)
			{
				return true;
			}

			return false;
		}

		public void SendUserFire(float angle, int bulletMultiple, int gunID, int lockedFishId)
		{
			// When the table is flipped, the view angle is mirrored back to server orientation;
			// UserFireResponse mirrors other players' angles the other way.
			angle *= GetAngleView(MySelfInfo.StationId);
			BCBattleService.Api.SendRequest("USER_FIRE",
				"GunID", gunID,
				"BulletMultiple", bulletMultiple,
				"Angle", angle,
				"LockedFishID", lockedFishId
				);
		}

		public void UserFireResponse(Dictionary<string, object> dataResponse)
		{
			int stationId = Utils.Get<int>(dataResponse, "StationID");
			int stationView = GetStationView(stationId);
			// The remaining money is the last one present of Gold, battle_gold and bullet_left, so
			// bullet_left wins.
			long gold = 0;
			if (dataResponse.ContainsKey("Gold"))
			{
				gold = Utils.Get<long>(dataResponse, "Gold");
			}
			if (dataResponse.ContainsKey("battle_gold"))
			{
				gold = Utils.Get<long>(dataResponse, "battle_gold");
			}
			if (dataResponse.ContainsKey("bullet_left"))
			{
				gold = Utils.Get<long>(dataResponse, "bullet_left");
			}

			// Buymore set bullet equal amp when buying
			if (dataResponse.ContainsKey("BulletMultiple") && BCConfig.Api.GameBattleData.isUseAmmo)
			{
				// In ammo mode the server's multiple replaces the desk's, and the gun is rebuilt
				// only if the multiple changed.
				var lastMultiple = BattleView.UserInDeskList[stationView].CurrentBulletMultiple.Money;
				BattleView.UserInDeskList[stationView].CurrentBulletMultiple.Money = Utils.Get<int>(dataResponse, "BulletMultiple");
				BattleView.UserInDeskList[stationView].UpdateGunMultiple(BattleView.UserInDeskList[stationView].CurrentBulletMultiple.Money);
				if(lastMultiple != Utils.Get<int>(dataResponse, "BulletMultiple"))
				{
					BattleView.UserInDeskList[stationView].UpdateGunKindID(stationView, BattleView.UserInDeskList[stationView].CurrentBulletMultiple.Money, BattleView.UserInDeskList[stationView].CurrentGunKindID);
				}
			}

			int GunID = Utils.Get<int>(dataResponse, "GunID");

			// The local bullet already exists from UserFire, so the local seat only updates its
			// money. Other seats get the shot animation and a bullet at the mirrored angle.
			if (stationView == MySelfInfo.StationId)
			{
				//Update Gold
				MySelfInfo.Gold = gold;
				BattleView.UserUpdateGold(stationView, gold);
			}
			else
			{
				float angle = Utils.Get<float>(dataResponse, "Angle");
				int bulletMultiple = Utils.Get<int>(dataResponse, "BulletMultiple");
				int lockedFishId = Utils.Get<int>(dataResponse, "LockedFishID");
				angle *= GetAngleView(stationView);

				BattleView.UserShot(stationView, angle, bulletMultiple, GunID, gold);
				BCBullet bcBullet2 = InstanceFire(stationView, angle, bulletMultiple, lockedFishId, GunID);
				AddBullet(bcBullet2);
			}
		}

		private BCBullet InstanceFire(int stationId, float angle, int bulletMultiple, int lockFishId, int gunID)
		{
			Vector3 position = BattleView.GetBulletPosition(stationId);
			var go = BCObjectPool.Api.GetBullet(stationId);
			go.transform.SetParent(BattleView.BulletContent, false);
			go.transform.localScale = Vector3.one;
			go.transform.position = position;
			go.SetActive(true);

			BCBullet bcbullet = go.GetComponent<BCBullet>();
			bcbullet.Angle = angle;
			bcbullet.BulletMultiple = bulletMultiple;
			bcbullet.LockedFishId = lockFishId;
			// Every bullet shows a net when it hits. Only bullets from the local seat get
			// OnHitFishAction, so only local hits send catch requests.
			bcbullet.OnHitFishEffectAction = OnHitFishEffectAction;
			if (stationId == MySelfInfo.StationId)
			{
				bcbullet.OnHitFishAction = OnHitFishAction;
			}

			bcbullet.Init(stationId, gunID);
			BCSound.Api.PlaySound("gun_shot");
			return bcbullet;
		}

		private void OnHitFishAction(int fishId, int bulletMultiple, int gunID)
		{
			if (BCConfig.Api.GameBattleData.SendCatchFish != null)
			{
				BCConfig.Api.GameBattleData.SendCatchFish(fishId, bulletMultiple, gunID);
			}
			else
			{
				BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
			}
		}

		private void OnHitFishEffectAction(int stationID, Vector3 pos)
		{
			GameObject go = BCObjectPool.Api.GetNet(stationID);
			go.transform.SetParent(BattleView.NetContent, false);
			// The net is placed at the hit's x and y, with z set to 0.
			go.transform.position = new Vector3(pos.x, pos.y);
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			go.transform.SetAsLastSibling();
			BCBulletHitFx bcBulletHitFx = go.GetComponent<BCBulletHitFx>();
			bcBulletHitFx.Init(stationID);
		}

		public void UserFireSkill(float angle, float posX, float posY, int gunID, int skillId)
		{
			BCBattleService.Api.SendRequest("USER_FIRE_SKILL",
				"Angle", angle,
				"PosX", posX,
				"PosY", posY,
				"GunID", gunID,
				"SkillID", skillId);
		}

		public void SendSkillCatchFish(int skillId, int bulletId, List<int> listFish)
		{
			// Known fish play the hit animation at once; ids not in FishManager are still sent.
			foreach (int item in listFish)
			{
				if (FishManager.ContainsKey(item))
				{
					FishManager[item].PlayBulletHit();
				}
			}
			BCBattleService.Api.SendRequest("USE_SKILL_CATCH_FISH",
				"GunID", BattleView.UserInDeskList[MySelfInfo.StationId].CurrentGunKindID,
				"SkillID", skillId,
				"ListFish", SUtils.ToListObject(listFish));
		}

		public void SkillCatchFishResponse(Dictionary<string, object> dataResponse)
		{
			var catchFishes = Utils.Get<List<object>>(dataResponse, "catched_fish");
			var stationId = Utils.Get<int>(dataResponse, "StationID");

			// Each caught fish becomes a response for CatchFishResponse, carrying its own rewards
			// plus the outer Level, TotalGold and seat. The battle_point and pk_point displays are
			// set inside the loop, so they update once per caught fish and not at all when the
			// list is empty.
			foreach (Dictionary<string, object> data in catchFishes)
			{
				Dictionary<string, object> dataTemp = new Dictionary<string, object>();
				if (data.ContainsKey("GoldReward"))
				{
					dataTemp.Add("GoldReward", Utils.Get<long>(data, "GoldReward"));
				}
				if (data.ContainsKey("battle_point_reward"))
				{
					dataTemp.Add("battle_point_reward", Utils.Get<long>(data, "battle_point_reward"));
				}
				if (data.ContainsKey("pk_point_reward"))
				{
					dataTemp.Add("pk_point_reward", Utils.Get<long>(data, "pk_point_reward"));
				}

				if (dataResponse.ContainsKey("battle_point"))
				{
					BattleView.ChangeChallengeBattlePoint(Utils.Get<long>(dataResponse, "battle_point"));
				}
				if (dataResponse.ContainsKey("pk_point"))
				{
					BattleView.ChangeChallengeBattlePoint(Utils.Get<long>(dataResponse, "pk_point"));
				}

				if (data.ContainsKey("special_fish_info"))
				{
					dataTemp.Add("special_fish_info", Utils.Get<Dictionary<string, object>>(data, "special_fish_info"));
				}

				if (dataResponse.ContainsKey("Level"))
				{
					dataTemp.Add("Level", Utils.Get<int>(dataResponse, "Level"));
				}

				if (dataResponse.ContainsKey("TotalGold"))
				{
					dataTemp.Add("TotalGold", Utils.Get<long>(dataResponse, "TotalGold"));
				}

				dataTemp.Add("FishID", Utils.Get<int>(data, "FishID"));
				dataTemp.Add("effect_id", Utils.Get<int>(data, "effect_id"));
				dataTemp.Add("StationID", stationId);

				CatchFishResponse(dataTemp);
			}

			var skillStationId = Utils.Get<int>(dataResponse, "StationID");
			// Energy is applied only when the skill came from the local seat.
			var isMineSkill = MySelfInfo.StationId == GetStationView(skillStationId);

			if (dataResponse.ContainsKey("energy") && isMineSkill)
			{
				int energy = Utils.Get<int>(dataResponse, "energy");
				SkillController.Api.UpdateUserSkillEnergy(energy);
			}
		}

		/// <summary>
		/// Plays the reward for a caught fish: a medal for the local seat's large catches, then a
		/// gold effect sized by the fish. A seat below 0 leaves the gun and avatar positions at
		/// zero.
		/// </summary>
		void InstanceFishFx(int stationId, long goldReward, BCFish fish,
							FISH_SIZE customMedalEffect = FISH_SIZE.NONE, FISH_SIZE customGoldEffect = FISH_SIZE.NONE)
		{
			Vector3 gunPos = Vector3.zero;
			Vector3 playerPos = Vector3.zero;
			if (stationId >= 0)
			{
				gunPos = BattleView.GetGunPosition(stationId);
				playerPos = BattleView.GetPlayerAvatarPosition(stationId);
			}

			Vector3 fishPos = fish.transform.position;
			bool isMine = stationId == MySelfInfo.StationId;
			FISH_SIZE fishSize = fish.FishSize;
			FishWikiData fishInfo = BCCache.Api.DataConfig.FishWiki[fish.FishKind];

			// The custom sizes change which medal and which gold effect play, without changing the
			// fish's own size.
			FISH_SIZE medalEffect = fishSize;
			if (customMedalEffect != FISH_SIZE.NONE)
			{
				medalEffect = customMedalEffect;
			}

			FISH_SIZE goldEffect = fishSize;
			if (customGoldEffect != FISH_SIZE.NONE)
			{
				goldEffect = customGoldEffect;
			}

			switch ((FISH_MEDAL_TYPE)fishInfo.MedalType)
			{
				case FISH_MEDAL_TYPE.REGULAR_MEDAL:
					switch (medalEffect)
					{
						case FISH_SIZE.BIG:
							// A medal shows when M_MedalEffectTime has passed or the fish's size
							// value is higher than the last medal's. The medal then takes the
							// whole reward, so the gold effect that follows shows 0.
							if (_medalEffectTime >= BCConfig.Api.M_MedalEffectTime || _medalEffectID < (int)fishSize)
							{
								if (isMine)
								{
									_medalEffectID = (int)fishSize;
									_medalEffectTime = 0;
									var goldEffectReward = goldReward;
									goldReward = 0;
									BCObjectPool.Api.GetEffectAsync("medal_2", (GameObject medalGo) =>
									{
										medalGo.transform.SetParent(BattleView.EffectContent, false);
										medalGo.SetActive(true);
										medalGo.GetComponent<MedalFX>().InitMedal(goldEffectReward, fish.FishKind, gunPos, fishInfo.ShareTime);
									});
								}
							}
							break;
						case FISH_SIZE.GOLD:
							if (_medalEffectTime >= BCConfig.Api.M_MedalEffectTime || _medalEffectID < (int)fishSize)
							{
								if (isMine)
								{
									_medalEffectID = (int)fishSize;
									_medalEffectTime = 0;
									var goldEffectReward = goldReward;
									goldReward = 0;
									BCObjectPool.Api.GetEffectAsync("medal_3", (GameObject medalGo) =>
									{
										medalGo.transform.SetParent(BattleView.EffectContent, false);
										medalGo.SetActive(true);
										medalGo.GetComponent<MedalFX>().InitMedal(goldEffectReward, fish.FishKind, gunPos, fishInfo.ShareTime);
									});
								}
							}
							break;
						case FISH_SIZE.BOSS:
							if (_medalEffectTime >= BCConfig.Api.M_MedalEffectTime || _medalEffectID < (int)fishSize)
							{
								if (isMine)
								{
									_medalEffectID = (int)fishSize;
									_medalEffectTime = 0;
									var goldEffectReward = goldReward;
									goldReward = 0;
									BCObjectPool.Api.GetEffectAsync("medal_boss", (GameObject medalboss) =>
									{
										medalboss.transform.SetParent(BattleView.EffectContent, false);
										medalboss.SetActive(true);
										MedalFX medalFx = medalboss.GetComponent<MedalFX>();
										medalFx.InitMedal(goldEffectReward, fish.FishKind, gunPos, fishInfo.ShareTime);
									});
								}
							}

							break;
					}
					break;
				// Undead boss medals play for any seat at that desk's medal spot, with share time
				// only for the local seat, and no gold effect follows.
				case FISH_MEDAL_TYPE.UNDEAD_BOSS_MEDAL:

					BCObjectPool.Api.GetEffectAsync("medal_boss", (GameObject medalboss) =>
					 {
						 medalboss.transform.SetParent(BattleView.UserInDeskList[stationId].MedalPosition, false);
						 medalboss.SetActive(true);
						 MedalFX medalFx = medalboss.GetComponent<MedalFX>();
						 if (isMine)
						 {
							 medalFx.InitMedal(goldReward, fish.FishKind, gunPos, fishInfo.ShareTime);
						 }
						 else
						 {
							 medalFx.InitMedal(goldReward, fish.FishKind, gunPos, 0);
						 }
					 });

					return;
			}

			switch (goldEffect)
			{
				case FISH_SIZE.SMALL:
					BCObjectPool.Api.GetEffectAsync("SmallFishFX", (GameObject smallEffectGo) =>
					{
						smallEffectGo.transform.SetParent(BattleView.EffectContent, false);
						smallEffectGo.SetActive(true);
						BCSmallFishFX bcsmallFishFX = smallEffectGo.GetComponent<BCSmallFishFX>();
						bcsmallFishFX.Init(fish.FishGoldEffect, goldReward, fishPos, gunPos);
					});
					break;
				case FISH_SIZE.MEDIUM:
					BCObjectPool.Api.GetEffectAsync("MediumFishFX", (GameObject mediumEffectGo) =>
					{
						mediumEffectGo.transform.SetParent(BattleView.EffectContent, false);
						mediumEffectGo.SetActive(true);
						BCMediumFishFX bcmediumFishFX = mediumEffectGo.GetComponent<BCMediumFishFX>();
						bcmediumFishFX.Init(goldReward, fishPos, gunPos);
					});
					break;
				case FISH_SIZE.BIG:
					BCObjectPool.Api.GetEffectAsync("BigFishFX", (GameObject bigEffectGo) =>
					{
						bigEffectGo.transform.SetParent(BattleView.EffectContent, false);
						bigEffectGo.SetActive(true);
						BCBigFishFX bcbigFishFX = bigEffectGo.GetComponent<BCBigFishFX>();
						bcbigFishFX.Init(goldReward, fishPos, gunPos);
					});
					break;
				case FISH_SIZE.GOLD:
					BCObjectPool.Api.GetEffectAsync("GoldFishFX", (GameObject goldEffectGo) =>
					{
						goldEffectGo.transform.SetParent(BattleView.EffectContent, false);
						goldEffectGo.SetActive(true);
						BCGoldFishFX bcgoldFishFX = goldEffectGo.GetComponent<BCGoldFishFX>();
						bcgoldFishFX.Init(goldReward, fishPos, gunPos);
					});
					break;
				case FISH_SIZE.BOSS:
					BCObjectPool.Api.GetEffectAsync("BossFishFX", (GameObject goldEffectGo) =>
					{
						goldEffectGo.transform.SetParent(BattleView.EffectContent, false);
						goldEffectGo.SetActive(true);
						BCBossFishFX bcbossFishFX = goldEffectGo.GetComponent<BCBossFishFX>();
						// A zero gun position, as with seat -1, plays the boss gold effect without
						// flying to a gun.
						if (gunPos != Vector3.zero)
						{
							bcbossFishFX.Init(goldReward, fishPos, gunPos, true);
						}
						else
						{
							bcbossFishFX.Init(goldReward, fishPos, gunPos, false);
						}
					});
					break;
			}
		}

		void InstanceBossAppearFx(int bossKind)
		{
			BCObjectPool.Api.GetEffectAsync("BossAppearFX2", (GameObject effect) =>
			{
				BCBossAppearController bossAppearController = effect.GetComponent<BCBossAppearController>();
				// The boss art name is the kind's Asset2D with _gold added; the effect is
				// destroyed after 6 seconds.
				string avatarBoss = BCCache.Api.DataConfig.FishWiki[bossKind].Asset2D + "_gold";
				effect.transform.SetParent(BattleView.EffectContent.transform);
				effect.SetActive(true);
				bossAppearController.SetData(avatarBoss);
				Destroy(effect, 6f);
			});
		}

		/// <summary>
		/// Instance notify fx
		/// </summary>
		/// <param name="fxName"></param>
		public void InstanceNotifyFx(string fxName)
		{
			BCObjectPool.Api.GetEffectAsync(fxName, effect =>
			{
				effect.transform.SetParent(BattleView.EffectContent.transform);
				effect.SetActive(true);
				// Notify effects are destroyed 3 seconds after they appear.
				Destroy(effect, 3);
			});
		}

		/// <summary>
		/// Instance change gun fx
		/// </summary>
		/// <param name="fxName"></param>
		public void InstanceChangeGunFx(string fxName, int stationId, float delaytime = 0)
		{
			BCObjectPool.Api.GetEffectAsync(fxName, effect =>
			{
				effect.transform.SetParent(BattleView.EffectContent);
				effect.transform.position = BattleView.UserInDeskList[stationId].Gun.GunObject.transform.position;

				effect.SetActive(true);
				// The effect is placed on the seat's gun; with the default delay of 0 it is
				// destroyed at the end of the frame.
				Destroy(effect, delaytime);
			});
		}

		public void ShowChatBox(Dictionary<string, object> dic)
		{
			var chatID = Utils.Get<int>(dic, "id");
			var stationID = Utils.Get<int>(dic, "StationID");
			var stationView = GetStationView(stationID);
			BattleView.UserInDeskList[stationView].ShowChatMessage(chatID);
		}

		public void SendChat(Action<Dictionary<string, object>> onCompleteAction, int chatID)
		{
			// The server's reply to the chat request is passed to onCompleteAction.
			BCBattleService.Api.SendRequest((Dictionary<string, object> data) =>
			{
				onCompleteAction(data);
			}, "USER_CHAT",
			"id", chatID);
		}

		public void SendGiftEffect(Dictionary<string, object> dict)
		{
			int itemShopID = Utils.Get<int>(dict, "shop_id");
			int fromStationID = Utils.Get<int>(dict, "from");
			int toStationID = Utils.Get<int>(dict, "to");
			// Both seats are mapped to view seats before their avatar positions are read as the
			// start and end of the gift's flight.
			fromStationID = GetStationView(fromStationID);
			toStationID = GetStationView(toStationID);

			// Create gift prefab
			Vector3 startPos = BattleView.UserInDeskList[fromStationID].AvatarImage.transform.position;
			Vector3 targetPos = BattleView.UserInDeskList[toStationID].AvatarImage.transform.position;
			BCObjectPool.Api.GetEffectAsync("GiftItemUserVisible", go =>
			{
				go.transform.SetParent(BattleView.TopPriorityContent, false);
				go.SetActive(true);
				OtherUserGiftItemVisible userGiftItemVisible = go.GetComponent<OtherUserGiftItemVisible>();
				userGiftItemVisible.InitItem(itemShopID, fromStationID, toStationID, startPos, targetPos);
			});
		}

		/// <summary>
		/// Show change wing for player
		/// </summary>
		public void ShowChangeWingView()
		{
			BattleView.ShowChangeWingView();
		}

		public void SendChangeWing(int id)
		{
			// Choosing the wing that is already active does nothing, and a wing the player does
			// not own shows a message.
			if(id == BCModel.Api.Player.InfoBase.Active_Wing)
			{
				return;
			}
			if (BCModel.Api.Player.InfoBase.WingActiveList.ContainsKey(id))
			{
				BCBattleService.Api.SendRequest("CHANGE_WING", "id", id);
			}
			else
			{
				BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_NO_WING"));
			}
		}

		public void ChangeWingResponse(Dictionary<string, object> dic)
		{
			var userID = Utils.Get<int>(dic, "UserID");
			// The seat is looked up by user id, and only the local seat updates the stored active
			// wing.
			var stationID = BattleView.GetStationIDBaseOnUserID(userID);
			var id = Utils.Get<int>(dic, "id");
			BattleView.UserInDeskList[stationID].ChangeUserWing(id);
			if(stationID == MySelfInfo.StationId)
			{
				BCModel.Api.Player.InfoBase.Active_Wing = id;
				BattleView.ChangeActiveWing(id);
			}
		}

		/// <summary>
		/// Change Avatar for active user
		/// param: avatarId: avatar id static define
		/// </summary>
		/// <param name="avatarId"></param>
		public void ChangeMyselfAvatar(string avatarId)
		{
			BattleView.UserInDeskList[MySelfInfo.StationId].ChangeAvatar(avatarId);
		}

		private void PlaySoundBackground()
		{
			string song = "bg_battle1";
			BCSound.Api.PlayMusic(song);
		}

		private void ItemExpValueNotify(Dictionary<string, object> data)
		{
			var id = Utils.Get<int>(data, "id");
			var type = (EQUIPMENT_TYPE)Utils.Get<int>(data, "type");
			// can_buy arrives as an int and is converted to a bool.
			var canBuy = Utils.ToBool(Utils.Get<int>(data, "can_buy"));

			BCViewHelper.Api.PopupNotify.Show("EquipmentExpNotify", delegate (GameObject go)
			{
				var equipmentExpNotifyplayerItemWithExpView = go.GetComponent<BCEquipmentExpNotifyView>();
				equipmentExpNotifyplayerItemWithExpView.Init(id, type, canBuy);

				// When the view asks to reset equipment, a gun falls back to the default gun with
				// its first multiple and a wing falls back to id 0. A missing default gun changes
				// nothing.
				equipmentExpNotifyplayerItemWithExpView.OnResetDefaultEquiment = (int equimentId, int equipmentType) =>
				{
					switch ((EQUIPMENT_TYPE)equipmentType)
					{
						case EQUIPMENT_TYPE.GUN:
							var defGunKind = BCCache.Api.DataConfig.Skins.GetGunBaseDefault();
							if (defGunKind != null)
							{
								BCModel.Api.Player.InfoBase.Active_GunGroup = defGunKind.GroupID;
								BCModel.Api.Player.InfoBase.Active_Gun = defGunKind.ID;

								GunID = defGunKind.ID;
								GunGroupID = defGunKind.GroupID;
								ChangeMyselfGunInGame(defGunKind.ID, defGunKind.BulletMultiple[0].Money);
							}
							break;

						case EQUIPMENT_TYPE.WING:
							{
								BCModel.Api.Player.InfoBase.Active_Wing = 0;
								BattleView.UserInDeskList[MySelfInfo.StationId].ChangeUserWing(0);
							}

							break;

					}
				};
			});
		}
		#endregion
	}
}
