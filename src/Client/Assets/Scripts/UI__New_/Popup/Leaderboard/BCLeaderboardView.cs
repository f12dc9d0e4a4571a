/*
 * Awake ties each tab button to the leaderboard type equal to its index. A tab click asks
 * BCGameController for that board, with Init as the callback. Init replaces _items with the
 * board's rows, fills in the player's own rank and value, and reloads the scroller, which reads
 * _items through the delegate methods below.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
    // The "LeaderboardView" popup: the ranked players of one leaderboard and the player's own rank; a tab per leaderboard type.
    public class BCLeaderboardView : MonoBehaviour, IDynamicScrollerDelegate
    {
        public DynamicScroller Scroller;
        public BCFishPointLeatherBoardItem PrefabItem;
        public Text txtMyRank;
        public Text txtMyValue;
        public Button btnClose;
        public List<Button> TypeTabs;   // one tab per EnumLeaderboardType, by its value

        private readonly List<LeaderboardItemData> _items = new List<LeaderboardItemData>();
        private float _cellHeight;

        void Awake()
        {
            // All rows share the prefab's height, measured before the prefab is hidden.
            _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
            PrefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
            BCUtils.AddClickListener(btnClose, GetType().Name, OnClickClose);
            for (int i = 0; i < TypeTabs.Count; i++)
            {
                // The index is cast straight to the enum: index 0 gives Level, and any later tab
                // gives a number with no named member.
                EnumLeaderboardType type = (EnumLeaderboardType)i;
                // type is a new variable on each iteration, so each lambda keeps its own value
                // instead of the final i.
                BCUtils.AddClickListener(TypeTabs[i], GetType().Name, () => OnClickTab(type));
            }
        }

        public void OnClickTab(EnumLeaderboardType type)
        {
            BCSound.Api.PlaySound("button3");
            BCGameController.Api.GetLeaderBoardData(type, Init);
        }

        public void Init(LeaderboardGroupData data)
        {
            _items.Clear();
            _items.AddRange(data.Items);

            // A rank of 0 or below shows "-"; the value is shown either way.
            txtMyRank.text = data.Mine.Rank > 0 ? data.Mine.Rank.ToString() : "-";
            txtMyValue.text = data.Mine.Value.ToString();
            Scroller.ReloadData();
        }

        public void OnClickClose()
        {
            BCViewHelper.Api.Popup.Hide("LeaderboardView");
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return _items.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellHeight;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCFishPointLeatherBoardItem cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCFishPointLeatherBoardItem;
            // Cells are reused, so every field the item shows must be set here from the row's
            // data.
            cellView.SetData(_items[dataIndex]);
            return cellView;
        }
    }
}
