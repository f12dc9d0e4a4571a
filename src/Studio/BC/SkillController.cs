/*
 * Runs the local player's special attacks in a fish-shooting battle. It gates when a skill may
 * start, sends fire requests, plays fire results for every station and resets state when a cast
 * ends. Gun skills and the user skill (id 1001) first enter an aiming state through SkillAppear
 * and InstanceSkillNotifyFx, while effect skills 101–104 call SendFireSkill at once. A result
 * arrives in FireSkillResponse, or demo mode builds one locally in SendDemoFireSkill, and
 * FireSkill routes it by skill id to a routine that spawns pooled effects through CreateSkillGo.
 * For the local station those routines trim the hit fish list to MaxCatchFish, report it through
 * SendSkillCatchFish and finish in OnSkillCompleteAction. SkillId is the shared lock: while
 * positive it blocks new activations, until OnSkillCompleteAction or a failed card check sets it
 * back to 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC {
    /// <summary>
    /// MonoBehaviour so that it can run coroutines for delayed explosions, effect ends and
    /// completion. SetUp must give it BattleView and the station index before any skill method
    /// runs, because almost every method dereferences BattleView without a check.
    /// </summary>
    public class SkillController : MonoBehaviour {
        /// <summary>
        /// Backing field for Api, holding the one instance that the getter creates on demand.
        /// </summary>
        private static SkillController _api;
        /// <summary>
        /// Starts true and is only ever assigned true in this class (in SkillAppear,
        /// OnSkillCompleteAction and DemoSkillAppear). Every activation method requires it.
        /// </summary>
        public bool IsReadyCastSkill = true;
        /// <summary>
        /// OnEnable and ActiveUserSkill only clear this flag. ActiveUserSkill refuses to run until
        /// some caller sets it true through this public field.
        /// </summary>
        public bool IsReadyCastUserSkill;
        /// <summary>
        /// Set true when a fire request is sent or simulated, and set false in
        /// OnSkillCompleteAction, so it marks the span between sending and the end of the cast. If
        /// the send delegate is missing, it stays true until a completion.
        /// </summary>
        public bool IsCastSkill;
        /// <summary>
        /// 0 means no skill is pending. It holds the gun's SkillID for gun skills, 1001 for the
        /// user skill and 101–104 for effect skills. The activation methods refuse while it is
        /// positive, and SendFireSkill sends it as the skill to fire.
        /// </summary>
        public int SkillId;

        /// <summary>
        /// Maps an effect skill id to its effect type while that effect lasts.
        /// EffectSkill_Stun_Start adds the entry for the local station and EffectSkill_Stun_End
        /// removes it after AffectDuration.
        /// </summary>
        private Dictionary<int, SKILL_EFFECT_TYPE> _gunSkillEffectDict;

        /// <summary>
        /// ActiveEffectSkill lets 101, 102 and 103 start only while the matching field is exactly
        /// 0. The cooldown callbacks in SetCoolDownEffectAllSkills set each field back to 0.
        /// </summary>
        public float IceSkillEffectTimeLeft;
        public float SlowSkillEffectTimeLeft;
        public float SpeedSkillEffectTimeLeft;

        /// <summary>
        /// Assigned by SetUp. OnSkillCompleteAction returns early while it is null; the other
        /// methods assume it is set.
        /// </summary>
        public BCBattleView BattleView;

        /// <summary>
        /// Index into BattleView.UserInDeskList for the local player. FireSkill compares it with
        /// the station in a result to decide isMine.
        /// </summary>
        private int _myStationID;
        /// <summary>
        /// Copy of the battle's fish dictionary taken at the moment an ice effect starts. Each ice
        /// cast replaces it.
        /// </summary>
        private Dictionary<int, BCFish> _iceSkillEffectManager;

        /// <summary>
        /// Pooled hint view currently shown, or null when no hint is active. ActiveSkillHint sets
        /// it and DisableSkillHint returns it to the pool.
        /// </summary>
        private SkillHintView _skillHint;
        /// <summary>
        /// Lazy singleton: the first access creates a GameObject named "_SkillController" and adds
        /// this component to it. Unity's overloaded null check also treats a destroyed component as
        /// null, so a destroyed instance is replaced by a fresh one on the next access.
        /// </summary>
        public static SkillController Api {
            get {
                if (_api == null) {
                    var go = new GameObject("_SkillController");
                    _api = go.AddComponent<SkillController>();
                }
                return _api;
            }
        }

        /// <summary>
        /// Created on first access so that callers never see null.
        /// </summary>
        public Dictionary<int, SKILL_EFFECT_TYPE> GunSkillEffectDict {
            get {
                if (_gunSkillEffectDict == null) {
                    _gunSkillEffectDict = new Dictionary<int, SKILL_EFFECT_TYPE>();
                }
                return _gunSkillEffectDict;
            }
        }

        /// <summary>
        /// Builds a new list of the current keys. Callers can iterate it even while
        /// EffectSkill_Stun_End removes entries from the dictionary itself.
        /// </summary>
        public List<int> SkillEffectList() {
            List<int> tmpList = new List<int>();
            foreach (int id in GunSkillEffectDict.Keys) {
                tmpList.Add(id);
            }
            return tmpList;
        }

        public int MyStationID {
            get {
                return _myStationID;
            }
            set {
                _myStationID = value;
            }
        }

        /// <summary>
        /// Clears the per-cast state each time the component is enabled. IsReadyCastSkill is left
        /// as it was.
        /// </summary>
        void OnEnable() {
            IsReadyCastUserSkill = false;
            IsCastSkill = false;
            SkillId = 0;
        }

        /// <summary>
        /// Must run before any activation or fire call, since those index UserInDeskList by
        /// MyStationID and reach through BattleView.
        /// </summary>
        public void SetUp(int myStationID, BCBattleView battleView) {
            MyStationID = myStationID;
            BattleView = battleView;
        }

        /// <summary>
        /// The id argument only chooses which skill slot is shown as selected. The skill to cast
        /// always comes from the current gun's SkillID, and the card check decides between casting
        /// and offering a purchase.
        /// </summary>
        public void ActiveGunSkill(int id) {
            if (IsReadyCastSkill && SkillId < 1) {
                SkillId = BattleView.UserInDeskList[MyStationID].CurrentGunKindInfo.SkillID;
                // SkillInfos is indexed by the skill id, so a gun whose SkillID has no entry there
                // fails at this lookup.
                var numberItemRequire = BCCache.Api.DataConfig.SkillInfos[SkillId].NumberItemRequire;
                var skillCardNeed = CheckSkillCardNeed(SkillId, numberItemRequire);
                // 0 means the inventory already holds enough cards. Any positive value is the
                // shortfall passed to the purchase view.
                if (skillCardNeed == 0) {
                    // Fish locking is turned off and its UI refreshed before the skill appears, so
                    // that aiming the skill is not tied to a locked fish.
                    BCBattleController.Api.LockFishId = 0;
                    BCBattleController.Api.IsCheckLockFish = false;
                    BCBattleController.Api.CheckLockFish(false);
                    BattleView.LockFishState();
                    BattleView.UpdateUnLockFish();
                    this.BattleView.SkillGroupsView.SkillSelected(EnumIngameSkillType.GUN_SKILL, id);
                    // Puts the gun into the skill's aiming state and spawns its name, cast and
                    // target effects. Nothing is sent yet; the request goes out later through
                    // SendFireSkill with the aim angle and target.
                    SkillAppear(SkillId);
                    this.BattleView.BackGround.BackgroundFadeAway(true);
                }
                else {
                    // Not enough cards: the purchase view is offered and SkillId goes back to 0,
                    // so a later attempt is not blocked by this one.
                    ShowQuickBuySkillCardView(EnumSkillType.GunSkill, SkillId, skillCardNeed);
                    SkillId = 0;
                }
            }
        }

        /// <summary>
        /// The user skill has no card cost. It needs full energy (exactly 100) plus
        /// IsReadyCastUserSkill, and it always casts id 1001, which FireSkill routes to
        /// ThanhQuangDietSkill and InstanceSkillNotifyFx shows with the Skill_1 prefabs.
        /// </summary>
        public void ActiveUserSkill() {
            if (IsReadyCastSkill && SkillId < 1 && IsReadyCastUserSkill && BCBattleController.Api.MySelfInfo.UserSkillPercent == 100) {
                // The flag and the energy are consumed before anything else. The energy reset is
                // pushed to the desk UI through UpdateUserSkillEnergy.
                IsReadyCastUserSkill = false;

                BCBattleController.Api.LockFishId = 0;
                BCBattleController.Api.MySelfInfo.UserSkillPercent = 0;
                UpdateUserSkillEnergy(BCBattleController.Api.MySelfInfo.UserSkillPercent);
                BCBattleController.Api.IsCheckLockFish = false;
                BCBattleController.Api.CheckLockFish(BCBattleController.Api.IsCheckLockFish);
                BattleView.LockFishState();
                BattleView.UpdateUnLockFish();
                this.BattleView.SkillGroupsView.SkillSelected(EnumIngameSkillType.GUN_SKILL, 1);
                SkillId = 1001;
                SkillAppear(SkillId);
                this.BattleView.BackGround.BackgroundFadeAway(true);
            }
        }

        /// <summary>
        /// Effect skills skip the aiming state. After the slot's cooldown and the per-skill checks
        /// pass, and the card check succeeds, the request is sent at once with a zero angle and
        /// position.
        /// </summary>
        public void ActiveEffectSkill(int skillId) {
            float effectCoolDown = BattleView.SkillGroupsView.ItemSkillGroups[EnumIngameSkillType.EFFECT_SKILL][skillId].CheckSkillCoolDown();
            // Both the global lock (SkillId not positive) and this slot's own cooldown must be
            // clear.
            if (SkillId <= 0 && effectCoolDown <= 0) {
                switch (skillId) {
                    // Each case claims SkillId only when its condition holds. An unknown id, or a
                    // condition that fails, leaves SkillId at 0, so the block below is skipped and
                    // nothing is sent.
                    case 101:
                        if (SlowSkillEffectTimeLeft == 0 && SkillId == 0) {
                            SkillId = 101;
                        }
                        break;
                    case 102:
                        if (IceSkillEffectTimeLeft == 0 && SkillId == 0) {
                            SkillId = 102;
                        }
                        break;
                    case 103:
                        if (SpeedSkillEffectTimeLeft == 0 && SkillId == 0) {
                            SkillId = 103;
                        }
                        break;
                    case 104:
                        // Lock-fish (104) starts only while fish locking is not already being
                        // checked.
                        if (!BCBattleController.Api.IsCheckLockFish) {
                            SkillId = 104;
                        }
                        break;
                }

                if (SkillId > 0) {
                    // The card requirement is read with the parameter, which equals SkillId
                    // whenever this point is reached.
                    int numberItemRequire = BCCache.Api.DataConfig.SkillInfos[skillId].NumberItemRequire;
                    var skillCardNeed = CheckSkillCardNeed(skillId, numberItemRequire);
                    if (skillCardNeed == 0) {
                        // Zero angle and position: FireSkill then leaves the gun unrotated for
                        // these ids.
                        SendFireSkill(0, 0, 0);
                    }
                    else {
                        // The shortfall opens the purchase view and the lock is released for
                        // another try.
                        ShowQuickBuySkillCardView(EnumSkillType.EffectSkill, SkillId, skillCardNeed);
                        SkillId = 0;
                    }
                }
            }

        }

        /// <summary>
        /// Plays an effect skill's result for any station. For the local station
        /// OnSkillCompleteAction runs first, so SkillId is back at 0 while the timed effect is
        /// still running.
        /// </summary>
        private void ActiveEffectSkillResponse(int skillId, int stationId) {
            var isMine = stationId == MyStationID;
            switch (skillId) {
                case 101:
                    // Stun is shown for every station; only the local one resets its own cast
                    // state.
                    if (isMine) {
                        OnSkillCompleteAction(stationId);
                    }
                    EffectSkill_Stun_Start(skillId, stationId, isMine);
                    break;
                case 102:
                    if (isMine) {
                        OnSkillCompleteAction(stationId);
                        EffectSkill_Ice_Start(skillId, stationId, isMine);
                        break;
                    }
                    EffectSkill_Ice_Start(skillId, stationId, isMine);
                    break;
                case 103:
                    // Speed is applied only for the local station; for other stations this case
                    // does nothing.
                    if (isMine) {
                        OnSkillCompleteAction(stationId);
                        EffectSkill_Speed_Start(skillId, stationId, isMine);
                    }
                    break;
                case 104:
                    // Lock-fish starts the view's locking and shows its hint only for the local
                    // station.
                    if (isMine) {
                        OnSkillCompleteAction(stationId);
                        EffectSkill_LockFish_Start();
                        ActiveSkillHint(EnumSkillHint.LOCK_FISH);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the percentage on the player info and shows it on the local station's desk.
        /// </summary>
        public void UpdateUserSkillEnergy(int percent) {
            BCBattleController.Api.MySelfInfo.UserSkillPercent = percent;
            BattleView.UserInDeskList[MyStationID].ChangeUserSkillPercent(percent);
        }

        /// <summary>
        /// Looks up the gun by the given group id and shows its skill's icon in gun skill slot 1.
        /// </summary>
        public void ChangeSkillGroupIcon(int gunGroupId) {
            var skillId = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunGroupId).SkillID;
            BattleView.SkillGroupsView.SetSkillIcon(EnumIngameSkillType.GUN_SKILL, 1, skillId);
        }

        /// <summary>
        /// For a positive id, marks the cast as ready, drops any locked fish, puts fish locking
        /// into its skill mode and spawns the notify effects. For 0, it only resets locking;
        /// negative ids just update the gun.
        /// </summary>
        void SkillAppear(int skillId) {
            // Uses BattleView.CurrentStationId here, while the notify effects below are placed on
            // MyStationID's desk.
            BattleView.UserUpdateGunSkill(BattleView.CurrentStationId, skillId);
            if (skillId > 0) {
                IsReadyCastSkill = true;
                BCBattleController.Api.LockFishId = 0;
                BattleView.UpdateUnLockFish();
                BattleView.LockFishState(false, true);
                InstanceSkillNotifyFx(skillId);
            }
            else if (skillId == 0) {
                BattleView.LockFishState(false, false);
            }
        }

        /// <summary>
        /// The first call fetches a pooled "GunHint" effect asynchronously; later calls only change
        /// the text. _skillHint is assigned only when the pool callback runs, so it stays null
        /// until then.
        /// </summary>
        public void ActiveSkillHint(EnumSkillHint hintType) {
            if (_skillHint == null) {
                BCObjectPool.Api.GetEffectAsync("GunHint", (go) => {
                    var hintView = go.GetComponent<SkillHintView>();
                    go.name = "GunHint";
                    // Parented under the effect layer and reset to its origin at unit scale before
                    // being shown.
                    go.transform.SetParent(BattleView.EffectContent);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    go.SetActive(true);
                    _skillHint = hintView;

                    // SkillHint is indexed by the enum's integer value.
                    hintView.SetData(BCCache.Api.DataConfig.SkillHint[(int)hintType]);
                });
            }
            else {
                // An existing hint is reused with the new data instead of being fetched again.
                _skillHint.SetData(BCCache.Api.DataConfig.SkillHint[(int)hintType]);
            }
            
        }

        /// <summary>
        /// Returns the hint to the pool under its GameObject name ("GunHint", set when it was
        /// fetched) and forgets it, so the next ActiveSkillHint fetches a fresh one.
        /// </summary>
        public void DisableSkillHint() {
            if (_skillHint != null)
            {
                BCObjectPool.Api.PushEffect(_skillHint.name, _skillHint.gameObject);
                _skillHint = null;
            }
        }


        /// <summary>
        /// Marks a cast as in flight and forwards the aim to the configured send delegate together
        /// with the current gun kind and SkillId.
        /// </summary>
        public void SendFireSkill(float angle, float posX, float posY) {
            IsCastSkill = true;
            // The angle is scaled by the station's view factor before sending; for example, a
            // factor of -1 turns 30 into -30. FireSkillResponse applies the factor for the
            // result's station the same way.
            angle *= BCBattleController.Api.GetAngleView(MyStationID);
            // Without a send delegate only an error message appears. IsCastSkill stays true and
            // SkillId stays set until some later completion.
            if (BCConfig.Api.GameBattleData.SendFireSkill != null) {
                BCConfig.Api.GameBattleData.SendFireSkill(angle, posX, posY, BattleView.UserInDeskList[MyStationID].CurrentGunKindID, SkillId);
            }
            else {
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
            }
        }

        /// <summary>
        /// Handles the fire result for any station. A nonzero "ec" shows the "es" text and ends the
        /// local cast. Otherwise the fields are read, converted to view space and handed to
        /// FireSkill.
        /// </summary>
        public void FireSkillResponse(Dictionary<string, object> dataResponse) {
            var ec = Utils.Get<int>(dataResponse, "ec");
            var es = Utils.Get<string>(dataResponse, "es");
            // On failure the local station's state is reset whichever station the request was for,
            // because MyStationID is passed.
            if (ec != 0) {
                BCViewHelper.Api.ShowMessageBox(es);
                OnSkillCompleteAction(MyStationID);
            }
            else {
                var stationId = Utils.Get<int>(dataResponse, "StationID");
                // The station in the result is mapped to the local view's index before it is
                // compared with MyStationID or used to index UserInDeskList.
                stationId = BCBattleController.Api.GetStationView(stationId);
                float angle = Utils.Get<float>(dataResponse, "Angle");
                float posX = Utils.Get<float>(dataResponse, "PosX");
                float posY = Utils.Get<float>(dataResponse, "PosY");
                int gunID = Utils.Get<int>(dataResponse, "GunID"); 
                int skillId = Utils.Get<int>(dataResponse, "SkillID");
                // The angle is scaled by that station's view factor, as SendFireSkill did before
                // sending.
                angle *= BCBattleController.Api.GetAngleView(stationId);

                // PosX and PosY become the target with z 0.
                FireSkill(stationId, skillId, new Vector3(posX, posY), angle, gunID);
            }
        }

        /// <summary>
        /// Plays one skill cast for any station. The gun rotates only for a nonzero angle, and
        /// isMine decides whether hits are reported and completion callbacks are wired.
        /// </summary>
        public void FireSkill(int stationId, int skillId, Vector3 desPos, float angle, int gunID) {
            if (angle != 0) {
                BattleView.UserUpdateGunShot(stationId, angle);
            }
            Vector3 bulletPosition = BattleView.GetBulletPosition(stationId);
            var gunPos = BattleView.GetGunPosition(stationId);
            var isMine = stationId == MyStationID;
            // Looked up once here and passed to every routine; ids with no entry go through the
            // same call.
            var skillData = BCCache.Api.DataConfig.GetSkillBaseOnSkillID(skillId);
            // Clears the aiming hint on the local station before the cast effects start.
            if (isMine) {
                DisableSkillHint();
            }
            // Gun skill id N uses the prefab prefix "Skill_{N+1}", so skill 1 uses the Skill_2
            // prefabs, and the user skill 1001 uses Skill_1.
            switch (skillId) {
                case 1:
                    BachBangGiaSkill(isMine, stationId, skillData, gunID, angle, desPos, gunPos, bulletPosition);
                    break;
                case 2:
                    DaTinhQuangSkill(isMine, stationId, skillData, gunID, angle, desPos, gunPos, bulletPosition);
                    break;
                case 3:
                    TuCucQuangSkill(isMine, stationId, skillData, gunID, angle, desPos, gunPos, bulletPosition);
                    break;
                case 4:
                    HacDienDongSkill(isMine, stationId, skillData, gunID, angle, desPos, gunPos, bulletPosition);
                    break;
                case 5:
                    HoangThaiCucSkill(isMine, stationId, skillData, gunID, angle, desPos, gunPos, bulletPosition);
                    break;
                case 1001:
                    ThanhQuangDietSkill(isMine, stationId, skillData, gunID, angle, desPos, gunPos, bulletPosition);
                    break;

                // Ids 6 and 7 have no target point: they set off screen-wide explosions after a
                // delay instead of a projectile.
                case 6:
                    ThatTinhTienSkill(stationId, skillData, gunID, angle);
                    break;
                case 7:
                    XichXoaDongSkill(stationId, skillData, gunID, angle);
                    break;
                case 8:
                    BinhLucDichSkill(isMine, stationId, skillData, gunID, angle, desPos, gunPos, bulletPosition);
                    break;
                case 9:
                    VienThienDongSkill(isMine, stationId, skillData, gunID, angle, desPos, gunPos, bulletPosition);
                    break;


                // Effect skills reach ActiveEffectSkillResponse through the same result path as
                // gun skills.
                case 101:
                    ActiveEffectSkillResponse(101, stationId);
                    break;
                case 102:
                    ActiveEffectSkillResponse(102, stationId);
                    break;
                case 103:
                    ActiveEffectSkillResponse(103, stationId);
                    break;
                case 104:
                    ActiveEffectSkillResponse(104, stationId);
                    break;

                // Any other id is ignored and no completion is triggered.
                default:
                    break;
            }
        }

        /// <summary>
        /// Projectile cast: on the local station the target marker moves to desPos. A projectile is
        /// spawned under the bullet layer at gunPos, and a muzzle effect is spawned under the gun
        /// and destroyed after 3 seconds. IceBombSkillController then flies the projectile from
        /// bulletPosition to desPos.
        /// </summary>
        private void BachBangGiaSkill(bool isMine, int stationId, SkillItemData skillData, int gunID, float angle, Vector3 desPos, Vector3 gunPos, Vector3 bulletPosition) {
            // Only the local station has the target marker that InstanceSkillNotifyFx created, so
            // other stations skip it.
            if (isMine) {
                var targetGo = BattleView.UserInDeskList[MyStationID].GetSkill("Skill_2_target");
                if (targetGo != null) {
                    targetGo.transform.position = desPos;
                }
            }

            // Both effects are registered on the station's desk by name, which lets PushAllSkills
            // in OnSkillCompleteAction clear them.
            CreateSkillGo("Skill_2_projectile", BattleView.BulletContent, (skillBulletGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillBulletGo.name, skillBulletGo);
                skillBulletGo.transform.localPosition = gunPos;

                CreateSkillGo("Skill_2_fire", BattleView.UserInDeskList[stationId].Gun.GunObject.transform, (skillfireGo) => {
                    BattleView.UserInDeskList[stationId].AddSkill(skillfireGo.name, skillfireGo);
                    Destroy(skillfireGo, 3f);
                }, true);

                // The local station passes a hit callback and a completion callback; other
                // stations only see the visual.
                var IceSkill = skillBulletGo.GetComponent<IceBombSkillController>();
                if (isMine) {
                    BattleView.UserInDeskList[stationId].PushSkill("Skill_2_cast");
                    IceSkill.Init(bulletPosition, desPos, skillData, (fishIdList) => {
                        // Only the first MaxCatchFish ids are kept. With 12 hits and a maximum of
                        // 8, RemoveRange(8, 4) drops the last four; when the count equals the
                        // maximum, the removed range is empty.
                        var skillMaxHit = skillData.MaxCatchFish;
                        if (fishIdList.Count >= skillMaxHit) {
                            fishIdList.RemoveRange(skillMaxHit, fishIdList.Count - skillMaxHit);
                        }
                        // Releases the target marker by name once the hit list is ready, before
                        // the report is sent.
                        BattleView.UserInDeskList[stationId].PushSkill("Skill_2_target");
                        // Hits are reported only through the configured delegate; without it an
                        // error message is shown and nothing is sent.
                        if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                            BCConfig.Api.GameBattleData.SendSkillCatchFish(skillData.Id, gunID, fishIdList);
                        }
                        else {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }, () => {
                        // The completion callback ends the cast and frees SkillId for the next
                        // skill.
                        OnSkillCompleteAction(stationId);
                    });
                }
                else {
                    // Other stations run the same flight without callbacks, so they never report
                    // hits or reset the local state.
                    IceSkill.Init(bulletPosition, desPos, skillData);
                }
            }, true);
        }

        /// <summary>
        /// Same flow as BachBangGiaSkill with the Skill_3 prefabs. The parameter named bulletId
        /// receives the gunID from FireSkill and is sent with the hits.
        /// </summary>
        private void DaTinhQuangSkill(bool isMine,int stationId, SkillItemData skillData, int bulletId, float angle, Vector3 desPos, Vector3 gunPos, Vector3 bulletPosition) {
            if (isMine) {
                var targetGo = BattleView.UserInDeskList[MyStationID].GetSkill("Skill_3_target");
                if (targetGo != null) {
                    targetGo.transform.position = desPos;
                }
            }

            CreateSkillGo("Skill_3_projectile", BattleView.BulletContent, (skillBulletGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillBulletGo.name, skillBulletGo);
                skillBulletGo.transform.localPosition = gunPos;

                CreateSkillGo("Skill_3_fire", BattleView.UserInDeskList[stationId].Gun.GunObject.transform, (skillfireGo) => {
                    BattleView.UserInDeskList[stationId].AddSkill(skillfireGo.name, skillfireGo);
                    Destroy(skillfireGo, 3f);
                }, true);

                var Skill = skillBulletGo.GetComponent<IceBombSkillController>();
                if (isMine) {
                    BattleView.UserInDeskList[MyStationID].PushSkill("Skill_3_cast");
                    Skill.Init(bulletPosition, desPos, skillData, (fishIdList) => {
                        if (fishIdList.Count >= skillData.MaxCatchFish) { 
                            fishIdList.RemoveRange(skillData.MaxCatchFish, fishIdList.Count - skillData.MaxCatchFish);
                        }

                        BattleView.UserInDeskList[stationId].PushSkill("Skill_3_target");
                        if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                            BCConfig.Api.GameBattleData.SendSkillCatchFish(skillData.Id, bulletId, fishIdList);
                        }
                        else {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }, () => {
                        OnSkillCompleteAction(stationId);
                    });
                }
                else {
                    Skill.Init(bulletPosition, desPos, skillData);
                }
            }, true);
        }

        /// <summary>
        /// Uses TripleLightningSkillController with the angle instead of a projectile with a target
        /// marker. The local station starts it from gunPos, while other stations start it from
        /// bulletPosition.
        /// </summary>
        private void TuCucQuangSkill(bool isMine,int stationId, SkillItemData skillData, int bulletId, float angle, Vector3 desPos, Vector3 gunPos, Vector3 bulletPosition) {
            CreateSkillGo("Skill_4_projectile", BattleView.BulletContent, (skillFireGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillFireGo.name, skillFireGo);
                // Sets the world position, unlike the projectile skills, which set the local
                // position.
                skillFireGo.transform.position = gunPos;

                var skillFire = skillFireGo.GetComponent<TripleLightningSkillController>();
                if (isMine) {
                    BattleView.UserInDeskList[MyStationID].PushSkill("Skill_4_cast");
                    // Hits are trimmed to MaxCatchFish and reported; no target marker is released
                    // here.
                    skillFire.Init(gunPos, desPos, angle, (fishIdList) => {
                        var skillMaxHit = skillData.MaxCatchFish;

                        if (fishIdList.Count >= skillMaxHit) {
                            fishIdList.RemoveRange(skillMaxHit, fishIdList.Count - skillMaxHit);
                        }

                        if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                            BCConfig.Api.GameBattleData.SendSkillCatchFish(skillData.Id, bulletId, fishIdList);
                        }
                        else {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }, () => {
                        OnSkillCompleteAction(stationId);
                    });
                }
                else {
                    skillFire.Init(bulletPosition, desPos, angle);
                }
            }, true);
        }

        /// <summary>
        /// Same flow as BachBangGiaSkill with the Skill_5 prefabs, with the projectile explicitly
        /// activated after it is placed.
        /// </summary>
        private void HacDienDongSkill(bool isMine, int stationId, SkillItemData skillData, int bulletId, float angle, Vector3 desPos, Vector3 gunPos, Vector3 bulletPosition) {
            if (isMine) {
                var targetGo = BattleView.UserInDeskList[MyStationID].GetSkill("Skill_5_target");
                if (targetGo != null) {
                    targetGo.transform.position = desPos;
                }
            }

            CreateSkillGo("Skill_5_projectile", BattleView.BulletContent, (skillBulletGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillBulletGo.name, skillBulletGo);
                skillBulletGo.transform.localPosition = gunPos;
                skillBulletGo.SetActive(true);
                CreateSkillGo("Skill_5_fire", BattleView.UserInDeskList[stationId].Gun.GunObject.transform, (skillfireGo) => {
                    BattleView.UserInDeskList[stationId].AddSkill(skillfireGo.name, skillfireGo);
                    Destroy(skillfireGo, 3f);
                }, true);

                var Skill = skillBulletGo.GetComponent<IceBombSkillController>();
                if (isMine) {
                    BattleView.UserInDeskList[stationId].PushSkill("Skill_5_cast");
                    Skill.Init(bulletPosition, desPos, skillData, (fishIdList) => {
                        var skillMaxHit = skillData.MaxCatchFish;
                        if (fishIdList.Count >= skillMaxHit) {
                            fishIdList.RemoveRange(skillMaxHit, fishIdList.Count - skillMaxHit);
                        }
                        BattleView.UserInDeskList[stationId].PushSkill("Skill_5_target");

                        if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                            BCConfig.Api.GameBattleData.SendSkillCatchFish(skillData.Id, bulletId, fishIdList);
                        }
                        else {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }, () => {
                        OnSkillCompleteAction(stationId);
                    });
                }
                else {
                    Skill.Init(bulletPosition, desPos, skillData);
                }
            }, true);
        }

        /// <summary>
        /// Same flow as HacDienDongSkill with the Skill_6 prefabs and hint.
        /// </summary>
        private void HoangThaiCucSkill(bool isMine, int stationId, SkillItemData skillData, int bulletId, float angle, Vector3 desPos, Vector3 gunPos, Vector3 bulletPosition) {
            if (isMine) {
                var targetGo = BattleView.UserInDeskList[MyStationID].GetSkill("Skill_6_target");
                if (targetGo != null) {
                    targetGo.transform.position = desPos;
                }
            }

            CreateSkillGo("Skill_6_projectile", BattleView.BulletContent, (skillBulletGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillBulletGo.name, skillBulletGo);
                skillBulletGo.transform.localPosition = gunPos;
                skillBulletGo.SetActive(true);
                CreateSkillGo("Skill_6_fire", BattleView.UserInDeskList[stationId].Gun.GunObject.transform, (skillfireGo) => {
                    BattleView.UserInDeskList[stationId].AddSkill(skillfireGo.name, skillfireGo);
                    Destroy(skillfireGo, 3f);
                }, true);

                var Skill = skillBulletGo.GetComponent<IceBombSkillController>();
                if (isMine) {
                    BattleView.UserInDeskList[stationId].PushSkill("Skill_6_cast");
                    Skill.Init(bulletPosition, desPos, skillData, (fishIdList) => {
                        var skillMaxHit = skillData.MaxCatchFish;

                        if (fishIdList.Count >= skillMaxHit) {
                            fishIdList.RemoveRange(skillMaxHit, fishIdList.Count - skillMaxHit);
                        }
                        BattleView.UserInDeskList[stationId].PushSkill("Skill_6_target");

                        if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                            BCConfig.Api.GameBattleData.SendSkillCatchFish(skillData.Id, bulletId, fishIdList);
                        }
                        else {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }, () => {
                        OnSkillCompleteAction(stationId);
                    });
                }
                else {
                    Skill.Init(bulletPosition, desPos, skillData);
                }
                
            }, true);
        }

        /// <summary>
        /// Laser cast for the user skill (1001) through LaserSkillController, with the same
        /// local/remote split as TuCucQuangSkill.
        /// </summary>
        private void ThanhQuangDietSkill(bool isMine, int stationId, SkillItemData skillData, int bulletId, float angle, Vector3 desPos, Vector3 gunPos, Vector3 bulletPosition) {
            // The energy skill display is turned off for MyStationID whichever station fired.
            BattleView.SetActiveEnergySkill(MyStationID, false);
            CreateSkillGo("Skill_1_fire", BattleView.BulletContent, (skillFireGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillFireGo.name, skillFireGo);
                skillFireGo.transform.position = gunPos;

                var skillfire = skillFireGo.GetComponent<LaserSkillController>();
                if(isMine) {
                    BattleView.UserInDeskList[stationId].PushSkill("Skill_1_cast");
                    skillfire.Init(gunPos, desPos, angle, (fishIdList) => {
                        var skillMaxHit = skillData.MaxCatchFish;
                        if (fishIdList.Count >= skillMaxHit) {
                            fishIdList.RemoveRange(skillMaxHit, fishIdList.Count - skillMaxHit);
                        }

                        if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                            BCConfig.Api.GameBattleData.SendSkillCatchFish(skillData.Id, bulletId, fishIdList);
                        }
                        else {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }, () => {
                        OnSkillCompleteAction(stationId);
                    });
                }
                else {
                    skillfire.Init(bulletPosition, desPos, angle);
                }
            }, true);
        }

        /// <summary>
        /// Screen-wide cast: a cast effect is released and a fire effect under Gun.transform is
        /// destroyed after 2 seconds. The explosion follows 1 second later through
        /// SkillExplosionStartEffect.
        /// </summary>
        private void ThatTinhTienSkill(int stationId, SkillItemData skillData, int bulletId, float angle) {
            BattleView.UserInDeskList[stationId].PushSkill("Skill_7_cast");
            CreateSkillGo("Skill_7_fire", BattleView.UserInDeskList[stationId].Gun.transform, (skillfireGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillfireGo.name, skillfireGo);
                Destroy(skillfireGo, 2f);
                // The coroutine is started on this component, so disabling it stops pending
                // explosions and completions.
                StartCoroutine(SkillExplosionStartEffect(stationId, skillData.Id, bulletId, "Skill_7_explosion"));
            }, true);
        }

        /// <summary>
        /// Same flow as ThatTinhTienSkill with the Skill_8 prefabs.
        /// </summary>
        private void XichXoaDongSkill(int stationId, SkillItemData skillData, int bulletId, float angle) {
            BattleView.UserInDeskList[stationId].PushSkill("Skill_8_cast");
            CreateSkillGo("Skill_8_fire", BattleView.UserInDeskList[stationId].Gun.transform, (skillfireGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillfireGo.name, skillfireGo);
                Destroy(skillfireGo, 2f);
                StartCoroutine(SkillExplosionStartEffect(stationId, skillData.Id, bulletId, "Skill_8_explosion"));
            }, true);
        }

        /// <summary>
        /// Same flow as HacDienDongSkill with the Skill_9 prefabs.
        /// </summary>
        private void BinhLucDichSkill(bool isMine, int stationId, SkillItemData skillData, int bulletId, float angle, Vector3 desPos, Vector3 gunPos, Vector3 bulletPosition) {
            if (isMine) {
                var targetGo = BattleView.UserInDeskList[MyStationID].GetSkill("Skill_9_target");
                if (targetGo != null) {
                    targetGo.transform.position = desPos;
                }
            }

            CreateSkillGo("Skill_9_projectile", BattleView.BulletContent, (skillBulletGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillBulletGo.name, skillBulletGo);
                skillBulletGo.transform.localPosition = gunPos;
                skillBulletGo.SetActive(true);
                CreateSkillGo("Skill_9_fire", BattleView.UserInDeskList[stationId].Gun.GunObject.transform, (skillfireGo) => {
                    BattleView.UserInDeskList[stationId].AddSkill(skillfireGo.name, skillfireGo);
                    Destroy(skillfireGo, 3f);
                }, true);

                var Skill = skillBulletGo.GetComponent<IceBombSkillController>();
                if (isMine) {
                    BattleView.UserInDeskList[stationId].PushSkill("Skill_9_cast");
                    Skill.Init(bulletPosition, desPos, skillData, (fishIdList) => {
                        var skillMaxHit = skillData.MaxCatchFish;
                        if (fishIdList.Count >= skillMaxHit) {
                            fishIdList.RemoveRange(skillMaxHit, fishIdList.Count - skillMaxHit);
                        }
                        BattleView.UserInDeskList[stationId].PushSkill("Skill_9_target");

                        if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                            BCConfig.Api.GameBattleData.SendSkillCatchFish(skillData.Id, bulletId, fishIdList);
                        }
                        else {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }, () => {
                        OnSkillCompleteAction(stationId);
                    });
                }
                else {
                    Skill.Init(bulletPosition, desPos, skillData);
                }

            }, true);
        }

        /// <summary>
        /// Same flow as HacDienDongSkill with the Skill_10 prefabs.
        /// </summary>
        private void VienThienDongSkill(bool isMine, int stationId, SkillItemData skillData, int bulletId, float angle, Vector3 desPos, Vector3 gunPos, Vector3 bulletPosition) {
            if (isMine) {
                var targetGo = BattleView.UserInDeskList[MyStationID].GetSkill("Skill_10_target");
                if (targetGo != null) {
                    targetGo.transform.position = desPos;
                }
            }

            CreateSkillGo("Skill_10_projectile", BattleView.BulletContent, (skillBulletGo) => {
                BattleView.UserInDeskList[stationId].AddSkill(skillBulletGo.name, skillBulletGo);
                skillBulletGo.transform.localPosition = gunPos;
                skillBulletGo.SetActive(true);
                CreateSkillGo("Skill_10_fire", BattleView.UserInDeskList[stationId].Gun.GunObject.transform, (skillfireGo) => {
                    BattleView.UserInDeskList[stationId].AddSkill(skillfireGo.name, skillfireGo);
                    Destroy(skillfireGo, 3f);
                }, true);

                var Skill = skillBulletGo.GetComponent<IceBombSkillController>();
                if (isMine) {
                    BattleView.UserInDeskList[stationId].PushSkill("Skill_10_cast");
                    Skill.Init(bulletPosition, desPos, skillData, (fishIdList) => {
                        var skillMaxHit = skillData.MaxCatchFish;
                        if (fishIdList.Count >= skillMaxHit) {
                            fishIdList.RemoveRange(skillMaxHit, fishIdList.Count - skillMaxHit);
                        }
                        BattleView.UserInDeskList[stationId].PushSkill("Skill_10_target");

                        if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                            BCConfig.Api.GameBattleData.SendSkillCatchFish(skillData.Id, bulletId, fishIdList);
                        }
                        else {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }, () => {
                        OnSkillCompleteAction(stationId);
                    });
                }
                else {
                    Skill.Init(bulletPosition, desPos, skillData);
                }
            }, true);
        }

        /// <summary>
        /// Timeline for skills 6 and 7: 1 second after the fire effect, the explosion is requested.
        /// It is destroyed 2 seconds after it spawns, and completion runs 1.5 seconds after it
        /// spawns. The explosion's hits are trimmed and reported like the other skills.
        /// </summary>
        private IEnumerator SkillExplosionStartEffect(int stationId, int skillId, int bulletId, string skillExplosionStr) {
            yield return new WaitForSeconds(1f);

            CreateSkillGo(skillExplosionStr, BattleView.BulletContent, (skillBulletGo) => {
                skillBulletGo.SetActive(true);

                // The global controller starts from the world origin, as it has no target point.
                var skill = skillBulletGo.GetComponent<GlobalSkillController>();
                var skillPos = Vector3.zero;
                skill.Init(skillPos, (fishIdList) => {
                    // The maximum is read again from the skill table by id, because only the id is
                    // passed into this coroutine.
                    var skillMaxHit = BCCache.Api.DataConfig.GetSkillBaseOnSkillID(skillId).MaxCatchFish;
                    if (fishIdList.Count >= skillMaxHit) {
                        fishIdList.RemoveRange(skillMaxHit, fishIdList.Count - skillMaxHit);
                    }
                    if (BCConfig.Api.GameBattleData.SendSkillCatchFish != null) {
                        BCConfig.Api.GameBattleData.SendSkillCatchFish(skillId, bulletId, fishIdList);
                    }
                    else {
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                    }
                });
                Destroy(skillBulletGo, 2f);
                // Completion is timed from the spawn, so it comes 0.5 seconds before the explosion
                // object is destroyed.
                StartCoroutine(SkillExplosionDelay(stationId,skillId));
            }, true);
        }

        /// <summary>
        /// Ends the screen-wide cast after a fixed 1.5 second wait.
        /// </summary>
        private IEnumerator SkillExplosionDelay(int stationId,int skillId) {
            yield return new WaitForSeconds(1.5f);

            OnSkillCompleteAction(stationId);
        }



        /// <summary>
        /// Ends a cast and restores the idle state. The station defaults to 0 when no argument is
        /// given.
        /// </summary>
        public void OnSkillCompleteAction(int stationID = 0) {

            // Without a view there is nothing to reset, and the flags keep their values.
            if (BattleView == null) {
                return;
            }

            // Flags, hint and SkillId are reset before the desk null check, so even the early
            // return below leaves the controller able to start a new skill.
            IsCastSkill = false;
            IsReadyCastSkill = true;
            DisableSkillHint();
            SkillId = 0;
            // A missing desk entry for the station stops the visual cleanup.
            if (BattleView.UserInDeskList[stationID] == null) {
                return;
            }

            // Clears every skill effect registered on this station's desk, then unselects gun
            // skill slot 1, re-enables the local change-gun button and fades the background back.
            BattleView.UserInDeskList[stationID].PushAllSkills();
            BattleView.SkillGroupsView.SkillUnSelected(EnumIngameSkillType.GUN_SKILL, 1);
            BattleView.UserInDeskList[MyStationID].ChangeGunButton.interactable = true;
            BattleView.BackGround.BackgroundFadeAway(false);

            // Fish locking is reset, and it resumes if the view still reports a positive lock
            // cooldown.
            if (BCBattleController.Api != null) {
                BattleView.LockFishState(false, false);
                var coolDown = BattleView.CheckLockFishCoolDown();
                if (coolDown > 0) {
                    BattleView.LockFishContinue();
                }
            }

            // SkillId is already 0 here, so the station's gun leaves the skill state.
            BattleView.UserUpdateGunSkill(stationID, SkillId);
        }

        /// <summary>
        /// Stun: a cast effect on the station's gun returns to the pool after AffectDuration. The
        /// local station also gets a screen fader, puts effect skills 101–103 on cooldown and
        /// registers the effect type until it ends.
        /// </summary>
        void EffectSkill_Stun_Start(int skillId, int stationId, bool isMine, Action onCompleteAction = null) {
            SkillItemData skillData = BCCache.Api.DataConfig.GetSkillBaseOnSkillID(skillId);
            CreateSkillGo("Skill_Stun_cast", BattleView.UserInDeskList[stationId].Gun.transform, (skillcast) => {
                StartCoroutine(BCObjectPool.Api.DelayPushSkill(skillData.AffectDuration, "Skill_Stun_cast", skillcast));
            }, true);
            if (isMine) {
                CreateSkillGo("Skill_Stun_fader", BattleView.EffectContent, (skillcast) => {
                    StartCoroutine(BCObjectPool.Api.DelayPushSkill(skillData.AffectDuration, "Skill_Stun_fader", skillcast));
                }, true);
                SetCoolDownEffectAllSkills(skillData.AffectDuration);
                // Dictionary.Add throws if skillId is still registered from an earlier cast whose
                // end coroutine has not run yet.
                GunSkillEffectDict.Add(skillId, skillData.EffectType);
            }
            // Runs for every station. For other stations the key was never added, and Remove of a
            // missing key just returns false.
            StartCoroutine(EffectSkill_Stun_End(skillId, skillData.AffectDuration));

        }

        /// <summary>
        /// Unregisters the stun effect type once its duration has passed.
        /// </summary>
        IEnumerator EffectSkill_Stun_End(int skillId, float duration) {
            yield return new WaitForSeconds(duration);
            GunSkillEffectDict.Remove(skillId);
        }

        /// <summary>
        /// Ice: the effect receives the fish present at this moment, duration and skill id. Fish
        /// added to FishManager later are not in the copy. The local station also starts the shared
        /// effect-skill cooldown.
        /// </summary>
        void EffectSkill_Ice_Start(int skillId, int stationID, bool isMine, Action onCompleteAction = null) {
            var duration = BCCache.Api.DataConfig.GetSkillBaseOnSkillID(skillId).AffectDuration;
            // The copy constructor copies entries into a new dictionary, so later adds or removes
            // in FishManager do not change this snapshot.
            _iceSkillEffectManager = new Dictionary<int, BCFish>(BCBattleController.Api.FishManager);
            if (isMine) {
                SetCoolDownEffectAllSkills(duration);
            }
            CreateSkillGo("Skill_Ice_fader", BattleView.EffectContent, (skillname) => {
                var iceSkillEffect = skillname.GetComponent<IceEffectSkillController>();
                // The completion callback is handed to the ice effect; ActiveEffectSkillResponse
                // passes none.
                iceSkillEffect.InitEffect(_iceSkillEffectManager, skillId, duration, onCompleteAction);
            }, true);
        }

        /// <summary>
        /// Speed: starts the shared cooldown, adds a bullet-speed bonus from the skill's
        /// EffectValue and removes it after AffectDuration.
        /// </summary>
        void EffectSkill_Speed_Start(int skillId, int stationID, bool isMine) {
            var duration = BCCache.Api.DataConfig.GetSkillBaseOnSkillID(skillId).AffectDuration;
            // Called only for the local station, so the cooldown always applies to the local
            // slots.
            SetCoolDownEffectAllSkills(duration);

            // The bonus is registered under the SKILL_SPEED source, and EffectSkill_Speed_End
            // removes it by the same source.
            BCConfig.Api.AddGunBulletSpeed(EnumGunSpeedSource.SKILL_SPEED, BCCache.Api.DataConfig.GetSkillBaseOnSkillID(skillId).EffectValue);
            // The cast effect is placed on the local station's gun and returned to the pool after
            // the duration.
            CreateSkillGo("Skill_Speed_cast", BattleView.UserInDeskList[MyStationID].Gun.transform, (skillcast) => {
                StartCoroutine(BCObjectPool.Api.DelayPushSkill(duration, "Skill_Speed_cast", skillcast));
            }, true);

            if (isMine) {
                CreateSkillGo("Skill_Speed_fader", BattleView.EffectContent, (skillname) => {
                    StartCoroutine(BCObjectPool.Api.DelayPushSkill(duration, "Skill_Speed_fader", skillname));
                }, true);
            }
            // The removal is timed on this component; the duration here matches the cast and fader
            // effects.
            StartCoroutine(EffectSkill_Speed_End(skillId, duration));
        }

        /// <summary>
        /// Removes the speed bonus added by EffectSkill_Speed_Start once the duration has passed.
        /// </summary>
        IEnumerator EffectSkill_Speed_End(int skillId, float duration) {
            yield return new WaitForSeconds(duration);
            BCConfig.Api.RemoveGunBulletSpeed(EnumGunSpeedSource.SKILL_SPEED);
        }

        /// <summary>
        /// Hands lock-fish over to the battle view's own locking.
        /// </summary>
        void EffectSkill_LockFish_Start() {
            BattleView.OnLockFishStart();
        }

        /// <summary>
        /// Puts the three timed effect skills (101, 102, 103) on one shared cooldown of the same
        /// length; 104 is not included. When each cooldown ends, its time-left field is reset to 0.
        /// </summary>
        private void SetCoolDownEffectAllSkills(float duration) {
            BattleView.SkillGroupsView.SetCoolDownSkill(EnumIngameSkillType.EFFECT_SKILL, 101, duration
                , () => {
                    SlowSkillEffectTimeLeft = 0;
                });
            BattleView.SkillGroupsView.SetCoolDownSkill(EnumIngameSkillType.EFFECT_SKILL, 102, duration
                , () => {
                    IceSkillEffectTimeLeft = 0;
                });
            BattleView.SkillGroupsView.SetCoolDownSkill(EnumIngameSkillType.EFFECT_SKILL, 103, duration
                , () => {
                    SpeedSkillEffectTimeLeft = 0;
                });
        }


        /// <summary>
        /// Local-station aiming effects for gun and user skills. Each case spawns a name banner
        /// (destroyed after 3 seconds) and a cast effect on the gun. Projectile skills also get a
        /// target marker, and each case shows the matching hint.
        /// </summary>
        private void InstanceSkillNotifyFx(int skillId) {
            switch (skillId) {
                // 1001 and 3 use the LASER hint, 1, 2, 4, 5, 8 and 9 the EXPLOSION hint, and 6 and
                // 7 the GLOBAL_EXPLOSION hint.
                case 1001:

                    CreateSkillGo("Skill_1_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_1_cast", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    ActiveSkillHint(EnumSkillHint.LASER);

                    break;
                case 1:
                    CreateSkillGo("Skill_2_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_2_cast", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    // The marker starts at the gun's local x and half the screen height in
                    // gun-local space; for example, a 1080-pixel-high screen gives y 540. The
                    // projectile skills later move it to desPos.
                    var skilltargetPos = new Vector3(BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform.localPosition.x, Screen.height / 2f, 0);
                    CreateSkillGo("Skill_2_target", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillTargetGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillTargetGo.name, skillTargetGo);
                        skillTargetGo.transform.localPosition = skilltargetPos;
                    }, true);

                    ActiveSkillHint(EnumSkillHint.EXPLOSION);

                    break;
                case 2:
                    CreateSkillGo("Skill_3_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_3_cast", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    var skilltargetPos3 = new Vector3(BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform.localPosition.x, Screen.height / 2f, 0);
                    CreateSkillGo("Skill_3_target", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillTargetGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillTargetGo.name, skillTargetGo);
                        skillTargetGo.transform.localPosition = skilltargetPos3;
                    }, true);

                    ActiveSkillHint(EnumSkillHint.EXPLOSION);

                    break;
                case 3:
                    CreateSkillGo("Skill_4_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_4_cast", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    ActiveSkillHint(EnumSkillHint.LASER);

                    break;
                case 4:
                    CreateSkillGo("Skill_5_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_5_cast", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    var skilltargetPos5 = new Vector3(BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform.localPosition.x, Screen.height / 2f, 0);
                    CreateSkillGo("Skill_5_target", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillTargetGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillTargetGo.name, skillTargetGo);
                        skillTargetGo.transform.localPosition = skilltargetPos5;
                    }, true);

                    ActiveSkillHint(EnumSkillHint.EXPLOSION);

                    break;
                case 5:
                    CreateSkillGo("Skill_6_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_6_cast", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    var skilltargetPos6 = new Vector3(BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform.localPosition.x, Screen.height / 2f, 0);
                    CreateSkillGo("Skill_6_target", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillTargetGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillTargetGo.name, skillTargetGo);
                        skillTargetGo.transform.localPosition = skilltargetPos6;
                    }, true);

                    ActiveSkillHint(EnumSkillHint.EXPLOSION);

                    break;


                // The screen-wide skills parent their cast effect on Gun.transform rather than
                // GunObject, matching the fire effect in ThatTinhTienSkill and XichXoaDongSkill.
                case 6:
                    CreateSkillGo("Skill_7_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_7_cast", BattleView.UserInDeskList[MyStationID].Gun.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    ActiveSkillHint(EnumSkillHint.GLOBAL_EXPLOSION);

                    break;
                case 7:
                    CreateSkillGo("Skill_8_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_8_cast", BattleView.UserInDeskList[MyStationID].Gun.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    ActiveSkillHint(EnumSkillHint.GLOBAL_EXPLOSION);

                    break;
                case 8:
                    CreateSkillGo("Skill_9_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_9_cast", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    var skilltargetPos9 = new Vector3(BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform.localPosition.x, Screen.height / 2f, 0);
                    CreateSkillGo("Skill_9_target", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillTargetGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillTargetGo.name, skillTargetGo);
                        skillTargetGo.transform.localPosition = skilltargetPos9;
                    }, true);

                    ActiveSkillHint(EnumSkillHint.EXPLOSION);

                    break;
                case 9:
                    CreateSkillGo("Skill_10_name", BattleView.EffectContent, (skillnameGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillnameGo.name, skillnameGo);
                        Destroy(skillnameGo, 3f);
                    }, true);

                    CreateSkillGo("Skill_10_cast", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillCastGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillCastGo.name, skillCastGo);
                    }, true);

                    var skilltargetPos10 = new Vector3(BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform.localPosition.x, Screen.height / 2f, 0);
                    CreateSkillGo("Skill_10_target", BattleView.UserInDeskList[MyStationID].Gun.GunObject.transform, (skillTargetGo) => {
                        BattleView.UserInDeskList[MyStationID].AddSkill(skillTargetGo.name, skillTargetGo);
                        skillTargetGo.transform.localPosition = skilltargetPos10;
                    }, true);
                    ActiveSkillHint(EnumSkillHint.EXPLOSION);
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Shows a floating quantity change over the effect skill slot whose key is shopId.
        /// </summary>
        public void EffectItemCardQuantityFloatingText(int shopId, int quantity) {
            Transform parent = this.BattleView.SkillGroupsView.ItemSkillGroups[EnumIngameSkillType.EFFECT_SKILL][shopId].transform;
            CreateSkillFloatText(quantity, parent);
        }

        /// <summary>
        /// A quantity of 0 shows nothing. A positive value calls InitText with true and a negative
        /// one with false; the text is destroyed after 2 seconds.
        /// </summary>
        public void CreateSkillFloatText(int addQuantity, Transform parent) {
            if (addQuantity != 0) {
                // Spawned inactive (false) so that the text is set up before it first shows.
                CreateSkillGo("SkillFloatingText", parent, (textEffect) => {
                    // Sets the world position to the origin, replacing the local origin that
                    // CreateSkillGo applied.
                    textEffect.transform.position = Vector3.zero;
                    var skillFloatTextController = textEffect.GetComponent<SkillFloatingTextController>();
                    if(addQuantity > 0) {
                        skillFloatTextController.InitText(true, addQuantity);
                    }
                    else if(addQuantity < 0) {
                        skillFloatTextController.InitText(false, addQuantity);
                    }
                    textEffect.SetActive(true);
                    Destroy(textEffect, 2f);
                }, false);
            }

        }

        /// <summary>
        /// Fetches a pooled skill object asynchronously and prepares it under the parent before the
        /// callback runs. The callback therefore sees it named, parented, reset and with the
        /// requested active state.
        /// </summary>
        void CreateSkillGo(string skillName, Transform parent, Action<GameObject> onCompleteAction, bool isActive = true) {
            BCObjectPool.Api.GetSkillAsync(skillName, (skillCastGo) => {
                // The name is set to the prefab key, which AddSkill, PushSkill and DelayPushSkill
                // use to find it by name.
                skillCastGo.name = skillName;
                // With false, the object's local values are kept, so the lines below set scale,
                // rotation and position relative to the parent.
                skillCastGo.transform.SetParent(parent, false);
                // The child's local scale is set to the parent's own local scale, not to one.
                skillCastGo.transform.localScale = parent.localScale;
                skillCastGo.transform.localEulerAngles = Vector3.zero;
                skillCastGo.transform.localPosition = Vector3.zero;
                // The active state is applied before the callback, which may then move or
                // reconfigure the object.
                skillCastGo.SetActive(isActive);
                if (onCompleteAction != null) {
                    onCompleteAction(skillCastGo);
                }
            });

        }

        /// <summary>
        /// Offers to buy the cards a skill needs. The skill id is used to look up the shop item,
        /// and nothing happens when there is none. A hidden item only shows a "not enough item"
        /// message; otherwise the buy view opens.
        /// </summary>
        public void ShowQuickBuySkillCardView(EnumSkillType skilltype, int skillId, int skillCardNeed) {
            ShopItemData itemData = BCCache.Api.DataConfig.FindShopSkillItemBaseOnShopID(skillId);
            if (itemData != null) {
                if (itemData.IsHidden) {
                    BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_MESSAGE_NOT_ENOUGH_ITEM", new string[] { LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + itemData.LocId) }, null));
                }
                else {
                    // The buy view gets the shortfall, the per-cast requirement and the purchase
                    // cap, and its OK action buys the chosen quantity.
                    BCViewHelper.Api.PopupNotify.Show("BuyItemView", (go) => {
                        var buyItemView = go.GetComponent<BCBuyItemView>();
                        if (buyItemView != null) {
                            buyItemView.SetSkillData(itemData, skillCardNeed, BCCache.Api.DataConfig.SkillInfos[skillId].NumberItemRequire, BCConfig.Api.M_MaxSkillCardPurchase, LanguageManager.api.GetKey("ID_GUI_BUY_ITEM_UPPER"));
                            buyItemView.OnClickOKAction = (quantity) => {
                                BCGameService.Api.BuyShopItem(itemData.Id, quantity, (response) => {
                                    var ec = Utils.Get<int>(response, "ec");
                                    var shop_id = Utils.Get<int>(response, "shop_id");
                                    // The skill entry is found by the shop_id returned in the
                                    // response.
                                    var skilldata = BCCache.Api.DataConfig.SkillInfos[shop_id];
                                    // An error is shown when "ec" is positive, but the quantity
                                    // refresh below still runs in that case.
                                    if (ec > 0) {
                                        var es = Utils.Get<string>(response, "es");
                                        BCViewHelper.Api.ShowMessageBox(es);
                                    }
                                    if (skilltype == EnumSkillType.GunSkill) {
                                        // Gun skill slot 1 shows whole casts: 10 cards with a
                                        // requirement of 3 give 10 / 3 = 3.
                                        SetCurrentItemCardQuantity(BCModel.Api.Player.Inventory.GetItem(EnumItemType.SkillItem, shop_id).Quantity / skilldata.NumberItemRequire);
                                    }
                                    else if (skilltype == EnumSkillType.EffectSkill) {
                                        // For effect skills the slot is refreshed from the
                                        // inventory with nothing added.
                                        AddEffectItemCardQuantity(itemData.ShopId, 0);
                                    }
                                });
                            };
                        }
                    }, true);
                }
            }

        }

        /// <summary>
        /// Returns how many more cards are needed, or 0 when there are enough. With a requirement
        /// of 3: no item returns 3, 1 card returns 2, and 5 cards return 0.
        /// </summary>
        public int CheckSkillCardNeed(int skillId, int itemCardRequirement) {
            ItemData item = BCModel.Api.Player.Inventory.GetItem(EnumItemType.SkillItem, skillId);
            if (item != null) {
                if (item.Quantity >= itemCardRequirement) {
                    return 0;
                }
                // Here the quantity is below the requirement, so the result is positive.
                return itemCardRequirement - item.Quantity;
            }
            // A skill that is missing from the inventory needs the full requirement.
            return itemCardRequirement;
        }

        /// <summary>
        /// Updates gun skill slot 1 only when shopId is the skill of the local station's current
        /// gun; other ids are ignored.
        /// </summary>
        public void SetItemCardQuantity(int shopId, int quantity) {
            if (BattleView.UserInDeskList[MyStationID].CurrentGunKindInfo.SkillID == shopId) {
                BattleView.SetSkillQuantity(EnumIngameSkillType.GUN_SKILL, 1, quantity);
            }
        }
        /// <summary>
        /// Sets gun skill slot 1's count directly, whatever gun is current.
        /// </summary>
        public void SetCurrentItemCardQuantity(int quantity) {
            BattleView.SetSkillQuantity(EnumIngameSkillType.GUN_SKILL, 1, quantity);
        }
        /// <summary>
        /// Shows how many casts of an effect skill the inventory covers after adding addQuantity
        /// cards. The count is found by integer division by the skill's per-cast requirement.
        /// </summary>
        private void AddEffectItemCardQuantity(int shopId, int addQuantity) {
            ItemData item = BCModel.Api.Player.Inventory.GetItem(EnumItemType.SkillItem, shopId);
            SkillItemData itemData = BCModel.Api.Player.Inventory.ListSkill.Find((x) => { return x.ShopId == shopId; });
            if (item != null) {
                int quantity = item.Quantity + addQuantity;
                // Integer division rounds down: 7 cards with a requirement of 3 show 2.
                quantity = quantity / itemData.NumberItemRequire;
                // Only shop ids 101–104 have effect slots to update; others change nothing.
                switch (shopId) {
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
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike AddEffectItemCardQuantity, this shows the raw card count plus addQuantity in gun
        /// skill slot 1, without dividing by the requirement.
        /// </summary>
        private void AddItemCardQuantity(int shopId, int addQuantity) {
            ItemData item = BCModel.Api.Player.Inventory.GetItem(global::EnumItemType.SkillItem, shopId);
            if (item != null) {
                int quantity = item.Quantity;
                quantity += addQuantity;
                BattleView.SetSkillQuantity(EnumIngameSkillType.GUN_SKILL, 1, quantity);
            }
        }

        /// <summary>
        /// Demo mode always uses desk 0 and skips the card check and the lock-fish reset. It also
        /// disables the change-gun button while the skill is aimed.
        /// </summary>
        public void ActiveDemoSkill() {
            if (IsReadyCastSkill && SkillId < 1 && DemoBattleController.Api.IsReadyDemo) {
                this.BattleView.SkillGroupsView.SkillSelected(EnumIngameSkillType.GUN_SKILL, 1);
                // The demo skill comes from desk 0's current gun, not from MyStationID.
                SkillId = BattleView.UserInDeskList[0].CurrentGunKindInfo.SkillID;
                DemoSkillAppear(SkillId);
                // The change-gun button is null-checked here, unlike in OnSkillCompleteAction.
                if (BattleView.UserInDeskList[0].ChangeGunButton != null) {
                    BattleView.UserInDeskList[0].ChangeGunButton.interactable = false;
                }
                this.BattleView.BackGround.BackgroundFadeAway(true);
            }
        }

        /// <summary>
        /// Marks the cast ready and spawns the aiming effects without changing the gun or fish
        /// locking as SkillAppear does.
        /// </summary>
        private void DemoSkillAppear(int SkillID) {
            IsReadyCastSkill = true;
            InstanceSkillNotifyFx(SkillID);
        }

        /// <summary>
        /// Builds the same fields a server result carries and plays them locally at station 0, so
        /// no request is sent. The gun sent is desk 0's group id, not its gun kind.
        /// </summary>
        public void SendDemoFireSkill(float angle, float posX, float posY) {
            var dataDemo = new Dictionary<string, object>() {
                                { "StationID", 0},
                                { "Angle", angle},
                                { "PosX", posX},
                                { "PosY", posY },
                                { "GunID", BattleView.UserInDeskList[0].CurrentGunGroupID },
                                { "SkillID", SkillId }
                            };
            // Set as SendFireSkill does, so OnSkillCompleteAction clears it in the same way.
            IsCastSkill = true;
            FireDemoSkillResponse(dataDemo);
        }

        /// <summary>
        /// Reads the same keys as FireSkillResponse but skips the "ec" check, station mapping and
        /// angle scaling.
        /// </summary>
        private void FireDemoSkillResponse(Dictionary<string, object> dataResponse) {
            var stationId = Utils.Get<int>(dataResponse, "StationID");
            float angle = Utils.Get<float>(dataResponse, "Angle");
            float posX = Utils.Get<float>(dataResponse, "PosX");
            float posY = Utils.Get<float>(dataResponse, "PosY");
            int gunID = Utils.Get<int>(dataResponse, "GunID");
            int skillId = Utils.Get<int>(dataResponse, "SkillID");

            // Station 0 counts as the local station only when MyStationID is 0; otherwise the cast
            // plays without hit reports or completion.
            FireSkill(stationId, skillId, new Vector3(posX, posY), angle, gunID);
        }
    }
}
