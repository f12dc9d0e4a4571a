/*
 * Confirmation popup for buying a gun or wing skin. One of the two Init methods fills the image,
 * name, description, price and currency icon, then wires the close and purchase buttons to the
 * matching handler. Purchasing hides the popup first, then calls the buy service. The response
 * goes back to the owning ChangeSkinIngameView as either an error or a success.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BuyItemConfirmationView : MonoBehaviour
    {
        public Button CloseButton;
        public BCDynamicImage ItemImage;
        public ImageUIHelper GradeImage;
        public Text ItemName;
        public Text DescriptionText;
        public Text PurchaseValue;
        public ImageUIHelper PurchaseCurrency;
        public Button PurchaseButton;

        /// <summary>
        /// Only the field for the kind shown is set by its Init, and the purchase handler wired
        /// there reads that field.
        /// </summary>
        public GunKindInfo GunInfo;
        public WingKindInfo WingInfo;

        private ChangeSkinIngameView _skinItemView;

        public void InitPurchaseGunConfirm(GunKindInfo gunInfo, ChangeSkinIngameView skinItemView)
        {
            GunInfo = gunInfo;
            _skinItemView = skinItemView;

            //button
            BCUtils.AddClickListener(CloseButton, this.GetType().Name, OnCloseButtonClick);

            ItemImage.Type = EnumDynamicImageType.Gun;
            ItemImage.SetImage(gunInfo.Asset);
            GradeImage.gameObject.SetActive(true);
            // The grade sprite name is skin_ plus the lowercased grade, so grade A gives skin_a;
            // wings hide the grade image instead.
            GradeImage.SetSprite("skin_" + gunInfo.Grade.ToLower());
            ItemName.text = LanguageManager.api.GetKey(gunInfo.Name);
            DescriptionText.text = LanguageManager.api.GetKey(GunInfo.Description, GunInfo.ParamList);
            PurchaseValue.text = Utils.ToMoneyFormat(gunInfo.Cost);
            PurchaseCurrency.SetSprite("h_icon_" + gunInfo.Currency);
            BCUtils.AddClickListener(PurchaseButton, this.GetType().Name, OnPurchaseButtonClick_Gun);
        }

        public void InitPurchaseWingConfirm(WingKindInfo wingInfo, ChangeSkinIngameView skinItemView)
        {
            WingInfo = wingInfo;
            _skinItemView = skinItemView;

            //button

            BCUtils.AddClickListener(CloseButton, this.GetType().Name, OnCloseButtonClick);

            ItemImage.Type = EnumDynamicImageType.Wing;
            ItemImage.SetImage(WingInfo.Asset2d);
            GradeImage.gameObject.SetActive(false);
            ItemName.text = LanguageManager.api.GetKey(WingInfo.Name);
            DescriptionText.text = LanguageManager.api.GetKey(WingInfo.Description, WingInfo.ParamList);
            PurchaseValue.text = Utils.ToMoneyFormat(wingInfo.Cost);
            PurchaseCurrency.SetSprite("h_icon_" + wingInfo.Currency);
            BCUtils.AddClickListener(PurchaseButton, this.GetType().Name, OnPurchaseButtonClick_Wing);
        }

        private void OnCloseButtonClick()
        {
      // Hides the popup by its registered name, the same name for guns and wings.
      BCViewHelper.Api.PopupNotify.Hide("BuySkinItemConfirm");
        }

        public void OnPurchaseButtonClick_Gun()
        {
            // The popup is hidden before the request is sent, so the result is shown through the
            // skin view.
            OnCloseButtonClick();
            BCGameService.Api.BuyGun(GunInfo.ID, (dataResponse) =>
            {
                int ec = Utils.Get<int>(dataResponse, "ec");

                // A positive ec value is treated as failure, and the whole response is passed on
                // for the message; zero or a negative value counts as success.
                if (ec > 0)//if error
                {
                    _skinItemView.ShowErrorMessage(dataResponse);
                }
                else
                {
                    _skinItemView.BuySkinSuccess();
                }
            });
        }

        public void OnPurchaseButtonClick_Wing()
        {
            OnCloseButtonClick();
            BCGameService.Api.BuyWing(WingInfo.ID, (dataResponse) =>
            {
                int ec = Utils.Get<int>(dataResponse, "ec");

                if (ec > 0)//if error
                {
                    _skinItemView.ShowErrorMessage(dataResponse);
                }
                else
                {
                    _skinItemView.BuySkinSuccess();
                }
            });
        }
    }
}
