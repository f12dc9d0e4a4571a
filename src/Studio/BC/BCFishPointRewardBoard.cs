/*
 * Popup listing the event's rank-range rewards. SetData parses each raw reward dictionary into a
 * FishBoardRewardItemData, whose Parse looks up the referenced suite's reward items in the cached
 * config. The scroller then builds one BCFishPointRewardBoardItem per range. Closing hides the
 * popup under the name that BCFishPointView shows it with.
 */
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCFishPointRewardBoard : MonoBehaviour, IDynamicScrollerDelegate
    {
        public Button CloseButton;

        public DynamicScroller Scroller;
        public BCFishPointRewardBoardItem PrefabItem;
        private float _cellHeight;
        private List<FishBoardRewardItemData> _rewardBoardData;
        
        void Awake()
        {
            // The size reported for every cell is taken from the template's rect width. The
            // template is hidden, and this object becomes the scroller's delegate so that
            // ReloadData in SetData can query it.
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.x;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(CloseButton, GetType().Name, OnCloseButtonClick);
        }
        
        public void SetData(List<object> listReward)
        {
            RewardBoardData.Clear();
            // Every element must be a Dictionary<string, object>, because the foreach casts each
            // entry to that type.
            foreach (Dictionary<string, object> reward in listReward)
            {
                RewardBoardData.Add(new FishBoardRewardItemData().Parse(reward));
            }
            Scroller.ReloadData();
        }

        public void OnCloseButtonClick()
        {
            BCViewHelper.Api.PopupNotify.Hide("FishPointRewardBoardView");
        }
        #region Dynamic Scroller

        public List<FishBoardRewardItemData> RewardBoardData
        {
            get
            {
                if (_rewardBoardData == null)
                {
                    _rewardBoardData = new List<FishBoardRewardItemData>();
                }
                return _rewardBoardData;
            }
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return RewardBoardData.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCFishPointRewardBoardItem cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCFishPointRewardBoardItem;
            cellView.SetData(RewardBoardData[dataIndex]);

            return cellView;
        }

        #endregion
    }

    public class FishBoardRewardItemData
    {
        public int ID;
        public int EventID;
        public int Rank;
        public int ToRank;
        public List<ItemData> RewardData;

        /// <summary>
        /// Fills the fields from the server keys and returns this, so that construction and parsing
        /// chain in one expression. rank_from and rank_to become Rank and ToRank, and suite_id is
        /// replaced by that suite's common reward list from BCCache.
        /// </summary>
        public FishBoardRewardItemData Parse(Dictionary<string,object> data)
        {
            ID = data.Get<int>("id");
            EventID = data.Get<int>("event_id");
            Rank = data.Get<int>("rank_from");
            ToRank = data.Get<int>("rank_to");
            var suiteId = data.Get<int>("suite_id");
            RewardData = BCCache.Api.DataConfig.GetSuiteCommonRewards(suiteId);
            return this;
        }
    }
}
