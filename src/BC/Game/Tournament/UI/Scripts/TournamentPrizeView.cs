/*
 * Acts as a dynamic scroller's delegate for a list of tournament prizes. SetData replaces Items
 * and reloads the scroller. The scroller then asks for the count, a fixed cell height, and a
 * filled TournamentPrizeItemView for each index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX;
using WELRALIX.DynamicScroller;
using UnityObject = UnityEngine.Object;

namespace Studio.BC
{
	public class TournamentPrizeView:MonoBehaviour,IDynamicScrollerDelegate
	{
		public DynamicScroller 				Scroller;
		public TournamentPrizeItemView	PrefabItem;
	
		private float					cellHeight;
		private int						selectedIndex;
		private bool					isFirstSelected;
		
		private List<TournamentPrizeData> _items;
		
		public void SetData(List<TournamentPrizeData> data)
		{
			Items.Clear();
			Items.AddRange(data);
			Scroller.gameObject.SetActive(true);
			Scroller.ReloadData();
		}
		
		private void OnEnable()
		{
			cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
			// The cell height has a floor of 50, so a prefab measuring 30 high still yields
			// 50-unit cells.
			cellHeight = cellHeight < 50 ? 50f : cellHeight;
			// The prefab serves only as a hidden template; each cell handed out by GetCellView is
			// activated before it is filled.
			PrefabItem.gameObject.SetActive(false);
			Scroller.Delegate = this;
		}
		
		public List<TournamentPrizeData> Items {
			get {
				if (_items == null) {
					_items = new List<TournamentPrizeData>();
				}

				return _items;
			}
		}

		public int GetCellCount(DynamicScroller scroller) 
		{
			return Items.Count;
		}
		
		public float GetCellSize(DynamicScroller scroller, int dataIndex) 
		{
			return cellHeight;
		}
		
		public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex) 
		{
			var view = scroller.GetCellView(PrefabItem,dataIndex) as TournamentPrizeItemView;
			view.gameObject.SetActive(true);
			view.SetData(Items[dataIndex]);
			return view;
		}
	}
}
