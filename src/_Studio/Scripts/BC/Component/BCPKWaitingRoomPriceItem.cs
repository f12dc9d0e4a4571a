/*
 * Fills one reward-pool row with the cup sprite, a localized rank label, the formatted prize
 * amount and the currency icon.
 */
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;
using Spine.Unity;
namespace Studio.BC
{
    public class BCPKWaitingRoomPriceItem : DynamicScrollerCellView
    {
        public ImageUIHelper CupImage;
        public Text2 RankText;
        public Text PriceText;
        public BCDynamicImage PriceCurrencyImage;
        private BCPKPriceData _data;

        public void SetData(BCPKPriceData data)
        {
            _data = data;
            CupImage.SetSprite(_data.Asset);
            // The key ends with the upper-cased LocID; for example, LocID "first" gives
            // ID_GUI_PK_ROOM_DESCRIPTION_REWARD_FIRST.
            var locID = "ID_GUI_PK_ROOM_DESCRIPTION_REWARD_" + data.LocID.ToUpper();
            RankText.SetLocalize(locID);

            PriceText.text = Utils.ToMoneyFormat(data.Price);
            PriceCurrencyImage.Type = EnumDynamicImageType.Currency;
            // The icon name is "h_icon_" followed by the currency value from the data.
            PriceCurrencyImage.SetImage("h_icon_" + data.PriceCurrency);
        }
    }
}
