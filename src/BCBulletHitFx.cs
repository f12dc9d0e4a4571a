/*
 * Counts down a configured lifetime for a pooled hit effect and returns the object to
 * BCObjectPool's net pool when it expires.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
#pragma warning disable CS1591
namespace Studio.BC
{
    public class BCBulletHitFx : MonoBehaviour
    {
        public float TimeBulletHitFx;
        public int StationID;

        public void Init(int stationID)
        {
            TimeBulletHitFx = BCConfig.Api.M_BulletHitFxTime;
            StationID = stationID;
        }
        private void Update()
        {
            // A time of zero or less means idle, so each Init leads to exactly one push back to
            // the pool.
            if (TimeBulletHitFx > 0)
            {
                TimeBulletHitFx -= Time.deltaTime;
                if (TimeBulletHitFx <= 0)
                {
                    BCObjectPool.Api.PushNet(gameObject);
                }
            }
        }
    }
}
#pragma warning restore CS1591
