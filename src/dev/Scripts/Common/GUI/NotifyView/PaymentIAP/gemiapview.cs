using System;
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

// The "GemView" top-up popup: sells the store product of the chosen unit (gem or gold) through BCGameController's IAP path.
public class gemiapview : MonoBehaviour
{
    public Text txtTitle;
    public Button btnBuy;
    public Button btnClose;
    public Button btnVip;
    public string GemProductId = "gem_1";
    public string GoldProductId = "gold_1";

    private int _unit;
    private Action _onCloseAction;

    private bool IsGem
    {
        get { return _unit != (int)EnumChargeUnit.Gold; }
    }

    void Awake()
    {
        BCUtils.AddClickListener(btnBuy, GetType().Name, OnClickBuy);
        BCUtils.AddClickListener(btnClose, GetType().Name, OnClickClose);
        BCUtils.AddClickListener(btnVip, GetType().Name, OnClickVip);
    }

    public void Init(GameObject go, int unit, Action onCloseAction)
    {
        _unit = unit;
        _onCloseAction = onCloseAction;
        txtTitle.text = LanguageManager.api.GetKey(IsGem ? paymentkey.ID_GUI_PURCHASE_GEM_UPPER : "ID_GUI_PURCHASE_GOLD_UPPER");
    }

    public void OnClickBuy()
    {
        BCViewHelper.Api.ShowLoading();
        BCGameController.Api.iapGetToken(IsGem ? GemProductId : GoldProductId, IsGem, delegate (bool isSuccess, string receiptId)
        {
            BCViewHelper.Api.HideLoading();
            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(isSuccess ? paymentkey.ID_MESSAGE_PURCHASE_SUCCESS : "ID_MESSAGE_PURCHASE_FAILED"));
        });
    }

    public void OnClickVip()
    {
        BCGameController.Api.ShowVipInfo();
    }

    public void OnClickClose()
    {
        BCViewHelper.Api.PopupNotify.Hide("GemView");
        if (_onCloseAction != null)
        {
            _onCloseAction();
        }
    }
}
