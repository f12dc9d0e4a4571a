/*
 * A tab cell in a dynamic scroller for one tournament. SetData fills the label, sprite, label
 * position and notify badge, and wires the button so a click passes this cell to OnClickAction.
 * SelectMe and UnselectMe toggle the selection effect. The private selection flag lets a recycled
 * cell keep its highlight when SetData runs again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WELRALIX;
using UnityEngine.EventSystems;
using WELRALIX.DynamicScroller;

namespace Studio.BC
{
	public class TournamentItemView:DynamicScrollerCellView
	{
		
		public int ID;
		
		public Text NameText;

		public ImageUIHelper ButtonImage;

		public Action<TournamentItemView> OnClickAction;
		
		public GameObject NotifyObject;

        public Button ItemButton;

		private bool _isSelected;

		public GameObject Fx_Selected;

		private void OnEnable() {
			// The effect is requested only while the holder has no child, so enabling the cell
			// again after a load has finished adds no second copy.
			if(Fx_Selected.transform.childCount == 0) {
				BCObjectPool.Api.GetEffectAsync("fx_selected", (go) => {
					go.name = "fx_selected";
					go.SetActive(true);
					go.transform.SetParent(Fx_Selected.transform);

					go.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
					go.GetComponent<RectTransform>().sizeDelta = Vector3.zero;
					go.transform.localScale = Vector3.one;
				});
			}
		}

		
		public void SetData(TournamentData data, Vector3 namePos, bool isNotify)
		{
			
			ID = data.Type;
			NameText.text = LanguageManager.api.GetKey(data.Name);
			ButtonImage.SetSprite(data.Asset2d);
			
			NameText.transform.localPosition = namePos;
			
			Fx_Selected.SetActive(_isSelected);
			
			NotifyObject.SetActive(isNotify);
			
			ItemButton.name = data.Name;
			BCUtils.AddClickListener(ItemButton, "TournamentView_Tab", OnClickMe);
		}

		public void UnselectMe()
		{
			_isSelected = false;
			Fx_Selected.SetActive(_isSelected);
		}
        
		public void SelectMe()
		{
			_isSelected = true;
			Fx_Selected.SetActive(_isSelected);
		}

		public void OnClickMe()
		{
			if(OnClickAction!=null)
				OnClickAction(this);
		}

	}
}
