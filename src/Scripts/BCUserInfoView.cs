/*
 * Awake wires the four account buttons to open their popups by name. While the view is enabled it
 * listens to BCGameController's OnUpdateUserResources and redraws the profile from
 * BCModel.Api.Player.InfoBase on each event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    // The "UserInfo" tab of UserInfoFullView: the player's own profile and the buttons that open the account popups.
    public class BCUserInfoView : MonoBehaviour
    {
        public BCAvatarView Avatar;
        public Text txtName;
        public Text txtLevel;
        public Text txtVip;
        public Text txtGold;
        public Text txtGem;
        public Button btnChangeAvatar;
        public Button btnChangeNick;
        public Button btnChangePassword;
        public Button btnGiftCode;

        void Awake()
        {
            BCUtils.AddClickListener(btnChangeAvatar, GetType().Name, () => BCViewHelper.Api.PopupNotify.Show("ChangeAvatarView"));
            BCUtils.AddClickListener(btnChangeNick, GetType().Name, () => BCViewHelper.Api.PopupNotify.Show("ChangeNickView"));
            BCUtils.AddClickListener(btnChangePassword, GetType().Name, () => BCViewHelper.Api.PopupNotify.Show("ChangePasswordView"));
            BCUtils.AddClickListener(btnGiftCode, GetType().Name, () => BCViewHelper.Api.PopupNotify.Show("GiftCodeView"));
        }

        void OnEnable()
        {
            BCGameController.Api.OnUpdateUserResources += UpdateStatus;
            // Draws at once, so the view is current even if no event arrives while it is shown.
            UpdateStatus();
        }

        void OnDisable()
        {
            // Pairs with the subscription in OnEnable, so each enable adds exactly one handler and
            // a disabled view is not redrawn.
            BCGameController.Api.OnUpdateUserResources -= UpdateStatus;
        }

        void UpdateStatus()
        {
            PlayerBaseInfo info = BCModel.Api.Player.InfoBase;
            Avatar.SetData(info);
            txtName.text = info.Nick;
            txtLevel.text = info.Level.ToString();
            txtVip.text = info.VIPLevel.ToString();
            // Gold and gem go through the same money format, while level and VIP are shown as
            // plain numbers.
            txtGold.text = Utils.ToMoneyFormat(info.Gold);
            txtGem.text = Utils.ToMoneyFormat(info.Gem);
        }
    }
}
