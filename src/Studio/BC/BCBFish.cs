/*
 * Extends BCFish with a special mode that skips the base per-frame logic. Instead it advances its
 * own clock, scaled by Speed, through the swim or death animation, and destroys the fish when the
 * clock reaches that animation's length. Init seeds the clock from the boss info's birth time,
 * PlayDie restarts it against the death animation, and Destroy clears it. Non-special fish hand
 * every overridden method to BCFish.
 */
namespace Studio.BC
{
    using UnityEngine;
    public class BCBFish : BCFish
    {
        public bool IsSpecial = false;
        /// <summary>
        /// Nullable so a frame can mark the clock as stopped; the next running frame then starts
        /// measuring from that moment.
        /// </summary>
        private float? _lastTime;
        private float _maxTime;
        private float _currentTime;
        protected override void Update()
        {
            if (IsSpecial)
            {
                Hit();
                if (this.AnimatorFish != null)
                {
                    if (this.IsPause && CurrentState != BCFish.FISH_STATE.DIE)
                    {
                        // Clearing the timestamp while paused drops the paused interval, so a 2 s
                        // pause adds nothing to _currentTime on resume; a dying fish keeps
                        // counting.
                        _lastTime = null;
                        return;
                    }
                    if (!this._lastTime.HasValue)
                    {
                        this._lastTime = Time.realtimeSinceStartup;
                    }
                    var deltaTime = (Time.realtimeSinceStartup - this._lastTime.Value);
                    // Elapsed real time is scaled by Speed: at Speed 2, 0.5 s of real time
                    // advances the clock by 1 s of animation.
                    this._currentTime += deltaTime * this.Speed;
                    this._lastTime = Time.realtimeSinceStartup;
                    if (_currentTime >= _maxTime)
                    {
                        this.Destroy();
                    }
                }
            }
            else
            {
                base.Update();
            }
        }
        public override void PlaySwim()
        {
            if (IsSpecial)
            {
                if (this.AnimatorFish != null)
                {
                    this.AnimatorFish.Play(SWIM_STATE);
                }
            }
            else
            {
                base.PlaySwim();
            }
        }
        public override void PlayDie()
        {
            if (IsSpecial)
            {
                if (CurrentState != BCFish.FISH_STATE.DIE)
                {
                    // Moves the dying fish up one level, to its current parent's parent.
                    this.transform.SetParent(this.transform.parent.parent);
                    CurrentState = BCFish.FISH_STATE.DIE;
                    // The clock restarts at 0 and now runs until the death animation's length,
                    // after which Update destroys the fish.
                    this._currentTime = 0;
                    this._maxTime = GetTimeAnimation(DEAD_STATE);
                    if (this.AnimatorFish != null)
                    {
                        this.AnimatorFish.Play(DEAD_STATE);
                    }
                }
            }
            else
            {
                base.PlayDie();
            }
        }
        public override void PlayFun(string stateName)
        {
            if (!IsSpecial)
            {
                base.PlayFun(stateName);
            }
        }
        public override void Destroy()
        {
            base.Destroy();
            this._lastTime = null;
            this._currentTime = 0;
            _maxTime = 0;
        }
        public void Init(BossFishInfo bossFishInfo, float speed, bool isSpecial)
        {
            this.FishId = bossFishInfo.FishId;
            this.FishKind = bossFishInfo.FishKind;
            this.IsBoss = true;
            this.IsSpecial = isSpecial;
            this.Init(bossFishInfo.FishKind, speed, false);
            // Starting at BirthTime resumes partway through the swim: BirthTime 3 with a 10 s swim
            // animation leaves 7 s of Speed-scaled time before Destroy.
            _currentTime = bossFishInfo.BirthTime;
            _maxTime = GetTimeAnimation(SWIM_STATE);
        }
    }
}
