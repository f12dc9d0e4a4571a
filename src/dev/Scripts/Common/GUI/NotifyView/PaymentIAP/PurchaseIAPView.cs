/*
 * Models in-app purchase offers and binds one offer to its UI row. PurchaseFullData splits a
 * response dictionary into gem and gold lists of PurchaseItemData. Each PurchaseItemData parses
 * its own fields and derives a discount ratio. PurchaseItemView finds its child widgets once,
 * shows prices, discount and banner, and reports purchase clicks through OnClickPurchaseAction.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;
using Studio;
using Studio.BC;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// String keys and names used by the purchase screens.
/// </summary>
internal class paymentkey
{
    public const string ID_GUI_PURCHASE_GEM_UPPER = "ID_GUI_PURCHASE_GEM_UPPER";
    public const string ID_MESSAGE_PURCHASE_SUCCESS = "ID_MESSAGE_PURCHASE_SUCCESS";
    public const string viewName = "gemview";
    public const string is_discount = "is_discount";
    public const string receip = "receipt";
    public const string banner_img = "gem_";

    public const string GET_LIST_PAYMENT_IAP_INFO = "GET_LIST_PAYMENT_IAP_INFO";
    public const string PAYMENT_IAP = "PAYMENT_IAP";
}

class PurchaseFullData
{
    public PurchaseFullData() { }

    public PurchaseFullData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    private List<PurchaseItemData> _gems;
    public List<PurchaseItemData> gems
    {
        get
        {
            if (_gems == null)
                _gems = new List<PurchaseItemData>();
            return _gems;
        }
    }

    private List<PurchaseItemData> _golds;
    public List<PurchaseItemData> golds
    {
        get
        {
            if (_golds == null)
                _golds = new List<PurchaseItemData>();
            return _golds;
        }
    }

    public void Parse(Dictionary<string, object> data)
    {
        // Both lists are cleared first, so parsing again replaces the previous contents.
        gems.Clear();
        golds.Clear();

        List<object> _gems = Studio.Utils.Get<List<object>>(data, "gem", true);
        if (_gems != null)
        {
            // Each element must be a Dictionary<string, object>; the foreach cast throws
            // InvalidCastException for any other type.
            foreach (Dictionary<string, object> t in _gems)
            {
                gems.Add(new PurchaseItemData(t));
            }
        }

        List<object> _golds = Studio.Utils.Get<List<object>>(data, "gold", true);
        if (_golds != null)
        {
            foreach (Dictionary<string, object> t in _golds)
            {
                golds.Add(new PurchaseItemData(t));
            }
        }
    }
}

class PurchaseItemData
{
    public int Id;
    public int Cost;
    public int CostDiscount;
    public float PercentDiscount;
    public int Status;
    public bool IsDiscount;
    public string Unit;
    public string ProductId;

    public PurchaseItemData() { }

    public PurchaseItemData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    private ItemData _item;
    public ItemData Item
    {
        get
        {
            if (_item == null)
                _item = new ItemData();
            return _item;
        }
    }

    /// <summary>
    /// Only keys that are present are assigned. Absent keys keep the default or any value from an
    /// earlier Parse.
    /// </summary>
    public void Parse(Dictionary<string, object> data)
    {
        if (data.ContainsKey("id")) Id = Studio.Utils.Get<int>(data, "id", true);
        if (data.ContainsKey("cost_original")) Cost = Studio.Utils.Get<int>(data, "cost_original", true);
        if (data.ContainsKey("cost_discount")) CostDiscount = Studio.Utils.Get<int>(data, "cost_discount", true);
        // This runs after both prices are read. For example, cost_original 100 and cost_discount
        // 80 give 1 − 0.8 = 0.2, shown as "-20%". If either price is 0, PercentDiscount is not
        // changed.
        if (CostDiscount > 0 && Cost > 0)
        {
            PercentDiscount = 1 - ((float)CostDiscount / (float)Cost);
        }
        if (data.ContainsKey("status")) Status = Studio.Utils.Get<int>(data, "status", true);
        if (data.ContainsKey("unit")) Unit = Studio.Utils.Get<string>(data, "unit", true);
        if (data.ContainsKey("is_discount")) IsDiscount = Studio.Utils.ToBool(Studio.Utils.Get<int>(data, "is_discount", true));

        if (data.ContainsKey("asset"))
        {
            Item.Asset = Studio.Utils.Get<string>(data, "asset", true);
            // quantity is read only when asset is present.
            Item.Quantity = Studio.Utils.Get<int>(data, "quantity", true);
        }

        if (data.ContainsKey("productId")) ProductId = Studio.Utils.Get<string>(data, "productId", true);
    }

    public string GetItemName()
    {
        // Example: ProductId "p1", quantity 100, cost 20 and unit "USD" give "ProductId:
        // p1_quantity: x100_cost: 20USD". There is no space before the unit.
        var tmp = "ProductId: " + ProductId;
        tmp += "_quantity: x" + Item.Quantity;
        tmp += "_cost: " + Cost + Unit;
        return tmp;
    }
}

class PurchaseItemView
{
    private BCItemView itemView;
    private ImageUIHelper imgBanner;
    private Text txtDiscountPercent;
    private Text txtCostDiscount;
    private Text txtCost;
    private Text TxtQuantity;
    private Button btnPurchase;
    public System.Action<PurchaseItemView> OnClickPurchaseAction;

    public PurchaseItemData Data;

    private GameObject gameObject;

    public PurchaseItemView() { }

    /// <summary>
    /// Lookups run once, because the itemView guard skips later calls. Each child path must exist,
    /// or GetComponent is called on a null Transform.
    /// </summary>
    private void Init(GameObject go)
    {
        if (itemView != null || go == null)
            return;

        gameObject = go;
        itemView = go.transform.Find("itemView").GetComponent<BCItemView>();
        imgBanner = go.transform.Find("banner").GetComponent<ImageUIHelper>();
        txtDiscountPercent = imgBanner.transform.Find("DiscountPercent").GetComponent<Text>();
        txtCostDiscount = go.transform.Find("txtCostDiscount").GetComponent<Text>();
        btnPurchase = go.transform.Find("btnPurchase").GetComponent<Button>();
        txtCost = btnPurchase.transform.Find("txtCost").GetComponent<Text>();
        TxtQuantity = go.transform.Find("txtQuanlity").GetComponent<Text>();
    }

    private void OnClickPurchase()
    {
        if (OnClickPurchaseAction != null)
            OnClickPurchaseAction(this);
    }

    public void SetData(PurchaseItemData data, GameObject go = null)
    {
        // With no bound object and no go, SetData returns without storing the data.
        if (gameObject == null)
        {
            if (go == null)
                return;
            Init(go);
        }

        Data = data;

        itemView.SetData(data.Item, true, false, false);
        btnPurchase.name = data.GetItemName();

        BCUtils.AddClickListener(btnPurchase, GetType().Name, OnClickPurchase);

        TxtQuantity.text = "x" + Studio.Utils.ToMoneyFormat(data.Item.Quantity);


        // The second price text is shown only for discounted offers.
        txtCostDiscount.gameObject.SetActive(Data.IsDiscount);

        if (Data.PercentDiscount > 0 && Data.IsDiscount)
        {
            txtDiscountPercent.gameObject.SetActive(true);
            txtDiscountPercent.text = "-" + (int)(data.PercentDiscount * 100) + "%";

            // When discounted, the button shows the discounted price and the second text shows the
            // original. Otherwise the button shows the original price.
            txtCost.text = Studio.Utils.ToMoneyFormat(data.CostDiscount) + " " + data.Unit;
            txtCostDiscount.text = Studio.Utils.ToMoneyFormat(data.Cost) + " " + data.Unit;
        }
        else
        {
            txtDiscountPercent.gameObject.SetActive(false);
            txtCost.text = Studio.Utils.ToMoneyFormat(data.Cost) + " " + data.Unit;
            txtCostDiscount.text = Studio.Utils.ToMoneyFormat(data.CostDiscount) + " " + data.Unit;
        }

        if (data.Status > 0)
        {
            imgBanner.gameObject.SetActive(true);
            // The sprite name is the prefix plus the status; for example, status 2 gives "gem_2".
            // A status of 0 or less hides the banner.
            var url = paymentkey.banner_img + Data.Status;
            imgBanner.SetSprite(url);
        }
        else
        {
            imgBanner.gameObject.SetActive(false);
        }
    }
}
