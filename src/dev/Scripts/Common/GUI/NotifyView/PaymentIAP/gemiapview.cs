/*
 * Init must run first: it stores the unit and close callback, titles the popup, and fetches the
 * IAP list behind the loading screen. The answer is parsed into _data, and SetItems rebuilds the
 * rows from the gem or gold list. Buying takes two calls in turn: iapGetToken gets a receipt for
 * the product, then PaymentIAP sends it. The loading screen stays up across both calls and closes
 * on failure or once the server answers. Closing hides the popup and then runs the callback given
 * to Init.
 */
using System;
using System.Collections.Generic;
using Studio;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

// The "GemView" top-up popup: lists the lobby's IAP packs of the chosen unit (gem or gold) as PurchaseItemView rows; a row buys
// its product through BCGameController's IAP path and, once paid, sends the receipt (PAYMENT_IAP) so the server credits the pack.
public class gemiapview : MonoBehaviour
{
    public Text txtTitle;
    public Button btnClose;
    public Button btnVip;
    public Transform content;
    public GameObject itemTemplate;

    /// <summary>
    /// The EnumChargeUnit value given to Init, stored as an int.
    /// </summary>
    private int _unit;
    private Action _onCloseAction;
    private PurchaseFullData _data = new PurchaseFullData();
    private List<GameObject> _rows = new List<GameObject>();

    private bool IsGem
    {
        // Only Gold (1) counts as gold; units 0, 2, 3 and 4 all take the gem title and list.
        get { return _unit != (int)EnumChargeUnit.Gold; }
    }

    void Awake()
    {
        BCUtils.AddClickListener(btnClose, GetType().Name, OnClickClose);
        BCUtils.AddClickListener(btnVip, GetType().Name, OnClickVip);
    }

    public void Init(GameObject go, int unit, Action onCloseAction)
    {
        _unit = unit;
        _onCloseAction = onCloseAction;
        txtTitle.text = LanguageManager.api.GetKey(IsGem ? paymentkey.ID_GUI_PURCHASE_GEM_UPPER : "ID_GUI_PURCHASE_GOLD_UPPER");
        BCViewHelper.Api.ShowLoading();
        BCGameService.Api.GetListPaymentIAPInfo(delegate (Dictionary<string, object> response)
        {
            BCViewHelper.Api.HideLoading();
            _data.Parse(response);
            SetItems(IsGem ? _data.gems : _data.golds);
        });
    }

    private void SetItems(List<PurchaseItemData> list)
    {
        // Rows from an earlier Init are destroyed first, so reopening does not stack duplicates.
        foreach (var row in _rows)
        {
            Destroy(row);
        }
        _rows.Clear();
        foreach (var data in list)
        {
            // Each row is a clone of the template, parented to content, turned on and named after
            // its product id.
            GameObject row = Instantiate(itemTemplate, content);
            row.name = data.ProductId;
            row.SetActive(true);
            PurchaseItemView item = new PurchaseItemView();
            item.OnClickPurchaseAction = OnClickPurchase;
            item.SetData(data, row);
            _rows.Add(row);
        }
    }

    private void OnClickPurchase(PurchaseItemView item)
    {
        PurchaseItemData data = item.Data;
        BCViewHelper.Api.ShowLoading();
        // The row's ProductId goes to the store step, and its Id goes to the server step together
        // with the receipt id.
        BCGameController.Api.iapGetToken(data.ProductId, IsGem, delegate (bool isSuccess, string receiptId)
        {
            if (!isSuccess)
            {
                // On store failure the server is never called.
                BCViewHelper.Api.HideLoading();
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_MESSAGE_PURCHASE_FAILED"));
                return;
            }
            BCGameService.Api.PaymentIAP(data.Id, receiptId, delegate (Dictionary<string, object> response)
            {
                BCViewHelper.Api.HideLoading();
                // The success message does not depend on the contents of the server's response.
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(paymentkey.ID_MESSAGE_PURCHASE_SUCCESS));
            });
        });
    }

    public void OnClickVip()
    {
        BCGameController.Api.ShowVipInfo();
    }

    public void OnClickClose()
    {
        BCViewHelper.Api.PopupNotify.Hide("GemView");
        // The callback runs after the popup is hidden and is skipped when Init got null.
        if (_onCloseAction != null)
        {
            _onCloseAction();
        }
    }
}
