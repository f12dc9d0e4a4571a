/*
 * Runs an offline demo battle: it spawns random fish, fires the local player's bullets on mouse or
 * touch input, and plays catch effects with a random gold reward. OnEnable publishes the instance
 * through Api, builds the collections, starts loading the bullet and net prefabs and hooks
 * UpdateResource; OnDisable removes that hook and clears everything. LoginBattle must run before
 * any shot, because the local user's station drives the gun position, the range checks and the hit
 * callbacks. Only the local player's bullets call back into OnHitFishAction, which looks fish up
 * in the registry kept by AddFish and RemoveFish.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio.BC
{
    public class DemoBattleController : MonoBehaviour
    {
        /// <summary>
        /// Last enabled instance. OnEnable sets it so other components can reach the controller
        /// without holding a reference.
        /// </summary>
        public static DemoBattleController Api;

        public BCBattleView BattleView;

        /// <summary>
        /// Set only by LoginBattle. Firing and resource updates both read its StationId, so login
        /// must come first.
        /// </summary>
        private UserInfo _mySelfInfo;
        /// <summary>
        /// Live fish keyed by FishId. AddFish fills it and RemoveFish or ClearAll empties it;
        /// OnHitFishAction reacts only to ids found here.
        /// </summary>
        private Dictionary<int, BCFish> _fishManager;
        /// <summary>
        /// Fish paths, kept without duplicates so that ClearAll destroys each one once when the
        /// demo is disabled.
        /// </summary>
        private List<BCFishPath> _pathManager;
        /// <summary>
        /// Bullets fired by UserFire, kept without duplicates and destroyed by ClearAll.
        /// </summary>
        private List<BCBullet> _bulletManager;

        public bool IsUserLeft;
        public bool IsReadyCastSkill;
        public bool IsReadyDemo;

        public int SkillId;
        /// <summary>
        /// Next demo fish id. It starts at 1 on enable, so every spawned fish passes the fishId
        /// &gt; 0 check in OnHitFishAction.
        /// </summary>
        public int FishCount;

        /// <summary>
        /// Realtime stamp of the last accepted press, compared with M_BulletDelay in Update.
        /// </summary>
        private float _timeLastShot;

        private void OnEnable()
        {
            Api = this;
            _timeLastShot = 0.0f;
            SkillId = 0;
            FishCount = 1;

            BattleView = GetComponent<BCBattleView>();
            _pathManager = new List<BCFishPath>();
            _fishManager = new Dictionary<int, BCFish>();
            _bulletManager = new List<BCBullet>();

            // The collections exist before prefab loading starts and before any callback can reach
            // this controller.
            StartLoadResource();

            // While the demo is enabled, resource updates from the game controller go to
            // UpdateResource; OnDisable sets the hook back to null.
            BCGameController.Api.OnUpdateDemoResources = UpdateResource;
            ReadyBattleDemo(true);
        }

        private void OnDisable()
        {
            BCGameController.Api.OnUpdateDemoResources = null;

            ClearAll();

            // Returns the game to lobby state and reports skill completion with id 0 after the
            // battle objects are cleared.
            BCConfig.Api.GameState = GAME_STATE.LOBBY;
            SkillController.Api.OnSkillCompleteAction(0);
        }

        private void Update()
        {
            // local user left table => ignore
            if (IsUserLeft)
            {
                return;
            }
            // A press over a UI element is ignored, so buttons laid over the table do not also
            // fire.
            var isPointer = CheckPointer();
            var bulletDelay = BCConfig.Api.M_BulletDelay;
            if (IsReadyDemo && SkillController.Api.IsReadyCastSkill && !isPointer)
            {
                if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0))
                {
                    // With a delay of 0.2 s and the last shot at 10.0, a press at 10.15 is ignored
                    // and one at 10.2 fires. Holding the button repeats shots at that rate.
                    if (Time.realtimeSinceStartup - _timeLastShot >= bulletDelay) // no shot until delay
                    {
                        // The stamp is updated before UserFire checks the range, so an angle that
                        // gets rejected still starts a new delay.
                        _timeLastShot = Time.realtimeSinceStartup;
                        var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                        var gunPos = BattleView.GetGunPosition(_mySelfInfo.StationId);
                        var dir = (mousePos - gunPos).normalized;
                        // Atan2 gives degrees from -180 to 180, where 0 points right of the gun
                        // and 90 straight up. A target directly above the gun gives 90.
                        var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                        
                        // A selected skill that is not yet casting takes the press instead of a
                        // normal bullet.
                        if (SkillController.Api.SkillId > 0 && !SkillController.Api.IsCastSkill)
                        {
                            SkillController.Api.SendDemoFireSkill(angle, mousePos.x, mousePos.y);
                        }
                        else
                        {
                            UserFire(angle);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Besides setting the demo flag, this marks the skill controller ready whatever the value
        /// of isOn.
        /// </summary>
        public void ReadyBattleDemo(bool isOn)
        {
            IsReadyDemo = isOn;
            SkillController.Api.IsReadyCastSkill = true;
        }

        /// <summary>
        /// Changes only the fields present in the response and touches a label only when its value
        /// differs. The keys are matched exactly as written.
        /// </summary>
        public void UpdateResource(Dictionary<string, object> dataResponse)
        {
            if(dataResponse.ContainsKey("gem"))
            {
                var newGem = Utils.Get<long>(dataResponse, "gem");
                if(newGem != _mySelfInfo.Gem)
                {
                    _mySelfInfo.Gem = newGem;
                    BattleView.UserInDeskList[_mySelfInfo.StationId].GemText.text = Utils.ToMoneyFormat(newGem);
                }
            }
            
            if(dataResponse.ContainsKey("Gold"))
            {
                var newGold = Utils.Get<long>(dataResponse, "Gold");
                if(newGold != _mySelfInfo.Gold)
                {
                    _mySelfInfo.Gold = newGold;
                    BattleView.UserInDeskList[_mySelfInfo.StationId].GoldText.text = Utils.ToMoneyFormat(newGold);
                }
            }
        }

        public void ActiveSkill()
        {
            if (SkillController.Api != null)
            {
                SkillController.Api.ActiveDemoSkill();
            }
        }

        /// <summary>
        /// Treats every listed fish as caught by the local player, passing a fixed multiple of 10
        /// and gun 1 to OnHitFishAction.
        /// </summary>
        public void SendSkillCatchFish(int skillId, int bulletId, List<int> listFish)
        {
            foreach (var fishId in listFish)
            {
                OnHitFishAction(fishId, 10, 1);
            }
        }

        /// <summary>
        /// Parses the same response twice, once as station view data and once as the local user. It
        /// then resets the shot timer, so the first shot also waits one bullet delay.
        /// </summary>
        public void LoginBattle(Dictionary<string, object> dataResponse)
        {
            var stationInfo = new UserInDeskInfo().Parse(dataResponse);
            _mySelfInfo = new UserInfo().Parse(dataResponse);
            BattleView.MySelf(stationInfo);
            IsUserLeft = false;
            _timeLastShot = Time.realtimeSinceStartup;
            BCViewHelper.Api.HideLoading();
        }

        /// <summary>
        /// The prefabs arrive asynchronously; each pool is initialised only when its own callback
        /// runs.
        /// </summary>
        public void StartLoadResource()
        {
            #region Battle Resources

            //bullets
            BCCache.Api.GetBulletPrefabAsync("bul_1", (prefab) =>
            {
                BCObjectPool.Api.InitBullet(prefab);
            }); //bullet

            //net
            BCCache.Api.GetNetPrefabAsync("web_1", (prefab) =>
            {
                BCObjectPool.Api.InitNet(prefab);
            }); // net

            #endregion
        }

        /// <summary>
        /// Fires only when CheckMaxRangeGun accepts the angle for the local station. The gun view
        /// turns before the bullet is created, and the bullet is marked as the player's own and
        /// tracked for cleanup.
        /// </summary>
        private void UserFire(float angle)
        {
            var bulletMultiple = BattleView.GetBulletMultipleFromStationID(_mySelfInfo.StationId); // dem - so gia tri dan
            var gunData = BattleView.GetGunKindFromStationID(_mySelfInfo.StationId); // game data - chi so dan
            if (CheckMaxRangeGun(angle, _mySelfInfo.StationId))
            {
                BattleView.UserShot(_mySelfInfo.StationId, angle);
                var bcBullet = InstanceFire(_mySelfInfo.StationId, angle, bulletMultiple.Money, gunData.ID);
                bcBullet.IsMine = true;
                AddBullet(bcBullet);
            }
        }

        public void AddBullet(BCBullet bcBullet)
        {
            if (!_bulletManager.Contains(bcBullet))
            {
                _bulletManager.Add(bcBullet);
            }
        }

        /// <summary>
        /// Takes a pooled bullet for the station, places it at the station's bullet spawn point
        /// inside BulletContent and wires its callbacks before Init.
        /// </summary>
        private BCBullet InstanceFire(int stationId, float angle, int bulletMultiple, int gunID)
        {
            var bulletPosition = BattleView.GetBulletPosition(stationId);
            var bulletGo = BCObjectPool.Api.GetBullet(stationId);
            bulletGo.transform.SetParent(BattleView.BulletContent, false);
            bulletGo.transform.localScale = Vector3.one;
            bulletGo.transform.position = bulletPosition;
            bulletGo.SetActive(true);

            var bcBullet = bulletGo.GetComponent<BCBullet>();
            bcBullet.Angle = angle;
            bcBullet.BulletMultiple = bulletMultiple;

            bcBullet.OnHitFishEffectAction = OnHitFishEffectAction;
            // Only the local station's bullets get the catch callback; bullets from other stations
            // still show the net effect.
            if (stationId == _mySelfInfo.StationId)
            {
                bcBullet.OnHitFishAction = OnHitFishAction;
            }
            bcBullet.Init(stationId, gunID);

            BCSound.Api.PlaySound("gun_shot");

            return bcBullet;
        }

        /// <summary>
        /// Stations above 1 and stations 0 and 1 each accept their own pair of angle windows. With
        /// MaxAngleGun 190 and MinAngleGun 10, stations above 1 accept (-180, 10) and (170, 180),
        /// and stations 0 and 1 accept [-10, 180] and [-180, -170]. An angle of 45 therefore passes
        /// only for stations 0 and 1.
        /// </summary>
        private bool CheckMaxRangeGun(float angle, int stationId)
        {
            if (((angle > -(BCConfig.Api.MaxAngleGun - BCConfig.Api.MinAngleGun) && angle < BCConfig.Api.MinAngleGun) ||
                 (angle > (BCConfig.Api.MaxAngleGun - 2 * BCConfig.Api.MinAngleGun) && angle < BCConfig.Api.MaxAngleGun - BCConfig.Api.MinAngleGun)) && stationId > 1)
            {
                return true;
            }
            else if (((angle >= -BCConfig.Api.MinAngleGun && angle <= BCConfig.Api.MaxAngleGun - BCConfig.Api.MinAngleGun) ||
                      (angle >= -(BCConfig.Api.MaxAngleGun - BCConfig.Api.MinAngleGun) && angle <= -(BCConfig.Api.MaxAngleGun - 2 * BCConfig.Api.MinAngleGun))) && stationId <= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows a pooled net at the hit point with z flattened to 0. It is moved to the end of
        /// NetContent so it draws above earlier nets.
        /// </summary>
        private void OnHitFishEffectAction(int stationID, Vector3 pos)
        {
            var netGo = BCObjectPool.Api.GetNet(stationID);
            netGo.transform.SetParent(BattleView.NetContent, false);
            netGo.transform.position = new Vector3(pos.x, pos.y); // effect local position
            netGo.transform.localScale = Vector3.one; // effect local position
            netGo.SetActive(true);
            netGo.transform.SetAsLastSibling();
            var bulletHitFx = netGo.GetComponent<BCBulletHitFx>();
            bulletHitFx.Init(stationID);
        }

        /// <summary>
        /// Ignores ids that are zero, unknown or point to a destroyed fish. Otherwise it plays the
        /// catch effect with a random gold reward from 50 to 2499 and starts the fish's death.
        /// </summary>
        private void OnHitFishAction(int fishId, int bulletMultiple, int gunID)
        {
            int stationId = _mySelfInfo.StationId;
            int gold = UnityEngine.Random.Range(50, 2500);
            if (fishId > 0 && _fishManager.ContainsKey(fishId) && _fishManager[fishId] != null)
            {
                var bcFish = _fishManager[fishId];
                InstanceFishFx(stationId, gold, bcFish);
                bcFish.PlayDie();
            }
        }

        /// <summary>
        /// Picks the effect prefab by fish size; every effect flies from the fish toward the local
        /// gun, and only SMALL also gets the fish's own gold effect. The fish position is read
        /// inside the callback, when the pooled effect arrives. Sizes without a case show nothing.
        /// </summary>
        private void InstanceFishFx(int stationId, long goldReward, BCFish fish)
        {
            var gunPos = BattleView.GetGunPosition(stationId);
            var avatarPos = BattleView.GetPlayerAvatarPosition(stationId);
            switch (fish.FishSize) 
            {
                case FISH_SIZE.SMALL:
                    BCObjectPool.Api.GetEffectAsync("SmallFishFX", (smallEffectGo) =>
                    {
                        smallEffectGo.transform.SetParent(BattleView.EffectContent, false);
                        smallEffectGo.SetActive(true);
                        var smallFishFx = smallEffectGo.GetComponent<BCSmallFishFX>();
                        smallFishFx.Init(fish.FishGoldEffect, goldReward, fish.transform.position, gunPos);
                    });
                    break;

                case FISH_SIZE.MEDIUM:
                    BCObjectPool.Api.GetEffectAsync("MediumFishFX", (mediumEffectGo) =>
                    {
                        mediumEffectGo.transform.SetParent(BattleView.EffectContent, false);
                        mediumEffectGo.SetActive(true);
                        var mediumFishFx = mediumEffectGo.GetComponent<BCMediumFishFX>();
                        mediumFishFx.Init(goldReward, fish.transform.position, gunPos);
                    });
                    break;

                case FISH_SIZE.BIG:
                    BCObjectPool.Api.GetEffectAsync("BigFishFX", (bigEffectGo) =>
                    {
                        bigEffectGo.transform.SetParent(BattleView.EffectContent, false);
                        bigEffectGo.SetActive(true);
                        var bigFishFx = bigEffectGo.GetComponent<BCBigFishFX>();
                        bigFishFx.Init(goldReward, fish.transform.position, gunPos);
                    });
                    break;

                case FISH_SIZE.GOLD:
                    BCObjectPool.Api.GetEffectAsync("GoldFishFX", (goldEffectGo) =>
                    {
                        goldEffectGo.transform.SetParent(BattleView.EffectContent, false);
                        goldEffectGo.SetActive(true);
                        var goldFishFx = goldEffectGo.GetComponent<BCGoldFishFX>();
                        goldFishFx.Init(goldReward, fish.transform.position, gunPos);
                    });
                    break;

                case FISH_SIZE.BOSS:
                    BCObjectPool.Api.GetEffectAsync("BossFishFX", (goldEffectGo) =>
                    {
                        goldEffectGo.transform.SetParent(BattleView.EffectContent, false);
                        goldEffectGo.SetActive(true);
                        var bossFishFx = goldEffectGo.GetComponent<BCBossFishFX>();
                        bossFishFx.Init(goldReward, fish.transform.position, gunPos);
                    });
                    break;

                default:
                    break;
            }
        }

        #region Fishes

        /// <summary>
        /// Duplicates are skipped, so ClearAll destroys each path once.
        /// </summary>
        public void AddPathFish(BCFishPath bcPath)
        {
            if (!_pathManager.Contains(bcPath))
            {
                _pathManager.Add(bcPath);
            }
        }

        public void RemovePathFish(BCFishPath bcPath)
        {
            _pathManager.Remove(bcPath);
        }

        /// <summary>
        /// Does nothing for a FishId that is not registered.
        /// </summary>
        public void RemoveFish(BCFish bcFish)
        {
            if (_fishManager.ContainsKey(bcFish.FishId))
            {
                _fishManager.Remove(bcFish.FishId);
            }
        }

        /// <summary>
        /// Builds a random demo fish in the same dictionary form that FishInfo.Parse reads. X is
        /// one of the two configured edges with even odds, Y and Z are random within range, and
        /// kind and path are drawn between the configured lists' minimum and maximum. Each call
        /// uses up one FishCount id.
        /// </summary>
        public void SpawnFishDemo()
        {
            var posZ = UnityEngine.Random.Range(BCConfig.Api.M_SkinDemoData.MinZ, BCConfig.Api.M_SkinDemoData.MaxZ);
            int posX;
            var rand = UnityEngine.Random.value;
            if (rand < 0.5)
            {
                posX = BCConfig.Api.M_SkinDemoData.MinX;
            }
            else
            {
                posX = BCConfig.Api.M_SkinDemoData.MaxX;
            }
            var posY = UnityEngine.Random.Range(BCConfig.Api.M_SkinDemoData.MinY, BCConfig.Api.M_SkinDemoData.MaxY);

            var fishKind = UnityEngine.Random.Range(BCConfig.Api.M_SkinDemoData.FishKinds.Min(), BCConfig.Api.M_SkinDemoData.FishKinds.Max());
            var pathKind = UnityEngine.Random.Range(BCConfig.Api.M_SkinDemoData.FishPaths.Min(), BCConfig.Api.M_SkinDemoData.FishPaths.Max());
            var data = new Dictionary<string, object>
                {
                    { "FishID", FishCount++ },
                    { "PosZ", posZ },
                    { "PathKind", pathKind},
                    { "PosX", posX},
                    { "PosY", posY},
                    { "FishKind", fishKind},
                    { "ItemID", 0 },
                };
            InstanceFish(new FishInfo().Parse(data));
        }

        /// <summary>
        /// pathDirection flips with the side the fish starts on. A fish left of the middle on a
        /// left path gets -1, and the same path starting right of the middle gets 1.
        /// </summary>
        private void InstanceFish(FishInfo fishInfo, int fishDemoID = 0)
        {
            string pathKind = fishInfo.PathKind + "";
            FishPathChild fishPathKind = BCConfig.Api.M_FishPathData.GetFishPathFromKind(pathKind);
            Vector3 scale = Vector3.one * BCConfig.Api.M_ScalePath;
            var pathDirection = fishInfo.Pos.x < ScreenSize.MiddleWidth ? (fishPathKind.IsLeft ? -1 : 1) : (fishPathKind.IsLeft ? 1 : -1);


            // A positive fishDemoID only replaces a missing id of 0.
            if (fishDemoID > 0 && fishInfo.FishId == 0)
            {
                fishInfo.FishId = fishDemoID;
            }

            // The path object arrives from the pool asynchronously; scale, kind and direction are
            // computed beforehand and captured by the callback.
            BCObjectPool.Api.GetPathAsync(fishInfo.PathKind + "", (pathGo) =>
            {
                // append in to container
                pathGo.transform.SetParent(BattleView.FishContent, false);
                pathGo.transform.localScale = scale;
                pathGo.transform.localPosition = fishInfo.Pos;
                pathGo.transform.localEulerAngles = Vector3.zero;
                pathGo.SetActive(true);

                var bcFishPath = pathGo.GetComponent<BCFishPath>();
                bcFishPath.InitFish(pathKind, fishInfo, fishPathKind, false, false, pathDirection);
            });
        }

        #endregion

        #region Get/Set components

        /// <summary>
        /// Null fish and duplicate ids are ignored, so the first fish registered under an id stays.
        /// </summary>
        public void AddFish(BCFish bcFish)
        {
            if (bcFish != null && !_fishManager.ContainsKey(bcFish.FishId))
            {
                _fishManager.Add(bcFish.FishId, bcFish);
            }
        }

        public void RemoveBullet(BCBullet bcBullet)
        {
            _bulletManager.Remove(bcBullet);
        }

        /// <summary>
        /// Looks up the skill tied to the gun group and shows its icon in the gun skill group.
        /// </summary>
        public void ChangeSkillGroupIcon(int gunGroupID)
        {
            SkillId = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunGroupID).SkillID;
            BattleView.SkillGroupsView.SetSkillIcon(EnumIngameSkillType.GUN_SKILL, 1, SkillId);
        }

        /// <summary>
        /// Places the effect at the station's gun and destroys it after delaytime seconds; with the
        /// default of 0 it goes at the end of the frame.
        /// </summary>
        public void InstanceChangeGunFX(string fxName, int stationID, float delaytime = 0.0f)
        {
            BCObjectPool.Api.GetEffectAsync(fxName, (effect) =>
            {
                effect.transform.SetParent(BattleView.EffectContent);
                effect.transform.position = BattleView.UserInDeskList[stationID].Gun.GunObject.transform.position;
                effect.SetActive(true);
                Destroy(effect, delaytime);
            }); 
        }

        #endregion

        #region Utilities

        /// <summary>
        /// On touch devices this checks the first touch's finger; otherwise it checks the mouse
        /// pointer.
        /// </summary>
        private bool CheckPointer()
        {
            if (Input.touchSupported && Input.touchCount > 0)
                return EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId);
            else
                return EventSystem.current.IsPointerOverGameObject();
        }

        /// <summary>
        /// Destroys the tracked bullets and paths first. It then clears every container's children,
        /// so untracked nets and effects go too, resets the fish lock view and empties the
        /// collections.
        /// </summary>
        private void ClearAll()
        {
            foreach (var bullet in _bulletManager)
            {
                if (bullet != null) bullet.Destroy();
            }

            foreach (var path in _pathManager)
            {
                if (path != null) path.Destroy();
            }

            Utils.ClearAllChild(BattleView.BulletContent);
            Utils.ClearAllChild(BattleView.EffectContent);
            Utils.ClearAllChild(BattleView.NetContent);
            Utils.ClearAllChild(BattleView.FishContent);
            BattleView.LockFishState(false, false);
            BattleView.UpdateUnLockFish();
            _bulletManager.Clear();
            _fishManager.Clear();
            _pathManager.Clear();
        }

        #endregion
    }
}
