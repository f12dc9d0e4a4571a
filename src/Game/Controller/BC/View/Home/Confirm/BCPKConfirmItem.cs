/*
 * Fills one reward row of the PK room confirmation: a cup sprite, rank text localized from the
 * data's loc ID, the formatted price and a currency icon named after the price currency.
 */
using UnityEngine;
using UnityEngine.UI;
using Studio.BC;

#pragma warning disable 0649
namespace Studio.BC
{
    /// <summary>
    /// Example view price button when create room PK
    /// </summary>
    public class BCPKConfirmItem : MonoBehaviour
    {
        public ImageUIHelper CupImage;
        public Text2 RankText;
        public Text2 PriceText;
        public BCDynamicImage CurrencyImage;

        /// <summary>
        /// Set data for this item
        /// </summary>
        /// <param name="data"></param>
        public void SetData(BCPKPriceData data)
        {
            CupImage.SetSprite(data.Asset);
            RankText.SetLocalize("ID_GUI_PK_ROOM_DESCRIPTION_REWARD_" + data.LocID);
            PriceText.text = Utils.ToMoneyFormat(data.Price);

            CurrencyImage.Type = EnumDynamicImageType.Currency;
            CurrencyImage.SetImage("h_icon_" + data.PriceCurrency);

            // The icon is first sized to its sprite's native pixels, then scaled to 0.75, so its
            // final size follows the sprite.
            CurrencyImage.gameObject.GetComponent<Image>().SetNativeSize();
            CurrencyImage.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
        }
    }
}
#pragma warning restore 0649
