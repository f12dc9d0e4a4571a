/*
 * Shows the player's avatar, nick, level and VIP level from the player model. It redraws on enable
 * and on every OnUpdateUserResources event while it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCPlayerInfoView : MonoBehaviour
    {
        public Text txtName;

        public Text txtLevel;

        public Text txtVip;

        public BCAvatarView Avatar;

        void OnEnable()
        {
            BCGameController.Api.OnUpdateUserResources += OnUpdateUserResources;
            UpdateStatus();
        }

        /// <summary>
        /// Unsubscribing here matches the subscription in OnEnable, so a disabled panel gets no
        /// updates.
        /// </summary>
        void OnDisable()
        {
            BCGameController.Api.OnUpdateUserResources -= OnUpdateUserResources;
        }

        void UpdateStatus()
        {
            Avatar.SetData(BCModel.Api.Player.InfoBase);
            txtName.text = BCModel.Api.Player.InfoBase.Nick;
            txtLevel.text = BCModel.Api.Player.InfoBase.Level.ToString();
            txtVip.text = BCModel.Api.Player.InfoBase.VIPLevel.ToString();
        }

        void OnUpdateUserResources()
        {
            UpdateStatus();
        }
    }
}
