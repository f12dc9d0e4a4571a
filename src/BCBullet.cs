/*
 * Moves a pooled bullet across the play area each frame, bounces it off the side and top/bottom
 * limits while bounces remain, and reports the first eligible fish it touches. Init reads Angle
 * and LockedFishId, so both must be set before it runs. Update advances the bullet along
 * _direction. OnTriggerEnter sets IsCatFish to freeze movement and raises the two hit callbacks.
 * Destroy clears those callbacks and returns the object to BCObjectPool. _isDestroy makes both
 * Update and the trigger do nothing until Init runs again on the reused object.
 */
using UnityEngine;
using System;
using UnityEngine.Playables;
using Cysharp.Threading.Tasks;
#pragma warning disable CS1591
namespace Studio.BC
{
    public class BCBullet : MonoBehaviour
    {
        public int BulletMultiple;
        public int GunID;
        public float Angle;
        /// <summary>
        /// A value of zero or less means the bullet has no locked target and may hit any fish.
        /// </summary>
        public int LockedFishId;
        public bool IsMine;
        /// <summary>
        /// Becomes true on the first accepted hit, which stops movement in Update and blocks
        /// further hits.
        /// </summary>
        public bool IsCatFish;
        public float Speed;
        /// <summary>
        /// Remaining wall bounces, reset from config in Init and decremented by TouchWall.
        /// </summary>
        public int CurrentBounce;
        public int StationID;

        public Action<int, Vector3> OnHitFishEffectAction;
        public Action<int, int, int> OnHitFishAction;
        /// <summary>
        /// A null value means the bullet does not move.
        /// </summary>
        private Vector3? _direction;
        private bool _isDestroy;

        public void Init(int stationID, int gunID)
        {
            _isDestroy = false;
            IsCatFish = false;
            StationID = stationID;
            GunID = gunID;
            Speed = BCConfig.Api.M_BulletSpeed;
            CurrentBounce = BCConfig.Api.M_BulletBounce;
            var boxCollider = transform.GetComponent<BoxCollider>();
            var rectTransform = transform.GetComponent<RectTransform>();
            var zSize = BCConfig.Api.M_WaterDeep;
            // A bullet locked on a fish gets a collider twice as wide along x.
            var lockSize = LockedFishId > 0 ? 2 : 1;
            boxCollider.size = new Vector3(rectTransform.sizeDelta.x * lockSize, rectTransform.sizeDelta.y, zSize);
            // Centering at half the water depth makes the box run from the bullet plane forward
            // along +z only.
            boxCollider.center = new Vector3(0, 0, zSize / 2f);
            CalDirection(Angle);
        }

        private void CalDirection(float angle)
        {
            // The sprite is turned by angle - 90 so its up axis points along travel; an angle of
            // 90 (straight up) gives rotation 0.
            transform.rotation = Quaternion.Euler(0, 0, angle - 90);
            var radian = angle * Mathf.Deg2Rad;
            // The angle is measured from +x, so 0 moves right and 90 gives (0, 1, 0).
            _direction = new Vector3(Mathf.Cos(radian), Mathf.Sin(radian), 0).normalized;
        }

        private void Update()
        {
            if (_isDestroy)
            {
                return;
            }
            if (_direction != null && !IsCatFish)
            {
                var position = transform.localPosition;

                position += _direction.Value * (Speed * Time.deltaTime);

                // On a bounce frame, the new position is never written to the transform; the
                // clamped value only feeds the reflection, and the bullet stays put that frame.
                if (position.x > ScreenSize.MiddleWidth || position.x < -ScreenSize.MiddleWidth)
                {
                    if (CurrentBounce <= 0)
                    {
                        Destroy();
                        return;
                    }
                    // Mathf.Abs(x) / x is the sign of x and snaps x to the matching edge. The
                    // vertical limit is the literal ±400.
                    position.x = Mathf.Abs(position.x) / position.x * ScreenSize.MaxWidth / 2;
                    if (position.y > 400 || position.y < -400)
                    {
                        position.y = Mathf.Abs(position.y) / position.y * ScreenSize.MaxHeight / 2;
                    }
                    var oldAngle = transform.eulerAngles.z;

                    var wallPos = new Vector3(0, position.y);

                    // For either side wall this vector is (-1, 0), so newAngle is 180. Then 180 -
                    // oldAngle + 270 mirrors the travel angle about the vertical. Travelling at
                    // 60°, eulerAngles.z is 330, giving 180 - 330 + 270 = 120°.
                    var direction = position.x > 0 ? (wallPos - position).normalized : (position - wallPos).normalized;
                    var newAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

                    CalDirection(newAngle - oldAngle + 270f);
                    TouchWall();
                }
                else if (position.y > 400 || position.y < -400)
                {
                    if (CurrentBounce <= 0)
                    {
                        Destroy();
                        return;
                    }
                    position.y = Mathf.Abs(position.y) / position.y * ScreenSize.MaxHeight / 2;
                    if (position.x > ScreenSize.MiddleWidth || position.x < -ScreenSize.MiddleWidth)
                    {
                        position.x = Mathf.Abs(position.x) / position.x * ScreenSize.MaxWidth / 2;
                    }

                    var oldAngle = transform.eulerAngles.z;

                    var wallPos = new Vector3(position.x, 0);

                    // For either top or bottom this vector is (0, 1), so newAngle is 90. Then 90 -
                    // oldAngle + 180 mirrors about the horizontal. At 60°, this gives 90 - 330 +
                    // 180 = -60°.
                    var direction = position.y > 0 ? (position - wallPos).normalized : (wallPos - position).normalized;
                    var newAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

                    CalDirection(newAngle - oldAngle + 180f);
                    TouchWall();
                }
                else
                {
                    transform.localPosition = position;
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_isDestroy)
            {
                return;
            }
            if (!IsCatFish && other.gameObject.tag == "Fish")
            {
                var fish = other.gameObject.GetComponent<BCFish>();
                // Fish that are dying or disappearing are ignored, and the bullet flies on.
                if (fish != null && fish.CurrentState != FISH_STATE.DIE && fish.CurrentState != FISH_STATE.DISAPEAR)
                {
                    if (LockedFishId > 0)
                    {
                        // A locked bullet passes through every fish except its target.
                        if (fish.FishId != LockedFishId)
                        {
                            return;
                        }
                    }
                    // The flag is set before the callbacks run, so a re-entrant trigger or the
                    // next Update sees the bullet as spent.
                    IsCatFish = true;
                    fish.PlayBulletHit();

                    OnHitFishAction?.Invoke(fish.FishId, BulletMultiple, GunID);

                    OnHitFishEffectAction?.Invoke(StationID, transform.position);
                    // Only the local player's bullets are removed from a controller. BATTLE,
                    // CHALLENGE and TOURNAMENT use BCBattleController, DEMO uses
                    // DemoBattleController, and any other state uses neither.
                    if (IsMine)
                    {
                        switch (BCConfig.Api.GameState)
                        {
                            case GAME_STATE.BATTLE:
                            case GAME_STATE.CHALLENGE:
                            case GAME_STATE.TOURNAMENT:
                                BCBattleController.Api.RemoveBullet(this);
                                break;
                            case GAME_STATE.DEMO:
                                DemoBattleController.Api.RemoveBullet(this);
                                break;
                        }
                    }
                    Destroy();


                }
            }
        }

        private void TouchWall()
        {
            CurrentBounce--;
            // Clearing the lock after a bounce lets the bullet hit any fish from then on.
            LockedFishId = 0;
        }

        public void Destroy()
        {
            _isDestroy = true;
            _direction = null;
            // Subscribers are dropped so a reused pooled bullet cannot notify the previous owner.
            OnHitFishEffectAction = null;
            OnHitFishAction = null;
            BCObjectPool.Api.PushBullet(gameObject);
        }

    }
}
#pragma warning restore CS1591
