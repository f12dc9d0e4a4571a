/*
 * Sets up and swaps the gun visual at a player's seat. Init orients the gun for the station and
 * calls ChangeGunInBattle. For the local player, that method pushes the skin's speed and bounce
 * into BCConfig, then loads the skin prefab asynchronously. The load callback moves the BulletPos
 * and Effect children from the old gun onto the new one, replaces GunObject, and refreshes the
 * multiple text, animator, and the station's bullet and net prefabs. It also updates the station
 * controller's layout references. GunObject, GoldGunText and GunAnimator only take their new
 * values once that callback runs.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;
using WELRALIX;
using Cysharp.Threading.Tasks;

#pragma warning disable CS1591
namespace Studio.BC
{
    public class BCGun : MonoBehaviour
    {
        private const string GUN_SHOT_ANIM = "g_1_fire";
        public BCUserInDesk UserInDesk;
        public GameObject GunObject;
        public Transform WingContainer;
        public Text GoldGunText;
        public Animator GunAnimator;
        public BulletMultipleInfo CurrentBulletMultiple;
        public GunSkinInfo CurrentGunSkinInfo;
        public BCLockFish LockFish;
        public Transform BulletPosition;
        private Animation _gunAnimation;
        private Transform _effectTran;

        private Outline _outline;
        private bool _isMine;


        public void Init(int stationId, bool isMine, BulletMultipleInfo bulletMultiple, GunSkinInfo gunSkinInfo, BCUserInDesk userInDesk)
        {
            UserInDesk = userInDesk;
            _isMine = isMine;
            LockFish = GetComponent<BCLockFish>();
            _gunAnimation = GetComponent<Animation>();
            GunObject.SetActive(true);
            GunAnimator = GunObject.GetComponent<Animator>();
            // Stations 0 and 1 keep the gun unrotated; every other station turns it 180°.
            if (stationId < 2)
            {
                GunObject.transform.localEulerAngles = Vector3.zero;
            }
            else
            {
                GunObject.transform.localEulerAngles = new Vector3(0, 0, 180);
            }
            // Because this is assigned first, the early-return check in ChangeGunInBattle sees the
            // same multiple. Whether it skips then depends only on the skin.
            CurrentBulletMultiple = bulletMultiple;
            ChangeGunInBattle(stationId, bulletMultiple, gunSkinInfo);
        }

        public void ChangeGunInBattle(int stationId, BulletMultipleInfo bulletMultiple, GunSkinInfo gunInfo)
        {
            // Nothing changes when both the multiple and the skin equal the current ones under ==.
            if (CurrentBulletMultiple == bulletMultiple && CurrentGunSkinInfo == gunInfo)
            {
                return;
            }
            if (_isMine)
            {
                var gunInfoSkin = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunInfo.ID);
                var propertise = gunInfoSkin.Properties;
                // Speed is applied only when the skin lists gun_speed, while bounce is always
                // applied.
                if (propertise != null && propertise.ContainsKey("gun_speed"))
                {
                    var speed = Utils.Get<float>(propertise, "gun_speed", true);
                    BCConfig.Api.AddGunBulletSpeed(EnumGunSpeedSource.GUN, speed);
                }
                BCConfig.Api.AddGunBulletBounce(EnumGunBounceSource.GUN, gunInfoSkin.Bounce);
            }
            // The skin is recorded before the load starts, so the callback can tell whether a
            // newer request has replaced it.
            CurrentGunSkinInfo = gunInfo;
            // The old gun stays hidden until the new prefab arrives.
            GunObject.SetActive(false);
            BCCache.Api.GetGunPrefabAsync(gunInfo.AvatarID, (prefab) =>
            {
                // A load that finishes after a switch to a different avatar is discarded.
                if (gunInfo.AvatarID != CurrentGunSkinInfo.AvatarID)
                {
                    return;
                }
                var obj = Instantiate(prefab, transform);
                obj.name = gunInfo.AvatarID;

                obj.GetComponent<RectTransform>().rotation = GunObject.GetComponent<RectTransform>().rotation;
                // BulletPos and Effect are re-parented before the old object is destroyed, so they
                // survive every swap and are found again on the new GunObject next time.
                var bulletPosition = GunObject.transform.Find("BulletPos");
                bulletPosition.transform.SetParent(obj.transform);
                BulletPosition = bulletPosition;
                GunObject.transform.Find("Effect").transform.SetParent(obj.transform);
                Destroy(GunObject);
                GunObject = obj;
                // The prefab must contain a root/body/Number/Text path with a Text component.
                GoldGunText = obj.transform.Find("root/body/Number/Text").GetComponent<Text>();
                CurrentBulletMultiple = bulletMultiple;
                ChangeGunMultiple(CurrentBulletMultiple);
                GunAnimator = obj.GetComponent<Animator>();
                // Prefab names are built as "bul_" plus BulletID and "web_" plus NetID, keyed by
                // station in the pool.
                ChangeBulletInBattle(stationId, gunInfo.BulletID.ToString());
                ChangeNetInBattle(stationId, gunInfo.NetID.ToString());
                UserInDesk.UserStationController.GunRect = this.GetComponent<RectTransform>();
                UserInDesk.UserStationController.GunRootRect = GunObject.transform.Find("root").GetComponent<RectTransform>();
                UserInDesk.UserStationController.GunGoldTextRect = GoldGunText.GetComponent<RectTransform>();
                // Once the gun and its text rects change, the station layout is rebuilt.
                UserInDesk.UserStationController.StationPosInit(UserInDesk.UserInfo.StationId);
            });
        }

        private void ChangeBulletInBattle(int stationId, string bulletId)
        {
            BCCache.Api.GetBulletPrefabAsync("bul_" + bulletId, (prefab) =>
            {
                BCObjectPool.Api.ChangeBulletPrefab(stationId, prefab);
            });
        }

        private void ChangeNetInBattle(int stationId, string netId)
        {
            BCCache.Api.GetNetPrefabAsync("web_" + netId, (prefab) =>
            {
                BCObjectPool.Api.ChangeNetPrefab(stationId, prefab);
            });
        }


        public void ChangeGunMultiple(BulletMultipleInfo bulletMultiple)
        {
            GoldGunText.gameObject.SetActive(true);
            // With a null multiple, the label is still shown but keeps its old text.
            if (bulletMultiple != null)
            {
                GoldGunText.text = bulletMultiple.Money + string.Empty;
            }
        }

        public void PlayAnimShot()
        {
            GunAnimator.SetTrigger("Fire");
        }

        public Vector3 BulletPos()
        {
            // The cached transform stays valid across swaps, because the same BulletPos object is
            // moved to each new gun.
            if (_effectTran == null)
            {
                _effectTran = GunObject.transform.Find("BulletPos");
            }
            return _effectTran.position;
        }

        public Vector3 GetGunPosition()
        {
            return transform.position;
        }

        public void Rotation(float angle)
        {
            // Uses the same angle - 90 convention as the bullet sprite, so the gun faces the
            // firing direction.
            GunObject.transform.rotation = Quaternion.Euler(0, 0, angle - 90);
        }
    }
}
#pragma warning restore CS1591
