/*
 * Shows the first-charge event panel: one milestone whose reward items are listed in a dynamic
 * scroller, and either a charge button or a receive button depending on the status the server
 * reports. SetData depends on Awake having measured the cell size and registered this object as
 * the scroller's delegate, because ReloadData then asks it for cells. Claiming calls the service,
 * marks the milestone received, clears the event tab's notify marker, and plays a gift effect plus
 * one delivery animation per visible reward cell.
 */
using System;
using System.Collections.Generic;
using Studio.BC;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;

public class BCFirstChargeView : MonoBehaviour, IDynamicScrollerDelegate
{
    public Button ChargeButton;
    public Button ReceiveButton;

    private EventData Data;
    private BCEventTabView _eventTab;
    
    public DynamicScroller Scroller;
    public BCItemView PrefabItem;
    private float _cellHeight;
    private List<ItemData> _listEventData;

    public void SetData(BCEventView eventView, EventData evenData, Dictionary<string, object> dataResponse, BCEventTabView eventTab)
    {
        Data = evenData;
        _eventTab = eventTab;
        // Both buttons start hidden so that only the one chosen by the status switch below is
        // shown; a status outside the three handled cases leaves both hidden.
        ChargeButton.gameObject.SetActive(false);
        ReceiveButton.gameObject.SetActive(false);
        BCUtils.AddClickListener(ChargeButton, GetType().Name, eventView.OnClickCharge);
        BCUtils.AddClickListener(ReceiveButton, GetType().Name, OnClickReceiveButton);
        ListEventData.Clear();
        int status = Studio.Utils.Get<int>(dataResponse, "status");
        // The server status is shifted by one before being cast to the enum, and the result is
        // stored on the milestone itself so that OnClickReceiveButton and other readers see it.
        Data.MileStones[0].Status = (EnumMilestoneStatus) (status + 1);
        switch (Data.MileStones[0].Status)
        {
            case EnumMilestoneStatus.None:
                ChargeButton.gameObject.SetActive(true);
                ChargeButton.interactable = true;
                break;
            case EnumMilestoneStatus.Active:
                ReceiveButton.gameObject.SetActive(true);
                ReceiveButton.interactable = true;
                break;
            case EnumMilestoneStatus.Received:
                ReceiveButton.gameObject.SetActive(true);
                ReceiveButton.interactable = false;
                break;
        }
        // Only the first milestone's rewards are listed; clearing the list beforehand keeps
        // rewards from an earlier SetData call from piling up.
        ListEventData.AddRange(evenData.MileStones[0].Reward);
        Scroller.ReloadData();
    }

    void Awake()
    {
        _cellHeight = PrefabItem.GetComponent<RectTransform>().rect.size.y;
        PrefabItem.gameObject.SetActive(false);
        Scroller.Delegate = this;
    }

    public void OnClickReceiveButton()
    {
        // Only an error code of 0 in the response changes state; any other code leaves the button
        // and the stored status as they were.
        Studio.BC.BCGameService.Api.ReceiveFirstChargeReward(Data.MileStones[0].EventId, dataResponse =>
        {
            var code = Studio.Utils.Get<int>(dataResponse, "ec");
            if (code == 0)
            {
                _eventTab.NotifyGo.SetActive(false);
                Data.MileStones[0].Status = EnumMilestoneStatus.Received;
                ReceiveButton.interactable = false;
                // Play effect received
                BCObjectPool.Api.GetEffectAsync("gift_open", goFx =>
                {
                    goFx.transform.SetParent(ReceiveButton.transform);
                    goFx.transform.localPosition = Vector3.zero;
                    goFx.gameObject.SetActive(true);
                });
                // Play ani deliver 
                if (BCGameController.Api != null && BCGameController.Api.CentralView != null)
                {
                    // One delivery effect is requested per visible reward cell. Each callback
                    // captures its own cell, so its effect is placed at that cell's position and
                    // initialised with that cell's item data and the avatar's position.
                    foreach (DynamicScrollerCellView cell in Scroller.ActiveCells)
                    {
                        BCObjectPool.Api.GetEffectAsync("FishItemDelivery", (goDelivery) =>
                        {
                            BCItemView itemView = cell as BCItemView;
                            goDelivery.transform.SetParent(transform);
                            BCSpecialFishItemDeliveryView specialFishDelivery = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
                            specialFishDelivery.transform.position = itemView.transform.position;
                            goDelivery.SetActive(true);
                            specialFishDelivery.Init(itemView.Data, BCGameController.Api.CentralView.PlayerInfo.Avatar.transform.position);
                        });
                    }                    
                }
            }
        });
    }
    #region Dynamic Scroller

    /// <summary>
    /// Created lazily so the property never returns null, even if the scroller asks for the count
    /// before SetData has run.
    /// </summary>
    public List<ItemData> ListEventData
    {
        get
        {
            if (_listEventData == null)
            {
                _listEventData = new List<ItemData>();
            }

            return _listEventData;
        }
    }

    public int GetCellCount(DynamicScroller scroller)
    {
        return ListEventData.Count;
    }

    public float GetCellSize(DynamicScroller scroller, int dataIndex)
    {
        return _cellHeight;
    }

    public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
    {
        BCItemView cellView = scroller.GetCellView(PrefabItem, dataIndex) as BCItemView;
        cellView.SetData(true, ListEventData[dataIndex], true);

        return cellView;
    }

    #endregion
}
