/*
 * Acts as the DynamicScroller's delegate for one milestone's rewards. SetData copies the rewards
 * and reloads the scroller. The scroller then asks for the count, a fixed cell width and each
 * cell, which is a recycled BCItemView filled from the list. Receiving is enabled only for Active
 * milestones and calls OnClickReceiveAction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    // The "EventRewardView" popup: the rewards of one event milestone and, while it can be claimed, the receive button.
    public class BCEventRewardView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public DynamicScroller Scroller;
        public BCItemView PrefabItem;
        public Button btnReceive;
        public Button btnClose;

        public Action OnClickReceiveAction;

        private readonly List<ItemData> _rewards = new List<ItemData>();
        /// <summary>
        /// The prefab's width, measured once in Awake; every cell gets this width.
        /// </summary>
        private float _cellWidth;

        void Awake()
        {
            _cellWidth = PrefabItem.GetComponent<RectTransform>().rect.size.x;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(btnReceive, GetType().Name, OnClickReceive);
            BCUtils.AddClickListener(btnClose, GetType().Name, OnClickClose);
        }

        public void SetData(EventMileStoneData data)
        {
            // The button is enabled only for a milestone in the Active state.
            btnReceive.interactable = data.Status == EnumMilestoneStatus.Active;
            _rewards.Clear();
            // The items are copied into this view's own list, which the scroller reads until the
            // next SetData.
            _rewards.AddRange(data.Reward);
            Scroller.ReloadData();
        }

        public void OnClickReceive()
        {
            if (OnClickReceiveAction != null)
            {
                // The button is disabled before the callback so that repeat taps do not send it
                // again; with no callback set, the button is left as it was.
                btnReceive.interactable = false;
                OnClickReceiveAction();
            }
        }

        public void OnClickClose()
        {
            BCViewHelper.Api.PopupNotify.Hide("EventRewardView");
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return _rewards.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellWidth;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            // The scroller returns a recycled or new cell made from PrefabItem; the cast expects a
            // BCItemView.
            BCItemView cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCItemView;
            cellView.SetData(true, _rewards[dataIndex], true);
            return cellView;
        }
    }
}
