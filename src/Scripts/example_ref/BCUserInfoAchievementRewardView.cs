/*
 * Strip of reward items. SetData replaces the item list and reloads the scroller. The scroller
 * then asks this delegate for the count, one fixed cell size and each cell.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System;
using WELRALIX.DynamicScroller;
namespace Studio.BC
{
public class BCUserInfoAchievementRewardView : MonoBehaviour, IDynamicScrollerDelegate
{
    public DynamicScroller Scroller;
    public BCItemView PrefabItem;
    private float _cellWidth;
    List<ItemData> _listItemdata;
    public void SetData(List<ItemData> data)
    {
        ListItemdata.Clear();
        ListItemdata.AddRange(data);
        Scroller.ReloadData(true);
    }

    public List<ItemData> ListItemdata
    {
        get
        {
            if (_listItemdata == null)
            {
                _listItemdata = new List<ItemData>();
            }
            return _listItemdata;
        }
    }

    #region IDynamicScrollerDelegate implementation
    public int GetCellCount(DynamicScroller scroller)
    {
        return ListItemdata.Count;
    }

    public float GetCellSize(DynamicScroller scroller, int dataIndex)
    {
        return _cellWidth;
    }

    public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
    {
        var cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCItemView;
        // Every reward cell gets the same fixed flags; only the item data differs from row to row.
        cellView.SetData(true, ListItemdata[dataIndex], true, false, true);
        return cellView;
    }
    #endregion
    void Awake()
    {
        // The cell size is the prefab's width, not its height.
        _cellWidth = PrefabItem.GetComponent<RectTransform>().rect.size.x;
        // The template prefab is hidden and only passed to scroller.GetCellView as the source for
        // cells.
        PrefabItem.gameObject.SetActive(false);
        Scroller.Delegate = this;
    }
}
}
