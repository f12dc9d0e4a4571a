/*
 * Fills one results row. Trophy sprite and rank text come from the reward tier, while name and PK
 * points come from the result; the currency icon is always the h_pk sprite.
 */
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCPKEndItem : DynamicScrollerCellView
    {
        public ImageUIHelper Cup;
        public Text2 Rank;
        public Text2 Name;
        public Text2 PKPoint;
        public ImageUIHelper Currency;

        public void SetData(BCPKEndData data)
        {
            Cup.SetSprite(data.BaseData.Asset);

            // The rank label key ends with the tier's LocID in upper case.
            Rank.SetLocalize("ID_GUI_PK_ROOM_DESCRIPTION_REWARD_" + data.BaseData.LocID.ToUpper());
            
            Name.text = data.PlayerData.Nick;
            PKPoint.text = Utils.ToMoneyFormat(data.PKPoint);
            Currency.SetSprite("h_pk");
        }
    }
}
