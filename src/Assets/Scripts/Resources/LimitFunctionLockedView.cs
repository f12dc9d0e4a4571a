/*
 * Badge for a locked function that shows which requirement is still missing. One of two anchors is
 * chosen by alignment, and its Text is set to the VIP or level requirement.
 */
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

public class LimitFunctionLockedView : MonoBehaviour
{
    public GameObject goCenter;
    public GameObject goBotLeft;
    [HideInInspector]
    public EnumLimitFunctionAlignment Align;

    public void SetData(LimitFunctionData data, EnumLimitFunctionAlignment align)
    {
        goCenter.gameObject.SetActive(false);
        goBotLeft.gameObject.SetActive(false);

        GameObject go = null;
        // Center uses goCenter and BottomCenter uses goBotLeft. Both anchors were hidden first, so
        // only the chosen one shows.
        switch (align)
        {
            case EnumLimitFunctionAlignment.Center:
                go = goCenter;
                break;
            case EnumLimitFunctionAlignment.BottomCenter:
                go = goBotLeft;
                break;
            default:
                break;
        }
        go.gameObject.SetActive(true);
        var txtLv = go.GetComponentInChildren<Text>();

        if (txtLv == null) return;

        // An unmet VIP requirement takes precedence. Example: a VipLeveUnlock of 3 with the player
        // at VIP 1 shows "V3"; otherwise the text reads, for example, "LV.10".
        if (BCModel.Api.Player.InfoBase.VIPLevel < data.VipLeveUnlock)
        {
            txtLv.text = "V" + data.VipLeveUnlock;
        } else
        {
            txtLv.text = "LV." + data.LevelUnlock.ToString();
        }
    }
}
