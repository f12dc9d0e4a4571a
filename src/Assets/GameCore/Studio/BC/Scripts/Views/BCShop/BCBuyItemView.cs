/*
 * Popup that lets the player pick how many of a shop item to buy. SetData or SetSkillData fills
 * the labels and currency icon, and sets the slider bounds from the player's balance in the item's
 * charge unit. The slider's value-change listener keeps quantity, its label and the total cost in
 * step, while the plus and minus buttons only move the slider. OnClickOK either reports missing
 * currency or passes the chosen quantity to OnClickOKAction and hides the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Studio.BC
{
    public class BCBuyItemView : MonoBehaviour
    {
        /// <summary>
        /// Title mua vật phẩm
        /// </summary>
        [SerializeField]
        public Text txtTitle;
        /// <summary>
        /// Vật phẩm cần mua
        /// </summary>
        [SerializeField]
        public BCItemView itemView;
        /// <summary>
        /// Tên vật phẩm
        /// </summary>
        [SerializeField]
        public Text txtItemName;
        /// <summary>
        /// Số lượng cần mua
        /// </summary>
        [SerializeField]
        public Slider sliderQuantity;
        /// <summary>
        /// Nút tăng số lượng
        /// </summary>
        [SerializeField]
        public Button btnAdd;
        /// <summary>
        /// Nút giảm số lượng
        /// </summary>
        [SerializeField]
        public Button btnMinus;
        /// <summary>
        /// Nút xác nhận mua
        /// </summary>
        [SerializeField]
        public Button btnOK;
        /// <summary>
        /// Hiển thị số lượng vật phẩm cần mua
        /// </summary>
        [SerializeField]
        public Text txtCurrentQuantity;
        /// <summary>
        /// Hiển thị giá bán
        /// </summary>
        [SerializeField]
        public Text txtCost;

        [SerializeField]
        public Text2 SkillRequirementText;
        /// <summary>
        /// Biểu tượng tiền tệ
        /// </summary>
        [SerializeField]
        public ImageUIHelper iconUnit;
        /// <summary>
        /// Số lượng Slider tăng/giảm mỗi lần click nút
        /// </summary>
        [HideInInspector]
        public int step = 1;
        /// <summary>
        /// Số lượng đang được chọn
        /// </summary>
        int quantity;
        /// <summary>
        /// Dữ liệu cửa hàng
        /// </summary>
        ShopItemData Data;
        /// <summary>
        /// Callback khi click mua
        /// </summary>
        public Action<int> OnClickOKAction;

        /// <summary>
        /// Đủ tiền
        /// </summary>
        bool isEnough;

        private void Awake()
        {
            // RemoveAllListeners drops only listeners added from code, so OnValueChanged becomes
            // the single code listener on the slider.
            sliderQuantity.onValueChanged.RemoveAllListeners();
            sliderQuantity.onValueChanged.AddListener(OnValueChanged);
        }

        public void SetData(ShopItemData data, string title = "")
        {
            //Title
            if (string.IsNullOrEmpty(title))
            {
                // An empty or null title falls back to the localized default heading.
                txtTitle.text = LanguageManager.api.GetKey("ID_GUI_CHOOSE_QUANTITY_UPPER");
            }
            else
            {
                txtTitle.text = title;
            }
            //Data
            Data = data;
            btnOK.name = "ConfirmBuyItem_" + data.GetItemName();
            //Btn
            BCUtils.AddClickListener(btnAdd, GetType().Name, OnClickIncrease);
            BCUtils.AddClickListener(btnMinus, GetType().Name, OnClickDecrease);
            BCUtils.AddClickListener(btnOK, "Shop_", OnClickOK);
            //Item
            itemView.SetData(data, true);
            txtItemName.text = LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + data.LocId);

            //Price
            iconUnit.SetSprite("h_icon_" + (int)data.ChargeUnit);
            long curency = BCModel.Api.Player.InfoBase.GetCurencyFromType(data.ChargeUnit);
            //Slider
            sliderQuantity.maxValue = (int)(curency / data.Cost);
            if (sliderQuantity.maxValue > BCConfig.Api.MaxBuyQuantity)
            {
                sliderQuantity.maxValue = BCConfig.Api.MaxBuyQuantity;
            }
            sliderQuantity.minValue = 1;
            sliderQuantity.value = 1;
            // The cost label shows one unit's price to match the starting value of 1.
            txtCost.text = Utils.ToMoneyFormat(data.Cost);
            // isEnough compares the balance with one unit's cost, not with the chosen total.
            isEnough = curency >= data.Cost;
            SkillRequirementText.gameObject.SetActive(false);
        }

        public void SetSkillData(ShopItemData data, int skillCardNeed, int cardRequirement, long maxPurchaseValue = 0, string title = "")
        {
            //Title
            if (string.IsNullOrEmpty(title))
            {
                txtTitle.text = LanguageManager.api.GetKey("ID_GUI_CHOOSE_QUANTITY_UPPER");
            }
            else
            {
                txtTitle.text = title;
            }
            //Data
            Data = data;
            //Item
            itemView.SetData(data, true);
            btnOK.name = "ConfirmBuyItem_" + data.GetItemName();
            //Btn
            BCUtils.AddClickListener(btnAdd, GetType().Name, OnClickIncrease);
            BCUtils.AddClickListener(btnMinus, GetType().Name, OnClickDecrease);
            BCUtils.AddClickListener(btnOK, "Shop_", OnClickOK);

            txtItemName.text = LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + data.LocId);

            //Price
            iconUnit.SetSprite("h_icon_" + (int)data.ChargeUnit);
            long curency = BCModel.Api.Player.InfoBase.GetCurencyFromType(data.ChargeUnit);
            // The balance bound is capped first by a positive maxPurchaseValue and then by
            // MaxBuyQuantity; a maxPurchaseValue of 0 or less adds no extra cap.
            long maxValue = curency / data.Cost;
            if (maxPurchaseValue > 0 && maxValue > maxPurchaseValue)
            {
                sliderQuantity.maxValue = maxPurchaseValue;
            }
            else
            {
                sliderQuantity.maxValue = maxValue;
            }
            if (sliderQuantity.maxValue > BCConfig.Api.MaxBuyQuantity)
            {
                sliderQuantity.maxValue = BCConfig.Api.MaxBuyQuantity;
            }
            sliderQuantity.minValue = 1;
            // The slider clamps this to its range, and the cost label uses the clamped value. With
            // a balance of 5000, cost 300, maxPurchaseValue 10 and a MaxBuyQuantity of at least
            // 10, a need of 20 becomes 10 and the label shows 3000.
            sliderQuantity.value = skillCardNeed;
            txtCost.text = Utils.ToMoneyFormat(((long)sliderQuantity.value) * data.Cost);
            SkillRequirementText.gameObject.SetActive(true);
            SkillRequirementText.SetLocalize("ID_GUI_BUY_SKILL_REQUIREMENT", new string[] { cardRequirement.ToString() });
            isEnough = curency >= data.Cost;
        }

        void OnValueChanged(float value)
        {
            quantity = (int)value;
            txtCurrentQuantity.text = quantity.ToString();
            // The int quantity times the long cost gives a long total; for example, 7 at 250 shows
            // 1750.
            long cost = ((int)value) * Data.Cost;
            txtCost.text = Utils.ToMoneyFormat(cost);
        }

        void OnClickIncrease()
        {
            // Increase stops at maxValue: with max 10 and step 1, quantity 9 becomes 10, and a
            // further click returns early.
            if (quantity >= sliderQuantity.maxValue)
            {
                return;
            }
            int value = quantity + step;
            if (value >= sliderQuantity.maxValue)
            {
                value = (int)sliderQuantity.maxValue;
            }
            sliderQuantity.value = value;
        }

        void OnClickDecrease()
        {
            if (quantity <= sliderQuantity.minValue)
            {
                return;
            }
            int value = quantity - step;
            // The value is floored at 0, and the slider itself then clamps it up to its minValue
            // of 1.
            if (value <= 0)
            {
                value = 0;
            }
            sliderQuantity.value = value;
        }

        void OnClickOK()
        {
            BCSound.Api.PlaySound("button3");
            if (!isEnough)
            {
                string message = LanguageManager.api.GetKey("ID_MESSAGE_NOT_ENOUGH_CURRENCY_" + Data.ChargeUnit.ToString().ToUpper());
                // For gold or diamond, the confirm box opens the gem view for diamonds when
                // accepted; other units get a plain message.
                if (Data.ChargeUnit == EnumChargeUnit.Gold || Data.ChargeUnit == EnumChargeUnit.Diamond)
                {
                    BCViewHelper.Api.ShowConfirmBox(message, () =>
                    {
                        BCGameController.Api.ShowGemView(EnumChargeUnit.Diamond);
                    }, null);
                }
                else
                {
                    BCViewHelper.Api.ShowMessageBox(message);
                }
                return;
            }
            // The callback gets the quantity last set by the slider listener, and then the popup
            // named BuyItemView is hidden.
            OnClickOKAction?.Invoke(quantity);
            OnClickClose();
        }

        public void OnClickClose()
        {
            BCViewHelper.Api.PopupNotify.Hide("BuyItemView");
        }
    }
}
