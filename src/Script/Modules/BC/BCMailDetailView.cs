/*
 * Shows one mail's localized title and body, plus its rewards in a virtualized scroller, and lets
 * the player claim them. SetData stores the mail that the scroller delegate methods read, then
 * reloads the scroller; before any mail is set, the list has zero cells. Claiming calls the
 * mail-receive service and, on response, passes the same mail back through OnReceiveAction.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine.UI;
using System;
using Random = UnityEngine.Random;

namespace Studio.BC
{
public class BCMailDetailView : MonoBehaviour, IDynamicScrollerDelegate
{
	#region Variables
	[Header("Texts")]
	public Text txtTitle;
	public Text txtDesc;
	public GameObject goReward;
	public BCItemView prefabItem;
	public DynamicScroller Scroller;
	public Button btnReceive;

	float cellSize;
	MailItemData Data;

	public Action<MailItemData> OnReceiveAction;
	#endregion

	#region Mono Behaviour

	void Awake()
	{
		cellSize = prefabItem.GetComponent<RectTransform>().rect.size.y;
		// Cell height is the prefab's height but never below 80; a 64-unit prefab gives 80-unit
		// rows.
		cellSize = cellSize < 80.0f ? 80.0f : cellSize;
		// The prefab serves only as the template for cell views, so it is hidden.
		prefabItem.gameObject.SetActive(false);

		Scroller.Delegate = this;
		BCUtils.AddClickListener(btnReceive, GetType().Name, OnClickReceive);
	}


	#endregion


	#region Public Funtion

	public void SetData(MailItemData data)
	{
		Data = data;

		txtTitle.text = LanguageManager.api.GetKey(data.TitleLocId, data.TitleLocParam);
		txtDesc.text = LanguageManager.api.GetKey(data.DescLocId, data.DescLocParam);
		goReward.gameObject.SetActive(data.Rewards.Count > 0);
		// The claim button stays disabled once the mail's status is Receive.
		btnReceive.interactable = data.Status != EnumMailItemStatus.Receive;

		Scroller.ReloadData(true);
	}

	
	#endregion

	#region Private Function
	
	void OnClickReceive()
	{

		// Claims by mail id; this panel changes no status itself and leaves that to the
		// OnReceiveAction handler.
		BCGameService.Api.MailReceive(Data.Id, (Dictionary<string, object> response) =>
		{
			if (OnReceiveAction != null)
			{
				OnReceiveAction(Data);
			}
		});
	}

	#endregion

	#region IDynamicScrollerDelegate implementation
	
	public int GetCellCount( DynamicScroller scroller )
	{
		return Data == null ? 0 : Data.Rewards.Count;
	}

	public float GetCellSize( DynamicScroller scroller, int dataIndex )
	{
		return cellSize;
	}

	public DynamicScrollerCellView GetCellView( DynamicScroller scroller, int dataIndex )
	{
		BCItemView cellView = scroller.GetCellView(prefabItem, dataIndex) as BCItemView;
		cellView.gameObject.SetActive(true);
		cellView.SetData(true, Data.Rewards[dataIndex], true, false , true);
		return cellView;
	}
	#endregion
}
}
