/*
 * Shows the amount of one player currency with a plus button beside it. The amount is read from
 * the player model for Unit whenever the bar is enabled or UpdateStatus is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCChargeBarView : MonoBehaviour
    {
        public EnumChargeUnit Unit;
        public Text txtValue;
        public Button PlusButton;

        void OnEnable()
        {
            UpdateStatus();
        }

        void Awake()
        {
            BCUtils.AddClickListener(PlusButton, "Charge", OnClickPlus);
        }

        public void UpdateStatus()
        {
            long value = BCModel.Api.Player.InfoBase.GetCurencyFromType(Unit);
            txtValue.text = Utils.ToMoneyFormat(value);
        }

        public void OnClickPlus()
        {
            // Only the gold and diamond bars open the purchase view; clicks on other units are
            // ignored.
            if (Unit == EnumChargeUnit.Gold || Unit == EnumChargeUnit.Diamond)
            {
                BCSound.Api.PlaySound("button3");
                BCGameController.Api.ShowGemView(Unit, null);
            }
        }
    }
}
