/*
 * Shop screen that lists purchasable items by currency tab in a dynamic scroller. Each tab routes
 * its clicks to OnClickTab, which rebuilds the shared items list from the cached shop config and
 * reloads the scroller. The scroller then calls GetCellCount, GetCellSize and GetCellView, which
 * all read that same list. A cell's buy action comes back to OnClickBuyItem, which sends the
 * purchase request while a loading indicator is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using WELRALIX.DynamicScroller;
using System.Linq;
using System;

namespace Studio.BC
{
	public class BCShopView : BaseView, IDynamicScrollerDelegate
	{
		      
        /// <summary>
        /// Scroller
        /// </summary>
        [SerializeField]
        public DynamicScroller Scroller;
        /// <summary>
        /// Item cell
        /// </summary>
        [SerializeField]
        public BCShopCellView prefabItem;
        /// <summary>
        /// Charge view gói vàng/gem
        /// </summary>
        [SerializeField]
        public BCChargeView Charge;
        /// <summary>
        /// Danh sách tab
        /// </summary>
        public List<BCTabView> Tabs;
        /// <summary>
        /// Dữ liệu của vật phẩm cửa hàng
        /// </summary>
        private List<ShopItemData> _items;
        /// <summary>
        /// Size cell
        /// </summary>
        float cellSize;

        /// <summary>
        /// Tab đang chọn
        /// </summary>
        EnumFeature LastTab;

        /// <summary>
        /// The list is created on first access, so the delegate methods and OnClickTab can use it
        /// before any data is loaded.
        /// </summary>
        List<ShopItemData> items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<ShopItemData>();
                }
                return _items;
            }
        }

        protected override void Awake()
        {
            
            foreach (var tab in Tabs)
            {
                tab.OnClickAction = OnClickTab;
            }
            // The row height comes from the prefab's RectTransform, falling back to 110 when it
            // reads as zero.
            cellSize = prefabItem.GetComponent<RectTransform>().rect.size.y;
            if (cellSize == 0)
            {
                cellSize = 110;
            }
            // The prefab serves as the template for recycled cells and stays hidden itself;
            // GetCellView reactivates each cell it hands out.
            prefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
        }

        protected override void OnEnable()
		{
            // Each enable selects the first tab, so Tabs must hold at least one entry.
            OnClickTab(Tabs[0]);
        }

        void OnClickTab(BCTabView tab)
        {
            BCSound.Api.PlaySound("change");
            // Clicking the tab that is already current only plays the sound and leaves selection
            // and list unchanged; LastTab keeps its value while the view is disabled.
            if (LastTab.Equals(tab.Type))
            {
                return;
            }
            LastTab = tab.Type;
            //Select tab
            foreach (var item in Tabs)
            {
                item.EnableSelected(false);
            }
            tab.EnableSelected(true);
            //Show items
            //Loại tiền tệ
            items.Clear();

            // Each shop tab keeps the config entries of its charge unit that are not hidden; any
            // other tab type leaves the list empty, so the scroller shows no rows.
            switch (tab.Type)
            {
                case EnumFeature.ShopGold:
                    var goldData = BCCache.Api.DataConfig.Shop.ToList().FindAll(x => x.ChargeUnit == EnumChargeUnit.Gold);
                    items.AddRange(goldData.FindAll(x => (x.IsHidden == false)));
                    break;
                case EnumFeature.ShopDiamond:
                    var diamondData = BCCache.Api.DataConfig.Shop.ToList().FindAll(x => x.ChargeUnit == EnumChargeUnit.Diamond);
                    items.AddRange(diamondData.FindAll(x => (x.IsHidden == false)));
                    break;
                case EnumFeature.ShopTicket:
                    var ticketData = BCCache.Api.DataConfig.Shop.ToList().FindAll(x => x.ChargeUnit == EnumChargeUnit.Ticket);
                    items.AddRange(ticketData.FindAll(x => (x.IsHidden == false)));
                    break;
                case EnumFeature.ShopMedal:
                    var medalData = BCCache.Api.DataConfig.Shop.ToList().FindAll(x => x.ChargeUnit == (EnumChargeUnit.Medal));
                    items.AddRange(medalData.FindAll(x => (x.IsHidden == false)));
                    break;
                default:
                    break;
            }
            Scroller.ReloadData();
        }

        #region DynamicScroller Delegate

        public int GetCellCount(DynamicScroller scroller)
        {
            return items.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return cellSize;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCShopCellView cellView = scroller.GetCellView(prefabItem, dataIndex) as BCShopCellView;
            cellView.gameObject.SetActive(true);
            cellView.SetData(items[dataIndex]);

            // The action is reassigned on every fetch because cells are recycled across rows.
            cellView.OnClickBuyAction = OnClickBuyItem;
            return cellView;
        }

        #endregion

        void OnClickBuyItem(ShopItemData item, int quantity)
        {
            BCViewHelper.Api.ShowLoading();
            BCSound.Api.PlaySound("button3");
            BCGameService.Api.BuyShopItem(item.Id, quantity, (response) =>
            {
                // The loading indicator is hidden whatever the response holds; this view does
                // nothing else with the response.
                BCViewHelper.Api.HideLoading();
            });
        }

        public void OnClickClose()
        {
            BCViewHelper.Api.Popup.Hide("ShopView");
        }
    }
}
