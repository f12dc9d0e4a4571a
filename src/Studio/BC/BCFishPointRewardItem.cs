/*
 * One milestone row of the fish point event: a medal, the player's points against the required
 * points, a receive button and a nested scroller of reward items. The row does not claim rewards
 * itself. Its button raises OnClickReceiveAction, which BCFishPointView assigns when it hands out
 * the cell, and which passes the row back so the view can use its Data, button and inner scroller.
 */
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCFishPointRewardItem : DynamicScrollerCellView, IDynamicScrollerDelegate
    {
        public ImageUIHelper Medal;
        public Text2 Point;
        public Button ReceiveButton;
        public Text2 ReceiveText;

        public FishPointRewardData Data;
        public Action<BCFishPointRewardItem> OnClickReceiveAction;
        public DynamicScroller Scroller;
        public BCItemView PrefabItem;
        private float _cellWidth;
        private List<ItemData> _listReward;
        
        public void SetData(FishPointRewardData data)
        {
            Data = data;
            // After a claim, BCFishPointView attaches a pooled effect named gift_open under the
            // receive button; it is returned to the pool here so that a row filled again does not
            // keep showing the effect from an earlier claim.
            Transform fxRecieveReward = ReceiveButton.transform.Find("gift_open");
            if (fxRecieveReward != null)
            {
                BCObjectPool.Api.PushEffect("gift_open", fxRecieveReward.gameObject);
            }
            Medal.SetSprite(data.BaseData.MedalAsset);
            Point.SetLocalize("ID_GUI_EVENT_FISH_POINT_USER_REQUIRE_POINT", Utils.ToMoneyFormat(data.CurrentPoint).ToString(), Utils.ToMoneyFormat(data.BaseData.MileStoneValue).ToString());
            // Only Active milestones can be claimed; None also shows the receive text but with the
            // button disabled, and Received shows the already-received text.
            ReceiveButton.interactable = (data.BaseData.Status == EnumMilestoneStatus.Active);
            switch (data.BaseData.Status)
            {
                case EnumMilestoneStatus.None:
                case EnumMilestoneStatus.Active:
                    ReceiveText.SetLocalize("ID_GUI_RECEIVE");
                    break;
                case EnumMilestoneStatus.Received:
                    ReceiveText.SetLocalize("ID_GUI_ALREADY_RECEIVE");
                    break;
            }
            ListReward.Clear();
            ListReward.AddRange(data.BaseData.Reward);
            Scroller.ReloadData();
        }
        public void OnReceiveButtonClick()
        {
            if (OnClickReceiveAction != null)
            {
                OnClickReceiveAction(this);
            }
        }
        #region Dynamic Scroller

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

        public int GetCellCount(DynamicScroller scroller)
        {
            return ListReward.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            // The size reported to the inner scroller is the reward template's width, measured in
            // Awake.
            return _cellWidth;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCItemView cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCItemView;
            cellView.SetData(true, ListReward[dataIndex], true);

            return cellView;
        }

        #endregion
        void Awake()
        {
            _cellWidth = PrefabItem.GetComponent<RectTransform>().rect.size.x;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
            // The click listener is registered once, here in Awake, while the action it invokes is
            // reassigned each time BCFishPointView hands out the cell.
            BCUtils.AddClickListener(ReceiveButton, GetType().Name, OnReceiveButtonClick);
        }
    }

    public class FishPointRewardData
    {
        public EventMileStoneData BaseData;
        public long CurrentPoint;

        /// <summary>
        /// Pairs a milestone with the player's current points and returns this for chaining.
        /// </summary>
        public FishPointRewardData Parse(EventMileStoneData baseData, long currentPoint)
        {
            BaseData = baseData;
            CurrentPoint = currentPoint;
            return this;
        }
    }
}
