/*
 * Shows a list of reward items in a scrolling popup. SetData copies the items into ListReward and
 * reloads the scroller. The scroller then calls back through the delegate methods for the count, a
 * fixed cell width and a BCItemView for each index. Awake measures the cell width from the prefab,
 * hides the prefab and hooks up the delegate and the close button, so it must run before the
 * scroller asks for cells.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    public class BCSuiteRewardView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public Button CloseButton;
        public DynamicScroller Scroller;
        public BCItemView PrefabItem;

        float _cellWidth;
        private List<ItemData> _listReward;
        /// <summary>
        /// Created on first access, so the delegate methods can read it before any SetData call and
        /// see zero items.
        /// </summary>
        public List<ItemData> ListReward
        {
            get
            {
                if (_listReward == null)
                {
                    _listReward = new List<ItemData>();
                }
                return _listReward;
            }
        }

        public void SetData(List<ItemData> listItemData)
        {
            // Clearing first replaces the previous rewards instead of appending to them. Copying
            // the items means later changes to the caller's list do not reach the scroller.
            ListReward.Clear();
            ListReward.AddRange(listItemData);
            Scroller.ReloadData(true);
        }

        void OnCloseButtonClick()
        {
            BCViewHelper.Api.PopupNotify.Hide("SuiteRewardItemView");
            
        }


        #region DynamicScroller delegate
        public int GetCellCount(DynamicScroller scroller)
        {
            return ListReward.Count;
        }


        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellWidth;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCItemView view = scroller.GetCellView(PrefabItem, dataIndex) as BCItemView;
            view.SetData(true, ListReward[dataIndex], true);
            return view;
        }


        #endregion

        #region Unity method
        void Awake()
        {
            // Every cell uses the prefab's width, so all items are laid out at one size.
            _cellWidth = PrefabItem.GetComponent<RectTransform>().rect.size.x;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(CloseButton, this.GetType().Name, OnCloseButtonClick);
        }
        #endregion
    }
}
