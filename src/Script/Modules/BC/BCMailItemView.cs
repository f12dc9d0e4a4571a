/*
 * One row in the mail list. It shows the mail's localized title, an attachment icon only when
 * rewards exist and are not yet received, and a different mail icon for New mail. Clicks are
 * forwarded to the owner along with this row, and the owner turns the selection highlight on and
 * off.
 */
using UnityEngine;
using DG.Tweening;
using WELRALIX.DynamicScroller;
using UnityEngine.UI;
using System;
using Random = UnityEngine.Random;

namespace Studio.BC
{
public class BCMailItemView : DynamicScrollerCellView
{
	public Image iconMail;
	public Text txtTitle;
	public Image iconAttach;
	public GameObject goSelected;

	public Action<BCMailItemView> OnClickAction;
	public MailItemData Data;

	public void SetData(MailItemData data)
	{
		Data = data;
		iconAttach.gameObject.SetActive(data.Rewards.Count > 0 && data.Status != EnumMailItemStatus.Receive);
		txtTitle.text = LanguageManager.api.GetKey(data.TitleLocId, data.TitleLocParam.ToArray());
		iconMail.GetComponent<ImageUIHelper>().SetSprite(data.Status == EnumMailItemStatus.New ? "icon_hopthu_2" : "icon_hopthu", false);
	}

	public void OnClickMe()
	{
		if (OnClickAction != null)
		{
			OnClickAction(this);
		}
	}

	public void EnableSelected(bool isEnable)
	{
		goSelected.gameObject.SetActive(isEnable);
	}
}
}
