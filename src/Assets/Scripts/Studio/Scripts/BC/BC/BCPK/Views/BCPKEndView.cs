/*
 * Results popup that lists end-of-match rows in a DynamicScroller. SetData looks up each row's
 * reward tier in the cached config for BCPKController.Api.PKID, then reloads the scroller. The
 * scroller then calls back GetCellCount, GetCellSize and GetCellView, because this view is its
 * delegate. Both buttons close through the same handler, which runs the stored callback and hides
 * the popup.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCPKEndView : MonoBehaviour,IDynamicScrollerDelegate
    {
        
        public DynamicScroller Scroller;
        public BCPKEndItem PrefabItem;
        public Button CloseButton;
        public Button AcceptButton;
        
        private float _cellHeight;
        private List<BCPKEndData> _listEndData;
        public Action OnCloseCompleteAction;
        
        private void Awake()
        {
            // Height is measured from the prefab before it is hidden; every row uses this one
            // size.
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(CloseButton,GetType().Name, OnCloseButtonClick);
            BCUtils.AddClickListener(AcceptButton,GetType().Name, OnCloseButtonClick);
        }
        
        public void SetData(Dictionary<string, object> data, Action onCompleteCloseAction)
        {
            OnCloseCompleteAction = onCompleteCloseAction;
            var items = Utils.Get<List<object>>(data, "items");
            // The old rows are cleared so repeated SetData calls don't pile up entries.
            ListEndData.Clear();
            foreach (Dictionary<string, object> dataObj in items)
            {
                var id = Utils.Get<int>(dataObj, "id");
                // The dictionary indexers throw if PKID or the row id is missing from the cached
                // config.
                var baseData = BCCache.Api.DataConfig.PKData[BCPKController.Api.PKID].PricePool[id];
                ListEndData.Add(new BCPKEndData().Parse(baseData,dataObj));
            }
            Scroller.ReloadData();
        }
        
        public void OnCloseButtonClick()
        {
            // The stored callback runs before the popup hides; the controller passes Leave here.
            if (OnCloseCompleteAction != null) OnCloseCompleteAction();
            BCViewHelper.Api.PopupNotify.Hide("PKEndView");
        }

        /// <summary>
        /// Created lazily so it exists whichever of SetData or the scroller callbacks reaches it
        /// first.
        /// </summary>
        public List<BCPKEndData> ListEndData
        {
            get
            {
                if (_listEndData ==  null)
                {
                    _listEndData = new List<BCPKEndData>();
                }
                return _listEndData;
            }
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return ListEndData.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            var cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCPKEndItem;
            cellView.SetData(ListEndData[dataIndex]);
            return cellView;
        }
    }
}
