/*
 * Shows a notice for a gun or wing identified by ID and type, and can also offer to buy it. Init
 * reads the item's name, cost and currency from the skin config and keeps the cost and currency
 * for the purchase check. Closing reports the ID and type through OnResetDefaultEquiment before
 * closing. Buying checks the player's balance and calls the matching buy service. Its callback
 * sets the item's exp_value to 0 in the player info, hides loading and closes.
 */
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCEquipmentExpNotifyView : BaseView
    {
        public Text ItemNameText;
        public Text CostText;
        public ImageUIHelper UnitImageUiHelper;
        public BCItemView ItemView;
        public Text2 DescText2;
        public RectTransform Rect;
        public GameObject BuyGroupGo;

        public int Id;
        public EQUIPMENT_TYPE Type;

        /// <summary>
        /// Cost and currency cached by Init for the affordability check in OnBuyButtonClick.
        /// </summary>
        long _cost;
        EnumChargeUnit _currency;

        public System.Action<int , int> OnResetDefaultEquiment;

        public void Init(int id, EQUIPMENT_TYPE type, bool canBuy)
        {
            Id = id;
            Type = type;

            DescText2.SetLocalize(!canBuy ? "ID_GUI_EQUIMENT_NOTIFY_DESC_NOTBUY" : "ID_GUI_EQUIMENT_NOTIFY_DESC");
            // The panel is 450 units tall with the buy group shown and 300 without it.
            Rect.sizeDelta = new Vector2(600f, canBuy ? 450 : 300);
            BuyGroupGo.SetActive(canBuy);
            switch (type)
            {
                case EQUIPMENT_TYPE.GUN:
                    GunKindInfo gunKind = BCCache.Api.DataConfig.Skins.GetGunBaseOnGunID(id);
                    ItemNameText.text = LanguageManager.api.GetKey(gunKind.Name);
                    _cost = gunKind.Cost;
                    // Currency comes from config as an int and is cast to the enum, and the same
                    // int builds the icon sprite name.
                    _currency = (EnumChargeUnit)gunKind.Currency;
                    CostText.text = Utils.ToMoneyFormat(_cost);
                    UnitImageUiHelper.SetSprite("h_icon_" + gunKind.Currency, true);
                    ItemView.Item.Type = EnumDynamicImageType.Gun;
                    ItemView.SetData(gunKind.Asset);
                    break;
                case EQUIPMENT_TYPE.WING:
                    WingKindInfo wingKind = BCCache.Api.DataConfig.Skins.GetWingBaseOnWingID(id);
                    
                    _cost = wingKind.Cost;
                    _currency = (EnumChargeUnit)wingKind.Currency;
                    ItemNameText.text = LanguageManager.api.GetKey(wingKind.Name);
                    CostText.text = Utils.ToMoneyFormat(wingKind.Cost);
                    UnitImageUiHelper.SetSprite("h_icon_" + wingKind.Currency, true);
                    ItemView.Item.Type = EnumDynamicImageType.Wing;
                    // Wings use their 2D asset for the item image, while guns use Asset.
                    ItemView.SetData(wingKind.Asset2d);
                    break;
            }
        }

        public void OnCloseButtonClick()
        {
            if (OnResetDefaultEquiment != null)
                OnResetDefaultEquiment(Id,(int)Type);
            Close();
        }

        public void OnBuyButtonClick()
        {
            // When the balance is too low, a message key built from the currency enum's name is
            // shown, and the method stops before any loading or request.
            bool isEnough = BCModel.Api.Player.InfoBase.GetCurencyFromType(_currency) >= _cost;
            if (!isEnough)
            {
                BCViewHelper.Api.ShowMessageBox(
                    LanguageManager.api.GetKey("ID_MESSAGE_BUY_ITEM_NOT_ENOUGH_" + _currency), null);
                return;
            }

            switch (Type)
            {
                case EQUIPMENT_TYPE.GUN:
                    BCViewHelper.Api.ShowLoading();
                    BCGameService.Api.BuyGun(Id, (data) =>
                    {
                        // The callback does not read data before it records exp_value 0 for this
                        // item and closes the view.
                        BCModel.Api.Player.InfoBase.UpdateExpValueEquiment(new Dictionary<string, object>
                        {
                            {"id",Id},
                            {"type",(int)Type},
                            {"exp_value",0}
                        });
                        BCViewHelper.Api.HideLoading();
                        Close();
                    });
                    break;
                case EQUIPMENT_TYPE.WING:
                    BCViewHelper.Api.ShowLoading();
                    BCGameService.Api.BuyWing(Id, (data) =>
                    {
                        BCModel.Api.Player.InfoBase.UpdateExpValueEquiment(new Dictionary<string, object>
                        {
                            {"id",Id},
                            {"type",(int)Type},
                            {"exp_value",0}
                        });
                        BCViewHelper.Api.HideLoading();
                        Close();
                    });
                    break;
            }
        }
    }
}
