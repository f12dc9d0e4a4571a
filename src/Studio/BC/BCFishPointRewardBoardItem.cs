/*
 * One row of the reward board: a rank label plus a nested dynamic scroller of reward items.
 * SetData formats the rank text and refills the inner list, and the cell itself acts as the inner
 * scroller's delegate.
 */
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCFishPointRewardBoardItem : DynamicScrollerCellView, IDynamicScrollerDelegate
    {
        public Text2 Rank;

        public FishBoardRewardItemData Data;
        public DynamicScroller Scroller;
        public BCItemView PrefabItem;
        private float _cellHeight;
        private List<ItemData> _listItemData;

        void Awake()
        {
            // Item prefab
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
        }
        public void SetData(FishBoardRewardItemData data)
        {
            // A single-rank range such as 1 to 1 uses the SOLORANK key with one argument; a range
            // such as 4 to 10 uses the TORANK key with both ends.
            if (data.ToRank == data.Rank)
            {
                Rank.SetLocalize("ID_GUI_EVENT_FISH_POINT_LEATHERBOARD_SOLORANK", data.Rank.ToString());
            }
            else
            {
                Rank.SetLocalize("ID_GUI_EVENT_FISH_POINT_LEATHERBOARD_TORANK", data.Rank.ToString(), data.ToRank.ToString());
            }
            // Clearing before AddRange keeps the items of a previously shown range out of this
            // row's inner list.
            ListItemData.Clear();
            ListItemData.AddRange(data.RewardData);
            Scroller.ReloadData();
        }
        #region Dynamic Scroller

        public List<ItemData> ListItemData
        {
            get
            {
                if (_listItemData == null)
                {
                    _listItemData = new List<ItemData>();
                }

                return _listItemData;
            }
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return ListItemData.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            // Inner cells are filled with the same three-argument BCItemView.SetData call used by
            // the other reward lists.
            BCItemView cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCItemView;
            cellView.SetData(true, ListItemData[dataIndex], true);

            return cellView;
        }

        #endregion
    }
}
