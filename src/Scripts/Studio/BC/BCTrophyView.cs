/*
 * Cell that shows one achievement trophy icon, greyed out unless received, and passes clicks on to
 * OnClickAction only for received trophies.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System;

using WELRALIX.DynamicScroller;
namespace Studio.BC
{
public class BCTrophyView : DynamicScrollerCellView{
	public BCDynamicImage imgTrophy;
	public GameObject SelectObject;
	public AchievementItemData Data;
	public Button SelectButton;
	public Action<BCTrophyView> OnClickAction;
	void Awake()
	{
		
	}

	public void SetData(AchievementItemData data,bool isForceShow=false)
	{
		Data = data;

		// A "gift_open" effect child left on this cell from an earlier use goes back to the object
		// pool before the cell is refilled.
		var iconEffect =  gameObject.transform.Find("gift_open");
		if(iconEffect!=null)
			BCObjectPool.Api.PushEffect(Constants.ObjectPoolName.AchievementEffect,iconEffect.gameObject);

		if(SelectObject!=null){
			SelectObject.SetActive(data.IsSelected);
		}
		imgTrophy.gameObject.SetActive(true);
		if(SelectButton!=null){

			SelectButton.name = data.Asset;
			SelectButton.AddClickListener(Constants.ButtonAction.ChangeTrophy, OnClickAchievement);
		}
		// isForceShow lets a caller show the full-colour icon even for a trophy not yet received.
		if (!data.IsReceived&&!isForceShow)
		{
			imgTrophy.SetImage(data.Asset, false, new Color(0.5f, 0.5f, 0.5f, 0.75f));
		}
		else
		{
			imgTrophy.SetImage(data.Asset);
		}
	}
	void OnClickAchievement(){
		if(Data.IsReceived&&OnClickAction!=null)
			OnClickAction (this);
	}
}
}
