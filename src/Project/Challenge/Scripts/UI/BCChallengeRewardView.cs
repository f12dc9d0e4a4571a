/*
 * Feeds a DynamicScroller with a challenge's reward tiers. SetData stores the challenge, copies
 * its rewards into the local list and reloads. The cell count and each cell's data are read from
 * Data.rewards, so SetData must run before the scroller asks for cells.
 */
using System.Collections.Generic;
using Studio.BC;
using WELRALIX.DynamicScroller;
using UnityEngine;

namespace Studio.BC
{
    public class BCChallengeRewardView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public DynamicScroller Scroller;
        public BCChallengeRewardCellView prefabCell;
        private List<ChallengeRewardData> _items;
        private float cellSize;

        private ChallengeData Data;

        private List<ChallengeRewardData> items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<ChallengeRewardData>();
                }
                return _items;
            }
        }

        private void Awake()
        {
            // Every row uses the prefab's height. A height of zero falls back to 50.
            cellSize = prefabCell.GetComponent<RectTransform>().rect.size.y;
            if (cellSize == 0)
            {
                cellSize = 50;
            }
            // The prefab stays hidden as a template, and GetCellView activates each instance it
            // returns.
            prefabCell.gameObject.SetActive(false);
            Scroller.Delegate = this;
        }

        public void SetData(ChallengeData data)
        {
            Data = data;
            gameObject.SetActive(true);
            items.Clear();
            items.AddRange(data.rewards);
            Scroller.ReloadData();
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return Data.rewards.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return cellSize;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            // The scroller must return a BCChallengeRewardCellView built from prefabCell.
            BCChallengeRewardCellView cell = scroller.GetCellView(prefabCell, dataIndex) as BCChallengeRewardCellView;
            cell.gameObject.SetActive(true);

            cell.SetData(Data.rewards[dataIndex]);

            return cell;
        }
    }
}
