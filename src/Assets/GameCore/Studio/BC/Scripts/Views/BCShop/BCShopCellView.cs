using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;
using System;

namespace Studio.BC
{
	/// <summary>
	/// One row in the shop scroller. It checks that one unit is affordable before opening the
	/// quantity popup.
	/// </summary>
	public class BCShopCellView : DynamicScrollerCellView
	{
        /// <summary>
        /// Vật phẩm
        /// </summary>
        [SerializeField]
        public BCItemView itemView;
        /// <summary>
        /// Tên vật phẩm
        /// </summary>
        [SerializeField]
        public Text2 txtItemName;
        /// <summary>
        /// Hiển thị giá bán
        /// </summary>
        [SerializeField]
        public Text txtCost;
        /// <summary>
        /// Nút mua
        /// </summary>
        [SerializeField]
        public Button btnBuy;
        /// <summary>
        /// Biểu tượng tiền tệ
        /// </summary>
        [SerializeField]
        public ImageUIHelper iconUnit;
        /// <summary>
        /// Dữ liệu vật phẩm
        /// </summary>
        ShopItemData Data;
        /// <summary>
        /// Callback khi click nút mua
        /// </summary>
        public Action<ShopItemData, int> OnClickBuyAction;

        void Awake()
        {
            // Purchases go through btnBuy. The item icon does not react to clicks.
            itemView.IsAllowClick = false;
            itemView.IsAutoCreateSelectedFX = false;
        }

        public void SetData(ShopItemData data)
        {
            Data = data;
            itemView.SetData(data, true);
            txtItemName.SetLocalize("ID_GUI_ITEM_NAME_" + data.LocId);
            btnBuy.name = "BuyItem_" + data.GetItemName();
            BCUtils.AddClickListener(btnBuy, "Shop_", OnClickBuy);

            txtCost.text = Utils.ToMoneyFormat(data.Cost);
            iconUnit.SetSprite("h_icon_" + (int)data.ChargeUnit);
        }

        void OnClickBuy()
        {
            BCSound.Api.PlaySound("button3");

            //Check unit đủ tiền mua không
            bool isEnough = BCModel.Api.Player.InfoBase.GetCurencyFromType(Data.ChargeUnit) >= Data.Cost;
            if (!isEnough)
            {
                //Hiển thị thông báo
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_MESSAGE_BUY_ITEM_NOT_ENOUGH_" + Data.ChargeUnit));
                return;
            }

            //Hiển thị view
            BCViewHelper.Api.PopupNotify.Show("BuyItemView", (go) =>
            {
                BCBuyItemView scr = go.GetComponent<BCBuyItemView>();
                if (scr != null)
                {
                    scr.SetData(Data, LanguageManager.api.GetKey("ID_GUI_BUY_ITEM_UPPER"));
                    // This assignment replaces any callback left by an earlier cell, so only the
                    // latest one fires.
                    scr.OnClickOKAction = (quantity) =>
                    {
                        OnClickBuyAction?.Invoke(Data, quantity);
                    };
                }
            }, true);
        }
    }
}
