/*
 * Feeds a DynamicScroller with leaderboard rows. It keeps its own list, which SetData replaces and
 * Reload leaves as it is; both activate the view and rebuild the scroller.
 */
using System;
using System.Collections.Generic;
using Studio;
using WELRALIX.DynamicScroller;
using UnityEngine;

public class BCChallengeLeaderboardView : MonoBehaviour, IDynamicScrollerDelegate
{
    public DynamicScroller Scroller;
    public BCChallengeLeaderboardCellView prefabCell;
    private List<ChallengeLeaderboardData> _items;
    
    private List<ChallengeLeaderboardData> items
    {
        get
        {
            if (_items == null)
            {
                _items = new List<ChallengeLeaderboardData>();
            }
            return _items;
        }
    }
    
    /// <summary>
    /// Row height, taken once from the prefab.
    /// </summary>
    private float cellSize;

    private void Awake()
    {
        // Every row uses the prefab's height. A height of zero falls back to 80.
        cellSize = prefabCell.GetComponent<RectTransform>().rect.size.y;
        if (cellSize == 0)
        {
            cellSize = 80;
        }
        // The prefab stays hidden as a template, and GetCellView activates each instance it
        // returns.
        prefabCell.gameObject.SetActive(false);
        Scroller.Delegate = this;
    }

    public void Reload()
    {
        gameObject.SetActive(true);
        Scroller.ReloadData();
    }

    public void SetData(List<ChallengeLeaderboardData> data)
    {
        gameObject.SetActive(true);
        items.Clear();
        items.AddRange(data);
        Scroller.ReloadData();
    }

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
        // The scroller must return a BCChallengeLeaderboardCellView built from prefabCell.
        BCChallengeLeaderboardCellView cell = scroller.GetCellView(prefabCell, dataIndex) as BCChallengeLeaderboardCellView;
        cell.gameObject.SetActive(true);

        cell.SetData(items[dataIndex]);

        return cell;
    }
}
