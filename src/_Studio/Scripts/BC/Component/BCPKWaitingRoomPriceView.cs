/*
 * Lists a PK match's reward pool in a dynamic scroller. SetData copies the pool's entries into
 * ListPrice and reloads. The scroller then calls back for the row count, a fixed row height and a
 * recycled cell, which is filled from ListPrice at the same index.
 */
using System.Collections.Generic;
using UnityEngine;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    public class BCPKWaitingRoomPriceView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public DynamicScroller Scroller;
        public BCPKWaitingRoomPriceItem PrefabItem;
        private float _cellHeight;
        private List<BCPKPriceData> _listPrice;

        public List<BCPKPriceData> ListPrice
        {
            get
            {
                if (_listPrice == null)
                {
                    _listPrice = new List<BCPKPriceData>();
                }
                return _listPrice;
            }
        }

        /// <summary>
        /// Measures the template row once and hides it, so every row uses that height and the
        /// template never shows in the list. Setting Delegate makes later reloads call back into
        /// this view.
        /// </summary>
        void Awake()
        {
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
        }

        public void SetData(Dictionary<int, BCPKPriceData> listData, Currency rewardCurrency)
        {
            ListPrice.Clear();
            // Rows follow the dictionary's enumeration order of values, not a sort by key.
            ListPrice.AddRange(listData.Values);
            Scroller.ReloadData(true);
        }

        #region IDynamicScrollerDelegate Methods

        public int GetCellCount(DynamicScroller scroller)
        {
            return ListPrice.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCPKWaitingRoomPriceItem cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCPKWaitingRoomPriceItem;
            cellView.SetData(ListPrice[dataIndex]);
            return cellView;
        }

        #endregion
    }
}
