/*
 * One player's seat at a battle table. It holds the seat's user info and drives its gun, gold and
 * gem texts, avatar, border, frame, wing, chat bubble, task panel and energy skill. Init fills
 * everything from a UserInDeskInfo and the battle data's switches, then picks the gun kind and a
 * bullet multiple and initializes the gun; later events arrive through the Update and Change
 * methods. The current multiple's level index picks the gun skin, and the multiple buttons step
 * through the kind's list and go back through UpdateGunKindID. Skill objects are kept by name and
 * returned to the pool when replaced or cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCUserInDesk : MonoBehaviour
    {
        public BCGun Gun;
        public StationController UserStationController;
        public Text NameText;
        public Text VIPText;
        public Text GoldText;
        public Text GemText;
        public ImageUIHelper GoldIcon;
        public ImageUIHelper GemIcon;
        public Image AvatarImage;
        public Image FrameImage;
        public Image BorderImage;
        public Transform MedalPosition;
        public ChatBox ChatBox;
        public GameObject NotifyIcon;
        public GameObject TaskButton;
        public GameObject TaskPanel;
        public Button ChangeGunButton;
        public GameObject ChangeWingButton;
        public GameObject ChatButton;
        public GameObject MultipleButtons;
        public Button EnergySkillButton;
        public Image EnergyBar;

        public UserInDeskInfo UserInfo;
        public int CurrentGunGroupID;
        public int CurrentGunKindID;
        public GunKindInfo CurrentGunKindInfo;
        public BulletMultipleInfo CurrentBulletMultiple;

        /// <summary>
        /// Live skill objects by name; any object already stored is returned to the pool before it
        /// is replaced.
        /// </summary>
        private readonly Dictionary<string, GameObject> _skills = new Dictionary<string, GameObject>();
        /// <summary>
        /// True for the local player's seat; it decides the change-gun lock and which info panel an
        /// avatar click opens.
        /// </summary>
        private bool _isMine;
        /// <summary>
        /// The most recently requested wing, checked when an async wing prefab arrives.
        /// </summary>
        private int _wingId;
        /// <summary>
        /// Frame in which OnHideTaskButtonClick last closed the panel; -1 until then. If the panel
        /// is closed in frame 500, IsShowTaskButton stays true through frame 500 only.
        /// </summary>
        private int _taskHiddenFrame = -1;

        // the tap that closes the task panel must not also fire, so it still counts as shown in that frame
        public bool IsShowTaskButton
        {
            get { return TaskPanel.activeSelf || _taskHiddenFrame == Time.frameCount; }
        }

        public void Init(UserInDeskInfo userInfo, bool isMine)
        {
            UserInfo = userInfo;
            _isMine = isMine;
            NameText.text = userInfo.Nickname;
            VIPText.text = userInfo.VIPLevel.ToString();
            UpdateGold(userInfo.Gold);
            UpdateGem(userInfo.Gem);
            ChangeAvatar(userInfo.AvatarID);
            ChangeUserBorder(userInfo.StationId, userInfo.AvatarBorderID);
            ChangeUserFrame(userInfo.StationId, userInfo.ActiveFrame);
            ChangeUserWing(userInfo.ActiveWing);

            var battleData = BCConfig.Api.GameBattleData;
            GoldIcon.SetSprite(battleData.GoldIcon_LocId);
            GemIcon.SetSprite(battleData.GemIcon_LocId);
            // The task and multiple buttons appear only on the local seat and only when the battle
            // data enables them; the other buttons follow the battle data alone.
            TaskButton.SetActive(isMine && battleData.isShowTaskButton);
            TaskPanel.SetActive(false);
            ChangeGunButton.gameObject.SetActive(battleData.isShowChangeGun);
            ChangeGunButton.interactable = true;
            ChangeWingButton.SetActive(battleData.isShowChangeWing);
            ChatButton.SetActive(battleData.isShowQuickChat);
            MultipleButtons.SetActive(isMine && battleData.isShowChangeGunMultiple);
            EnergySkillButton.gameObject.SetActive(false);
            NotifyIcon.SetActive(false);
            ChatBox.gameObject.SetActive(false);

            var skins = BCCache.Api.DataConfig.Skins;
            // An unknown active gun falls back to the default kind.
            var gunKind = skins.GetGunBaseOnGunID(userInfo.ActiveGun) ?? skins.GetGunBaseDefault();
            SetGunKind(gunKind);
            // A PK multiple above 0 takes priority; otherwise the kind's first multiple is used,
            // so that list must not be empty.
            UpdateGunMultiple(userInfo.PKBulletMultiple > 0 ? userInfo.PKBulletMultiple : gunKind.BulletMultiple[0].Money);
            // Comes after SetGunKind and UpdateGunMultiple because GetGunSkin reads the current
            // kind and the multiple's level index.
            Gun.Init(userInfo.StationId, isMine, CurrentBulletMultiple, GetGunSkin(), this);
        }

        public void UpdateGunKindID(int stationId, int bulletMultiple, int gunKindID)
        {
            var gunKind = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(gunKindID);
            // An unknown gun kind is ignored, and the current gun and multiple stay as they are.
            if (gunKind == null)
            {
                return;
            }
            SetGunKind(gunKind);
            UpdateGunMultiple(bulletMultiple);
            Gun.ChangeGunInBattle(stationId, CurrentBulletMultiple, GetGunSkin());
        }

        public void UpdateGunMultiple(int bulletMultiple)
        {
            // A multiple that is not in the kind's list still applies, with level index 0, and so
            // with the first skin.
            var config = CurrentGunKindInfo == null ? null : CurrentGunKindInfo.BulletMultiple.Find(x => x.Money == bulletMultiple);
            var levelIndex = config == null ? 0 : config.LevelIndex;
            // A new object is made only when the value differs; the same value is parsed again
            // into the existing object.
            if (CurrentBulletMultiple == null || CurrentBulletMultiple.Money != bulletMultiple)
            {
                // a copy: the battle code changes Money in place
                CurrentBulletMultiple = new BulletMultipleInfo();
            }
            CurrentBulletMultiple.Parse(bulletMultiple, levelIndex);
            Gun.ChangeGunMultiple(CurrentBulletMultiple);
        }

        public void UpdateGunSkill(int skillId)
        {
            if (_isMine)
            {
                // While a skill with an id above 0 is active, the local player cannot change guns;
                // an id of 0 or below enables the button again.
                ChangeGunButton.interactable = skillId <= 0;
            }
        }

        public void GunShot(float angle)
        {
            Gun.Rotation(angle);
            // A gun with no animator only rotates.
            if (Gun.GunAnimator != null)
            {
                Gun.PlayAnimShot();
            }
        }

        public void UpdateGold(long gold)
        {
            UserInfo.Gold = gold;
            GoldText.text = Utils.ToMoneyFormat(gold);
        }

        public void UpdateGoldCatch(long goldReward, long gold)
        {
            // goldReward is not used; only the new total is shown.
            UpdateGold(gold);
        }

        public void UpdateGem(long gem)
        {
            UserInfo.Gem = gem;
            GemText.text = Utils.ToMoneyFormat(gem);
        }

        public void ChangeAvatar(string avatarId)
        {
            UserInfo.AvatarID = avatarId;
            var avatar = BCCache.Api.DataConfig.Asset2d[EnumDynamicImageType.Avatar].Find(x => x.Id == avatarId);
            var avatarImage = GetDynamicImage(AvatarImage, EnumDynamicImageType.Avatar);
            // An id that matches no configured avatar is treated as a Facebook avatar id.
            if (avatar == null)
            {
                avatarImage.SetFacebookAvatar(avatarId);
            }
            else
            {
                avatarImage.SetImage(avatar.Asset);
            }
        }

        public void ChangeUserFrame(int stationId, int frameId)
        {
            var frame = BCCache.Api.DataConfig.Skins.GetFrameBaseOnFrameID(frameId);
            // An unknown frame id hides the frame image; stationId is not used here.
            FrameImage.gameObject.SetActive(frame != null);
            if (frame != null)
            {
                GetDynamicImage(FrameImage, EnumDynamicImageType.Frame).SetImage(frame.Asset2d);
            }
        }

        public void ChangeUserBorder(int stationId, int borderId)
        {
            var border = BCCache.Api.DataConfig.Skins.GetBorderBaseOnBorderID(borderId);
            // An unknown border id hides the border image, as with the frame.
            BorderImage.gameObject.SetActive(border != null);
            if (border != null)
            {
                GetDynamicImage(BorderImage, EnumDynamicImageType.Border).SetImage(border.Asset);
            }
        }

        public void ChangeUserWing(int wingId)
        {
            _wingId = wingId;
            // The current wing objects are destroyed before a new one loads; a wingId of 0 or
            // below leaves the seat without a wing.
            foreach (Transform child in Gun.WingContainer)
            {
                Destroy(child.gameObject);
            }
            if (wingId <= 0)
            {
                return;
            }
            BCCache.Api.GetPrefabWingAsync("wing_" + wingId, prefab =>
            {
                // Drops a late result if another wing was picked after this request, or if the
                // prefab did not load.
                if (_wingId != wingId || prefab == null)
                {
                    return;
                }
                var wing = Instantiate(prefab, Gun.WingContainer);
                wing.name = prefab.name;
                wing.SetActive(true);
            });
        }

        public void ChangeUserSkillPercent(int percent)
        {
            // Maps a percent from 0 to 100 onto a fill from 0 to 1, so 45 fills 0.45.
            EnergyBar.fillAmount = percent / 100f;
        }

        public void SetActiveEnergySkill(bool isActive)
        {
            EnergySkillButton.gameObject.SetActive(isActive);
        }

        public void ShowNotify(bool isShow)
        {
            NotifyIcon.SetActive(isShow);
        }

        public void ShowChatMessage(int chatID)
        {
            ChatBox.gameObject.SetActive(true);
            ChatBox.ChangeText(chatID);
        }

        public void AddSkill(string skillName, GameObject skillGo)
        {
            // Any object already stored under this name goes back to the pool first.
            PushSkill(skillName);
            _skills[skillName] = skillGo;
        }

        public GameObject GetSkill(string skillName)
        {
            GameObject skillGo;
            // Also gives null for an entry whose object has been destroyed, since Unity objects
            // compare equal to null after Destroy.
            return _skills.TryGetValue(skillName, out skillGo) && skillGo != null ? skillGo : null;
        }

        public void PushSkill(string skillName)
        {
            var skillGo = GetSkill(skillName);
            _skills.Remove(skillName);
            if (skillGo != null)
            {
                BCObjectPool.Api.PushSkill(skillName, skillGo);
            }
        }

        public void PushAllSkills()
        {
            // The keys are copied first because PushSkill removes entries while the loop runs.
            foreach (var skillName in new List<string>(_skills.Keys))
            {
                PushSkill(skillName);
            }
        }

        public void OnAvatarClick()
        {
            if (_isMine)
            {
                BCBattleController.Api.ShowUserInfo();
            }
            else
            {
                BCBattleController.Api.ShowOtherUserInfo(UserInfo.StationId, UserInfo.UserId);
            }
        }

        public void OnTaskButtonClick()
        {
            TaskPanel.SetActive(!TaskPanel.activeSelf);
        }

        public void OnHideTaskButtonClick()
        {
            if (TaskPanel.activeSelf)
            {
                TaskPanel.SetActive(false);
                _taskHiddenFrame = Time.frameCount;
            }
        }

        public void OnChangeGunClick()
        {
            // Every menu action closes the task panel first.
            OnHideTaskButtonClick();
            BCViewHelper.Api.Popup.Show("ChangeSkinItemView", go => go.GetComponent<ChangeSkinIngameView>().InitGunItems());
        }

        public void OnChangeWingClick()
        {
            OnHideTaskButtonClick();
            BCBattleController.Api.ShowChangeWingView();
        }

        public void OnChatClick()
        {
            OnHideTaskButtonClick();
            BCViewHelper.Api.Popup.Show("ChatView", go => go.GetComponent<ChatView>().SetChatData(BCCache.Api.DataConfig.ChatInfos));
        }

        public void OnEnergySkillClick()
        {
            SkillController.Api.ActiveUserSkill();
        }

        public void OnIncreaseMultipleClick()
        {
            ChangeMultiple(1);
        }

        public void OnDecreaseMultipleClick()
        {
            ChangeMultiple(-1);
        }

        private void ChangeMultiple(int step)
        {
            var list = CurrentGunKindInfo.BulletMultiple;
            var index = list.FindIndex(x => x.Money == CurrentBulletMultiple.Money);
            // Wraps around: with 4 multiples, going up from index 3 gives 0 and going down from 0
            // gives 3. If the current value is not listed, FindIndex returns -1, so up lands on 0
            // and down on 2.
            index = (index + step + list.Count) % list.Count;
            // Goes through UpdateGunKindID so that the gun's skin is chosen again for the new
            // level.
            UpdateGunKindID(UserInfo.StationId, list[index].Money, CurrentGunKindID);
        }

        private void SetGunKind(GunKindInfo gunKind)
        {
            CurrentGunKindInfo = gunKind;
            CurrentGunKindID = gunKind.ID;
            CurrentGunGroupID = gunKind.GroupID;
        }

        private static BCDynamicImage GetDynamicImage(Image image, EnumDynamicImageType type)
        {
            // Adds BCDynamicImage if the image lacks it and sets its type on every call.
            var dynamicImage = image.GetComponent<BCDynamicImage>();
            if (dynamicImage == null)
            {
                dynamicImage = image.gameObject.AddComponent<BCDynamicImage>();
            }
            dynamicImage.Type = type;
            return dynamicImage;
        }

        private GunSkinInfo GetGunSkin()
        {
            var skins = CurrentGunKindInfo.Skins;
            // The level index is clamped to the skin list, so level 5 with 3 skins uses the last
            // skin; an empty list is not handled.
            return skins[Mathf.Clamp(CurrentBulletMultiple.LevelIndex, 0, skins.Count - 1)];
        }
    }
}
