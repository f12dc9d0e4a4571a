/*
 * Moves one pooled path object along a single animation clip and carries one or more fish spawned
 * on its bones. An Init method runs first: it reads the clip length, starts at the server-given
 * birth time, registers with the active battle controller and loads the fish asynchronously.
 * Update then advances its own clock at the path speed until the clip length is reached. Skills,
 * fun events and pauses change speed or stop the clip while the fish stay attached. Destroy tears
 * down the fish and returns the object to the pool under the same path key, so every field is
 * reset there for the next Init.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC {
    public class BCFishPath: MonoBehaviour {
        public const string ANIMATION_NAME = "Take 001";
        /// <summary>
        /// Looked up in every Init method, which must run before Update, PlayFun or Destroy use it.
        /// </summary>
        private Animation _animation;
        /// <summary>
        /// Path clock in clip seconds, scaled by _speed, compared against _maxTime to end the path.
        /// </summary>
        private float _currentTime;
        private float _maxTime;
        /// <summary>
        /// Clip time saved when the path is paused, so Resume and SetFun(false) can restart the
        /// clip from the same point.
        /// </summary>
        private float _currentTimeAnim;
        /// <summary>
        /// Realtime stamp of the last Update. It is null until the first unpaused frame and is
        /// cleared again by Destroy.
        /// </summary>
        private float? _lastTime;
        private List<BCFish> _fishList;
        public FISH_PATH_STATE CurrentPathState;
        public PATH_KIND PathKind;
        public List<Transform> ListBone;
        public FishPathChild PathData;
        public string _pathKind;
        private bool _isPause;
        private bool _isDisapear;
        private bool _isDestroy;
        private float _speed = 1;
        private float _speedDefault;
        /// <summary>
        /// Fun names that have not yet fired on this run; each entry is consumed by PlayFun.
        /// </summary>
        private List<string> _evetList;
        private void Update() {
            // Once destroyed, the object waits in the pool, and PathData is null until the next
            // Init.
            if (this._isDestroy) {
                return;
            }
            if (this.PathData == null) {
                return;
            }
            // While paused the clock does not move, but the stamp keeps being refreshed so the
            // pause is not counted as elapsed time on resume.
            if (this._isPause) {
                this._lastTime = Time.realtimeSinceStartup;
                return;
            }
            if (!this._lastTime.HasValue) {
                this._lastTime = Time.realtimeSinceStartup;
            }
            // The clock normally advances by Time.deltaTime. The realtime gap is used only when it
            // exceeds 5 seconds. For example, with speed 2 and an 8 second gap, currentTemp is
            // _currentTime + 16, and the clip is moved to match.
            float deltatime = Time.realtimeSinceStartup - this._lastTime.Value;
            float currentTemp = this._currentTime + deltatime * this._speed;
            this._currentTime += Time.deltaTime * this._speed;
            this._lastTime = Time.realtimeSinceStartup;
            if (deltatime > 5) {
                this._currentTime = currentTemp;
                this._animation[ANIMATION_NAME].time = this._currentTime;
            }
            // Lobby paths loop from zero. Other kinds unregister from whichever controller matches
            // the game state, then recycle themselves.
            if (this._currentTime >= this._maxTime) {
                if (this.PathKind == PATH_KIND.LOBBY) {
                    this._currentTime = 0;
                    this._animation[ANIMATION_NAME].time = 0;
                    this._animation.Play(ANIMATION_NAME);
                }
                else {
                    if (BCConfig.Api.AllBattleGameState() && BCBattleController.Api != null) {
                        BCBattleController.Api.RemovePathFish(this);
                    }
                    else if (BCConfig.Api.DemoGameState() && DemoBattleController.Api != null) {
                        DemoBattleController.Api.RemovePathFish(this);
                    }

                    this.Destroy();
                }

                return;
            }
        }

        /// <summary>
        /// Starts a single-fish path. A birth time of 3 on a 20 second clip begins the fish 3
        /// clip-seconds in.
        /// </summary>
        public void InitFish(string pathKind, FishInfo fishInfo, FishPathChild pathData, bool hasFlip, bool isTopFlipView = false, int pathDirection = 1) {
            this._animation = GetComponent<Animation>();
            // Clip length in seconds at speed 1; the clock is compared against it in clip seconds,
            // so speed changes only how fast the clock reaches it.
            this._maxTime = this._animation[ANIMATION_NAME].length;
            this._currentTime = fishInfo.BirthTime;
            this._speedDefault = BCCache.Api.DataConfig.GetFishSpeed(fishInfo.FishKind);
            this._speed = this._speedDefault;
            this._animation[ANIMATION_NAME].speed = this._speedDefault;
            this._animation[ANIMATION_NAME].time = fishInfo.BirthTime;
            this._animation.Play(ANIMATION_NAME);
            this.PathData = pathData;
            // The list must exist before the early Destroy below, because Destroy iterates it.
            this._fishList = new List<BCFish>();
            this._isDestroy = false;
            this._pathKind = pathKind;
            this.AddFunEvent(pathData.FunList);
            this.CurrentPathState = FISH_PATH_STATE.SWIM;
            this.PathKind = PATH_KIND.FISH;
            // A fish born at or past the clip's end is recycled at once without registering with a
            // controller or loading a model.
            if (this._currentTime >= this._maxTime) {
                this.Destroy();
                return;
            }

            if (BCConfig.Api.AllBattleGameState() && BCBattleController.Api != null) {
                BCBattleController.Api.AddPathFish(this);
            }
            else if (BCConfig.Api.DemoGameState() && DemoBattleController.Api != null) {
                DemoBattleController.Api.AddPathFish(this);
            }

            // Only the first bone carries the fish; a prefab with no bones gets a moving path but
            // no fish.
            if (this.ListBone.Count > 0) {
                this.DrawFish(fishInfo, this.ListBone[0], this._speed, hasFlip, false, isTopFlipView, pathDirection);
            }
        }

        /// <summary>
        /// Starts a parade path where fish j rides bone j. The first fish's kind sets the speed for
        /// the whole parade.
        /// </summary>
        public void InitParadeFish(string pathKind, ParadeFishRealTimeInfo paradeFishInfo, FishPathChild pathData, bool hasFlip, bool isTopFlipView) {
            this._isDestroy = false;
            this._fishList = new List<BCFish>();
            this._animation = GetComponent<Animation>();
            this._maxTime = this._animation[ANIMATION_NAME].length;
            this._currentTime = paradeFishInfo.BirthTime;
            this._speedDefault = BCCache.Api.DataConfig.GetFishSpeed(paradeFishInfo.ListFish[0].FishKind);
            this._speed = this._speedDefault;
            this._animation[ANIMATION_NAME].speed = this._speedDefault;
            this._animation[ANIMATION_NAME].time = paradeFishInfo.BirthTime;
            this._animation.Play(ANIMATION_NAME);
            this.PathData = pathData;
            this._pathKind = pathKind;
            this.AddFunEvent(pathData.FunList);
            this.CurrentPathState = FISH_PATH_STATE.SWIM;
            this.PathKind = PATH_KIND.PARADE_FISH;
            if (this._currentTime >= this._maxTime) {
                DebugX.LogError("max time path:: " + pathKind);
                this.Destroy();
                return;
            }

            if (BCConfig.Api.AllBattleGameState() && BCBattleController.Api != null) {
                BCBattleController.Api.AddPathFish(this);
            }
            else if (BCConfig.Api.DemoGameState() && DemoBattleController.Api != null) {
                DemoBattleController.Api.AddPathFish(this);
            }

            var boneCount = this.ListBone.Count;
            // Fish beyond the bone count are dropped, and slots with FishId -1 are skipped,
            // leaving that bone empty.
            for (var j = 0; j < paradeFishInfo.ListFish.Count; j++) {
                if (j >= boneCount) {
                    break;
                }

                var fishId = paradeFishInfo.ListFish[j].FishId;
                if (fishId == -1) {
                    continue;
                }

                this.DrawFish(paradeFishInfo.ListFish[j], this.ListBone[j], this._speed, hasFlip, true, isTopFlipView);
            }
        }

        /// <summary>
        /// Starts a boss path. Unlike the other Init methods it registers only with
        /// BCBattleController, without checking the game state, so demo mode gets no registration
        /// here.
        /// </summary>
        public void InitBossFish(string pathKind, BossFishInfo bossFishInfo, FishPathChild pathData, bool hasFlip, bool isTopFlipView = false) {
            this._animation = GetComponent<Animation>();
            this._maxTime = this._animation[ANIMATION_NAME].length;
            this._currentTime = bossFishInfo.BirthTime;
            this._speedDefault = BCCache.Api.DataConfig.GetFishSpeed(bossFishInfo.FishKind);
            this._speed = this._speedDefault;
            this._animation[ANIMATION_NAME].speed = this._speedDefault;
            this._animation[ANIMATION_NAME].time = bossFishInfo.BirthTime;
            this._animation.Play(ANIMATION_NAME);
            this.CurrentPathState = FISH_PATH_STATE.SWIM;
            this.PathKind = PATH_KIND.BOSS;
            this.AddFunEvent(pathData.FunList);
            this.PathData = pathData;
            this._fishList = new List<BCFish>();
            this._isDestroy = false;
            this._pathKind = pathKind;
            if (this._currentTime >= this._maxTime) {
                this.Destroy();
                return;
            }

            if (BCBattleController.Api != null) {
                BCBattleController.Api.AddPathFish(this);
            }

            if (this.ListBone.Count > 0) {
                this.DrawBossFish(bossFishInfo, this.ListBone[0], this._speed, this.PathData.IsSpecial, hasFlip, isTopFlipView);
            }
        }

        /// <summary>
        /// Called by the animation events added in AddFunEvent. Each name plays once per run
        /// because it is removed after firing. If a name was added twice, it plays twice, since
        /// Remove drops one entry at a time.
        /// </summary>
        public void PlayFun(string funName) {
            if (this._evetList.Contains(funName)) {
                foreach (var fish in this._fishList) {
                    fish.PlayFun(funName);
                }

                this._evetList.Remove(funName);
            }
        }

        /// <summary>
        /// Sets the destroyed flag first, so Update stops and RemoveFish ignores calls for the rest
        /// of teardown. The fish are destroyed before the list is cleared. Speed, time and the
        /// pause flags are reset because the same object is handed out again by the pool.
        /// </summary>
        public void Destroy() {
            this._isDestroy = true;
            this.PathData = null;
            this._currentTimeAnim = 0;
            this._maxTime = 0;
            this.CurrentPathState = FISH_PATH_STATE.NONE;
            this.PathKind = PATH_KIND.NONE;
            foreach (var fish in this._fishList) {
                fish.Destroy();
            }

            this._fishList.Clear();
            this._lastTime = null;
            this._isDisapear = false;
            this._isPause = false;
            this._speed = 1;
            this._animation[ANIMATION_NAME].speed = this._speed;
            this._animation[ANIMATION_NAME].time = 0;
            this._animation.Stop();
            // Pushed under the key given at Init, so it must match the key the pool used to create
            // this prefab.
            BCObjectPool.Api.PushPath(this._pathKind, this.gameObject);
        }

        /// <summary>
        /// Speeds the path up to 5 and tells each fish to disappear. Repeat calls do nothing until
        /// Destroy clears the flag.
        /// </summary>
        public void Disapear() {
            if (!this._isDisapear) {
                this._isDisapear = true;
                this._speed = 5;
                this._animation[ANIMATION_NAME].speed = 5f;
                foreach (var fish in this._fishList) {
                    fish.Disappear();
                }
            }
        }

        /// <summary>
        /// Entering fun uses the same pause mechanism as Pause, but sets state FUN. Leaving it
        /// replays from the saved time even if Pause was never called.
        /// </summary>
        public void SetFun(bool hasFun) {
            if (hasFun) {
                this.CurrentPathState = FISH_PATH_STATE.FUN;
                this._isPause = true;
                this._currentTimeAnim = this._currentTime;
                this._animation.Stop();
            }
            else {
                this.CurrentPathState = FISH_PATH_STATE.SWIM;
                this._animation[ANIMATION_NAME].time = this._currentTimeAnim;
                this._animation.Play();
                this._isPause = false;
            }
        }

        /// <summary>
        /// Saves the clock and stops the clip. Update then holds the clock and keeps refreshing the
        /// realtime stamp.
        /// </summary>
        public void Pause() {
            if (!this._isPause) {
                this.CurrentPathState = FISH_PATH_STATE.SKILL;
                this._isPause = true;
                this._currentTimeAnim = this._currentTime;
                this._animation.Stop();
            }
        }

        /// <summary>
        /// Restores the clip time from the saved clock so the animation and the clock line up
        /// again.
        /// </summary>
        public void Resume() {
            if (this._isPause) {
                this.CurrentPathState = FISH_PATH_STATE.SWIM;
                this._animation[ANIMATION_NAME].time = this._currentTimeAnim;
                this._animation.Play();
                this._isPause = false;
            }
        }

        /// <summary>
        /// Changes both the clock rate and the clip rate, so the path keeps in step with its
        /// animation.
        /// </summary>
        public void SetSpeed(float speed) {
            this.CurrentPathState = FISH_PATH_STATE.SKILL;
            this._speed = speed;
            this._animation[ANIMATION_NAME].speed = speed;
        }

        /// <summary>
        /// A parade keeps its skill speed while any of its fish is still in the SKILL state. Other
        /// path kinds always return to the default speed from the fish config.
        /// </summary>
        public void ResetSpeed() {
            var isUsingSkill = false;
            if (this.PathKind == PATH_KIND.PARADE_FISH) {
                foreach (var fish in this._fishList) {
                    if (fish.CurrentState == FISH_STATE.SKILL) {
                        isUsingSkill = true;
                        break;
                    }
                }
            }

            if (!isUsingSkill) {
                this.CurrentPathState = FISH_PATH_STATE.SWIM;
                this._speed = this._speedDefault;
                this._animation[ANIMATION_NAME].speed = this._speed;
            }
        }

        /// <summary>
        /// When the last carried fish is removed, the path recycles itself. Before a fish model has
        /// finished loading, the list may simply not contain it yet.
        /// </summary>
        public void RemoveFish(BCFish bcFish) {
            if (this._isDestroy) {
                return;
            }

            if (this._fishList != null && this._fishList.Contains(bcFish)) {
                this._fishList.Remove(bcFish);
                if (this._fishList.Count == 0) {
                    this.Destroy();
                }
            }
        }

        /// <summary>
        /// Builds a fresh pending list each Init and adds one clip event per fun entry. The event
        /// fires PlayFun with the entry's AnimName at its Start time.
        /// </summary>
        private void AddFunEvent(List<FrameInfo> listFunList) {
            this._evetList = new List<string>();
            if (listFunList == null) {
                return;
            }
            foreach (var data in listFunList) {
                var m_Event = new AnimationEvent();
                m_Event.time = data.Start;
                // The name must match the PlayFun method, which Unity calls by reflection on this
                // component.
                m_Event.functionName = "PlayFun"; // 需要调用的方法名名
                m_Event.stringParameter = data.AnimName;
                this._animation[ANIMATION_NAME].clip.AddEvent(m_Event);
                this._evetList.Add(data.AnimName);
            }
        }

        /// <summary>
        /// Loads the model asynchronously, so the fish joins _fishList and the controller only when
        /// the callback runs, possibly some frames after Init.
        /// </summary>
        private void DrawFish(FishInfo fishInfo, Transform parent, float speed, bool hasFlip, bool isScaleDistance = false, bool isTopFlipView = false, int pathDirection = 1) {
            var assetpath = BCCache.Api.DataConfig.FishWiki[fishInfo.FishKind].Asset3D;
            BCObjectPool.Api.GetFishAsync(assetpath, delegate (GameObject fishGo) {
                fishGo.name = fishInfo.FishId + "";
                // SetParent with false keeps local values, so the zeroed position and rotation
                // below place the fish exactly on the bone.
                fishGo.transform.SetParent(parent, false);
                fishGo.transform.localPosition = Vector3.zero;
                fishGo.transform.localEulerAngles = Vector3.zero;
                var scale = BCCache.Api.DataConfig.GetFishScale(fishInfo.FishKind, true);
                fishGo.transform.localScale = new Vector3(scale, scale, scale);
                DebugX.Log("pathDirection " + pathDirection);
                // A flip turns the model 180 degrees about X; this replaces the zero euler angles
                // set just above.
                fishGo.transform.localRotation = Quaternion.Euler(hasFlip ? 180 : 0, 0, 0);
                fishGo.SetActive(true);
                // Pooled models may already carry the component, so it is reused when present.
                var bcNFish = fishGo.GetComponent<BCNFish>();
                if (bcNFish == null) {
                    bcNFish = fishGo.AddComponent<BCNFish>();
                }

                // The back-reference is set before Init, so the fish can reach this path through
                // it from Init onward.
                bcNFish.SetPathFish(this);
                bcNFish.Init(fishInfo, speed, isScaleDistance);
                this._fishList.Add(bcNFish);
                if (BCConfig.Api.AllBattleGameState() && BCBattleController.Api != null) {
                    BCBattleController.Api.AddFish(bcNFish);
                }
                else if (BCConfig.Api.DemoGameState() && DemoBattleController.Api != null) {
                    DemoBattleController.Api.AddFish(bcNFish);
                }

                DrawSpecialFish(fishGo, fishInfo);
            });
        }

        /// <summary>
        /// Loads the "_gold" variant of the fish's 3D asset and sets up a BCBFish the same way as
        /// DrawFish, but starts it swimming and registers it only with BCBattleController.
        /// </summary>
        private void DrawBossFish(BossFishInfo bossFishInfo, Transform parent, float speed, bool isSpecial, bool hasFlip, bool isTopFlipView = false) {
            var assetpath = BCCache.Api.DataConfig.FishWiki[bossFishInfo.FishKind].Asset3D + "_gold";
            BCObjectPool.Api.GetFishAsync(assetpath, delegate (GameObject fishGo) {
                fishGo.name = bossFishInfo.FishId + "";
                fishGo.transform.SetParent(parent, false);
                fishGo.transform.localPosition = Vector3.zero;
                var scale = BCCache.Api.DataConfig.GetFishScale(bossFishInfo.FishKind, true);
                fishGo.transform.localScale = new Vector3(scale, scale, scale);
                fishGo.transform.localRotation = Quaternion.Euler(hasFlip ? 180 : 0, 0, 0);
                fishGo.SetActive(true);
                var bcbFish = fishGo.GetComponent<BCBFish>();
                if (bcbFish == null) {
                    bcbFish = fishGo.AddComponent<BCBFish>();
                }

                bcbFish.SetPathFish(this);
                bcbFish.Init(bossFishInfo, speed, isSpecial);
                bcbFish.PlaySwim();
                this._fishList.Add(bcbFish);
                if (BCBattleController.Api != null) {
                    BCBattleController.Api.AddFish(bcbFish);
                }
            });
        }

        /// <summary>
        /// An item id other than 0 takes priority: an item bubble is attached and the group type is
        /// not checked. King fish get a crown; the other listed group types add nothing but still
        /// count as special.
        /// </summary>
        private bool DrawSpecialFish(GameObject go, FishInfo data) {
            FishWikiData foundSpecialFish = BCCache.Api.DataConfig.FishWiki[data.FishKind];
            if (data.ItemId != 0) {
                BCCache.Api.GetEffectPrefabAsync("ItemBubble", itemForFish => {
                    if (itemForFish != null) {
                        var instantiate = GameObject.Instantiate(itemForFish)
                            .GetComponent<BCSpecialFishItemView>();
                        instantiate.transform.SetParent(go.transform, false);
                        instantiate.SetData(go, data.ItemId, (EnumItemType)data.ItemType);
                    }
                });
                return true;
            }

            switch (foundSpecialFish.GroupType) {
                case EnumFishGroupType.King:
                    BCCache.Api.GetEffectPrefabAsync("Crown", crown => {
                        // Crown placement comes from the fish's animation data. If the bone path
                        // is not found, no crown is added.
                        FishAnimationData fishAnimationData =
                            BCCache.Api.DataConfig.FishAnimations[foundSpecialFish.FishAnimationId];
                        if (crown != null && fishAnimationData != null) {
                            Transform trans = go.transform.Find(fishAnimationData.CrownPath);
                            if (trans != null) {
                                crown = GameObject.Instantiate(crown);
                                crown.transform.SetParent(trans, false);
                                crown.transform.localScale = fishAnimationData.CrownScale;
                                crown.transform.localPosition = fishAnimationData.CrownPos;
                                crown.transform.localEulerAngles = fishAnimationData.CrownRotation;
                            }
                        }
                    });
                    break;
                case EnumFishGroupType.Bomb:
                    break;
                case EnumFishGroupType.BlackHole:
                    break;
                case EnumFishGroupType.Lighting:
                    break;
                case EnumFishGroupType.Wheel:
                    break;
                // A group type not listed here is reported as not special.
                default:
                    return false;
            }

            return true;
        }
    }
}
