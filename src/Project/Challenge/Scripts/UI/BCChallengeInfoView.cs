/*
 * Fills the challenge description tab: trophy image, entry fee icon and amount, battle duration,
 * join limit and localized text, and shows the tab.
 */
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

public class BCChallengeInfoView : MonoBehaviour
{
    public BCDynamicImage iconTrophy;
    public Image iconRegisterCurrency;
    public Text txtGold;
    public Text txtTime;
    public Text txtLimitJoin;
    public Text2 txtDesc;
    
    public void SetData(ChallengeData data)
    {
        gameObject.SetActive(true);
        
        iconTrophy.SetImage(data.Trophy);
        // The sprite name comes from the fee type's numeric value; a value of 3 gives h_icon_3.
        // SetNativeSize then fits the image to that sprite.
        iconRegisterCurrency.GetComponent<ImageUIHelper>().SetSprite("h_icon_" + (int)data.RegisterFeeType);
        iconRegisterCurrency.SetNativeSize();
        txtGold.text = data.RegisterFee.ToString();
        txtTime.text = BCUtils.GetTimeFormat(data.BattleDuration);
        // A MaxJoinTime of zero or less is shown as the localized unlimited label.
        if (data.MaxJoinTime > 0)
        {
            txtLimitJoin.text = data.MaxJoinTime.ToString();
        }
        else
        {
            txtLimitJoin.text = LanguageManager.api.GetKey("ID_GUI_UNLIMITED");
        }

        // The description key is built from LocId.
        txtDesc.SetLocalize("ID_GUI_CHALLENGE_DESC_" + data.LocId);
    }
}
