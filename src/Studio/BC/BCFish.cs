/*
 * Runs one fish on the battlefield. Init readies a pooled object with its kind, collider, animator
 * speed and asset name; Update and the Play methods then move it through the shared FISH_STATE
 * values for swim, hit, fun, skill and die. Skill effects such as ice are kept in _effects, loaded
 * from the object pool and removed when their duration ends. Destroy detaches the fish from the
 * battle controller and its path and returns it to the pool under the asset name Init chose, so
 * Init must run again before reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FishState = Studio.BC.FISH_STATE;

namespace Studio.BC {
    public class BCFish : MonoBehaviour {
        // BCFish.FISH_STATE.X reads the shared FISH_STATE values (the form BCBFish uses)
        public static class FISH_STATE {
            public const FishState DIE = FishState.DIE;
        }

        public const string SWIM_STATE = "swim";
        public const string DEAD_STATE = "dead";
        private const float HIT_TIME = 0.2f;

        public int FishId { get; set; }
        public int FishKind { get; set; }
        public bool IsBoss { get; set; }
        public bool HasItem { get; set; }
        public float Speed { get; private set; }
        public bool IsPause { get; private set; }
        public FishState CurrentState { get; set; }
        public FISH_SIZE FishSize { get; private set; }
        public int FishGoldEffect { get; private set; }
        public Animator AnimatorFish { get; private set; }

        /// <summary>
        /// Set by SetPathFish, paused and resumed by the ice effect, and cleared by Destroy.
        /// </summary>
        private BCFishPath _pathFish;
        private BoxCollider _collider;
        private string _assetName;
        private int _assetKind;
        private float _hitTime;
        private float _stateTime;
        /// <summary>
        /// Guards Destroy against running twice; Init resets it for pooled reuse.
        /// </summary>
        private bool _isDestroy;
        /// <summary>
        /// One entry per effect type; a null value means that effect's object is still loading.
        /// </summary>
        private readonly Dictionary<SKILL_EFFECT_TYPE, GameObject> _effects = new Dictionary<SKILL_EFFECT_TYPE, GameObject>();

        /// <summary>
        /// Resets per-use state, because a pooled fish keeps the values of its previous life.
        /// </summary>
        public virtual void Init(int fishKind, float speed, bool isScaleDistance) {
            this.FishKind = fishKind;
            this.Speed = speed;
            this.IsPause = false;
            this._isDestroy = false;
            this._hitTime = 0;
            this._effects.Clear();
            var wiki = BCCache.Api.DataConfig.FishWiki.ContainsKey(fishKind) ? BCCache.Api.DataConfig.FishWiki[fishKind] : null;
            // IsBoss is read here, so it must be set before Init. A boss uses the "_gold" variant,
            // and this same name is the pool key in Destroy. Without a wiki entry the object's
            // name is used.
            this._assetName = wiki == null ? this.name : wiki.Asset3D + (this.IsBoss ? "_gold" : string.Empty);
            // This numeric asset kind keys all M_FishData lookups; it is 0 when there is no wiki
            // entry.
            this._assetKind = wiki == null ? 0 : Utils.ToInt(wiki.Asset3D);
            var fishData = BCConfig.Api.M_FishData;
            this.FishSize = fishData != null ? fishData.GetFishSize(this._assetKind) : FISH_SIZE.SMALL;
            this.FishGoldEffect = fishData != null ? fishData.GetFishGold(this._assetKind) : 0;

            this.gameObject.tag = "Fish";
            this.gameObject.layer = LayerMask.NameToLayer("Fish");
            this._collider = GetComponent<BoxCollider>();
            if (this._collider == null) {
                this._collider = this.gameObject.AddComponent<BoxCollider>();
            }
            this._collider.isTrigger = true;
            this._collider.enabled = true;
            // The collider size comes from the fish data when it is nonzero. Otherwise it comes
            // from the wiki's 2D size with M_WaterDeep as depth, and failing both the collider
            // keeps its existing size.
            var colSize = fishData != null ? fishData.GetColSize(this._assetKind) : Vector3.zero;
            if (colSize != Vector3.zero) {
                this._collider.size = colSize;
                this._collider.center = fishData.GetColCenter(this._assetKind);
            }
            else if (wiki != null && wiki.Size != Vector2.zero) {
                this._collider.size = new Vector3(wiki.Size.x, wiki.Size.y, BCConfig.Api.M_WaterDeep);
            }

            this.AnimatorFish = GetComponentInChildren<Animator>();
            if (this.AnimatorFish != null) {
                this.AnimatorFish.speed = speed;
            }
            // The state is set to NONE first so PlaySwim is not blocked by a DIE state left from
            // the previous use.
            this.CurrentState = FishState.NONE;
            this.PlaySwim();
        }

        protected virtual void Update() {
            // Hit runs every frame so that a HIT state ends after HIT_TIME.
            this.Hit();
            // DIE and FUN are timed by _stateTime. When it runs out, a dying fish is destroyed and
            // a fish playing a fun animation swims again.
            if (this.CurrentState == FishState.DIE || this.CurrentState == FishState.FUN) {
                this._stateTime -= Time.deltaTime;
                if (this._stateTime <= 0) {
                    if (this.CurrentState == FishState.DIE) {
                        this.Destroy();
                    }
                    else {
                        this.PlaySwim();
                    }
                }
            }
        }

        protected void Hit() {
            if (this.CurrentState == FishState.HIT) {
                this._hitTime -= Time.deltaTime;
                if (this._hitTime <= 0) {
                    // After 0.2 seconds HIT returns to SWIM.
                    this.CurrentState = FishState.SWIM;
                }
            }
        }

        public void PlayBulletHit() {
            // Only a swimming or already hit fish reacts; a second hit restarts the 0.2-second
            // timer.
            if (this.CurrentState == FishState.SWIM || this.CurrentState == FishState.HIT) {
                this.CurrentState = FishState.HIT;
                this._hitTime = HIT_TIME;
            }
        }

        public virtual void PlaySwim() {
            if (this.CurrentState == FishState.DIE) {
                return;
            }
            // A fish with active effects goes to SKILL instead of SWIM.
            this.CurrentState = this._effects.Count > 0 ? FishState.SKILL : FishState.SWIM;
            if (this.AnimatorFish != null) {
                this.AnimatorFish.Play(SWIM_STATE);
            }
        }

        public virtual void PlayFun(string stateName) {
            // Fun animations start only from SWIM, so they never replace a hit, skill or death
            // state.
            if (this.CurrentState != FishState.SWIM) {
                return;
            }
            this.CurrentState = FishState.FUN;
            this._stateTime = this.GetTimeAnimation(stateName);
            if (this.AnimatorFish != null) {
                this.AnimatorFish.Play(stateName);
            }
        }

        public virtual void PlayDie() {
            if (this.CurrentState == FishState.DIE) {
                return;
            }
            // Effects are removed before the death animation plays, which also unpauses a frozen
            // path and animator. The collider is disabled so the dead fish takes no more hits.
            this.RemoveAllEffects();
            this.CurrentState = FishState.DIE;
            this._stateTime = this.GetTimeAnimation(DEAD_STATE);
            if (this._collider != null) {
                this._collider.enabled = false;
            }
            if (this.AnimatorFish != null) {
                this.AnimatorFish.Play(DEAD_STATE);
            }
        }

        public void Disappear() {
            // A dying fish keeps DIE so that its death timer still finishes.
            if (this.CurrentState != FishState.DIE) {
                this.CurrentState = FishState.DISAPEAR;
            }
        }

        public void TopFlip(bool isFlip) {
            var scale = this.transform.localScale;
            // Taking Abs before applying the sign makes repeated calls give the same result.
            // Example: y = -2 with isFlip false gives 2.
            scale.y = Mathf.Abs(scale.y) * (isFlip ? -1 : 1);
            this.transform.localScale = scale;
        }

        public virtual void Destroy() {
            if (this._isDestroy) {
                return;
            }
            this._isDestroy = true;
            this.RemoveAllEffects();
            // Stops the effect timers started by AddFishEffect.
            this.StopAllCoroutines();
            this.CurrentState = FishState.NONE;
            // Which controller drops the fish depends on the current game state. In neither state,
            // the fish is only unlinked from its path and pooled.
            if (BCConfig.Api.AllBattleGameState() && BCBattleController.Api != null) {
                BCBattleController.Api.RemoveFish(this);
            }
            else if (BCConfig.Api.DemoGameState() && DemoBattleController.Api != null) {
                DemoBattleController.Api.RemoveFish(this);
            }
            var path = this._pathFish;
            // The field is cleared before the path is told, so GetPathFish already returns null
            // during that call.
            this._pathFish = null;
            if (path != null) {
                path.RemoveFish(this);
            }
            BCObjectPool.Api.PushFish(this._assetName, this.gameObject);
        }

        public void SetPathFish(BCFishPath pathFish) {
            this._pathFish = pathFish;
        }

        public BCFishPath GetPathFish() {
            return this._pathFish;
        }

        public List<BCFish> GetChildKingFish() {
            // GetComponentsInChildren includes this fish itself, so it is removed to leave only
            // the nested fish.
            var children = new List<BCFish>(GetComponentsInChildren<BCFish>());
            children.Remove(this);
            return children;
        }

        public List<Vector2> GetRect() {
            // Before Init sets the collider, the rect is just the fish's position.
            if (this._collider == null) {
                return new List<Vector2> { this.transform.position };
            }
            var bounds = this._collider.bounds;
            // These are the corners of the collider's world bounds in the XY plane, ordered
            // bottom-left, top-left, top-right, bottom-right.
            return new List<Vector2> {
                new Vector2(bounds.min.x, bounds.min.y), new Vector2(bounds.min.x, bounds.max.y),
                new Vector2(bounds.max.x, bounds.max.y), new Vector2(bounds.max.x, bounds.min.y)
            };
        }

        public void AddFishEffect(SkillItemData skillData, Action<GameObject> onEffectAdded) {
            var type = skillData.EffectType;
            if (this.CurrentState == FishState.DIE || this._effects.ContainsKey(type)) {
                return;
            }
            // A null placeholder reserves the type at once, so a second call for the same type
            // returns before the asynchronous load finishes.
            this._effects.Add(type, null);
            // Ice freezes the fish by setting the animation speed to 0 and pausing its path.
            if (type == SKILL_EFFECT_TYPE.ICE) {
                this.IsPause = true;
                if (this.AnimatorFish != null) {
                    this.AnimatorFish.speed = 0;
                }
                if (this._pathFish != null) {
                    this._pathFish.Pause();
                }
            }
            this.CurrentState = FishState.SKILL;
            var typeName = type.ToString();
            // The pool name is built from the enum name; for example, ICE gives "Skill_Ice_fish".
            var effectName = "Skill_" + typeName[0] + typeName.Substring(1).ToLower() + "_fish";
            BCObjectPool.Api.GetSkillAsync(effectName, effectGo => {
                // If the effect was removed or already filled while loading, the loaded object
                // goes straight back to the pool.
                if (!this._effects.ContainsKey(type) || this._effects[type] != null) {
                    BCObjectPool.Api.PushSkill(effectName, effectGo);
                    return;
                }
                // Naming the object effectName lets RemoveFishEffect push it back under the same
                // pool name.
                effectGo.name = effectName;
                effectGo.transform.SetParent(this.transform, false);
                var fishData = BCConfig.Api.M_FishData;
                if (fishData != null) {
                    var stats = type == SKILL_EFFECT_TYPE.ICE ? fishData.GetFreezeStats(this._assetKind) : fishData.GetSlowStats(this._assetKind);
                    effectGo.transform.localPosition = stats.Pos;
                    // A zero scale in the stats is treated as unit scale.
                    effectGo.transform.localScale = stats.Scale == Vector3.zero ? Vector3.one : stats.Scale;
                }
                effectGo.SetActive(true);
                this._effects[type] = effectGo;
                if (onEffectAdded != null) {
                    onEffectAdded(effectGo);
                }
            });
            // Without a positive duration, the effect stays until RemoveFishEffect or the fish's
            // death removes it.
            if (skillData.AffectDuration > 0) {
                StartCoroutine(RemoveFishEffectLater(type, skillData.AffectDuration));
            }
        }

        public void RemoveFishEffect(SKILL_EFFECT_TYPE type) {
            if (!this._effects.ContainsKey(type)) {
                return;
            }
            var effectGo = this._effects[type];
            // The entry is removed before pooling, so a load callback still running for this type
            // pools its object instead of attaching it.
            this._effects.Remove(type);
            if (effectGo != null) {
                BCObjectPool.Api.PushSkill(effectGo.name, effectGo);
            }
            if (type == SKILL_EFFECT_TYPE.ICE) {
                this.IsPause = false;
                if (this.AnimatorFish != null) {
                    // Restores the speed Init stored.
                    this.AnimatorFish.speed = this.Speed;
                }
                if (this._pathFish != null) {
                    this._pathFish.Resume();
                }
            }
            // Only a fish in SKILL with no effects left goes back to SWIM; hit, fun and dying
            // states are left alone.
            if (this.CurrentState == FishState.SKILL && this._effects.Count == 0) {
                this.CurrentState = FishState.SWIM;
            }
        }

        protected float GetTimeAnimation(string stateName) {
            var fishData = BCConfig.Api.M_FishData;
            if (fishData != null) {
                var frames = fishData.GetFishDataFromKind(this._assetKind);
                // The duration comes from the fish data's frame range for that state. It falls
                // back to 1 second when there is no data or the distance is not positive.
                if (frames.ContainsKey(stateName) && frames[stateName].GetDistance() > 0) {
                    return frames[stateName].GetDistance();
                }
            }
            return 1f;
        }

        private IEnumerator RemoveFishEffectLater(SKILL_EFFECT_TYPE type, float duration) {
            yield return new WaitForSeconds(duration);
            this.RemoveFishEffect(type);
        }

        private void RemoveAllEffects() {
            // Iterates over a copy of the keys because RemoveFishEffect changes the dictionary.
            foreach (var type in new List<SKILL_EFFECT_TYPE>(this._effects.Keys)) {
                this.RemoveFishEffect(type);
            }
        }
    }
}
