/*
 * A mail inbox popup that lists mails in a virtualized scroller and drives a detail panel for the
 * selected mail. SetData replaces the list and reloads it; the first cell built afterwards clicks
 * itself, which selects it, fills the detail panel and marks a New mail as read on the server.
 * Claiming one mail or all mails updates statuses locally after the service responds and spawns
 * pooled delivery effects aimed at _mailButtonPos. New-mail updates are heard only while enabled;
 * on disable the list is cleared, and the mail notification is reported done when nothing is New.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using WELRALIX.DynamicScroller;
using System;
using LitJson;
using DG.Tweening;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Studio.BC
{
public class BCMailView : BaseView, IDynamicScrollerDelegate
{
    public BCMailItemView prefabMailItem;
    public DynamicScroller Scroller;
    public BCMailDetailView Detail;

    public Transform RewardsContainer;
    public Button btnDeleteAll;
    public Button btnReceiveAll;

	/// <summary>
	/// The target position for reward delivery effects. Only the two-argument SetData sets it;
	/// otherwise it stays at Vector3.zero.
	/// </summary>
	private Vector3 _mailButtonPos;

    BCMailItemView _selectedMail;
    List<MailItemData> _items;

    public List<MailItemData> Items
    {
        // Created lazily, so callers never get null.
        get { return _items ?? (_items = new List<MailItemData>()); }
    }

    float cellHeight;
    int selectedIndex;
    /// <summary>
    /// Reset to false by SetData and by claim-all, so the next cell built selects itself.
    /// </summary>
    bool isFirstSelected;

    #region MonoBehavior

    void Awake()
    {
        cellHeight = prefabMailItem.GetComponent<RectTransform>().rect.size.y;
        // Row height is at least 50; a 40-unit prefab gives 50-unit rows.
        cellHeight = cellHeight < 50.0f ? 50.0f : cellHeight;
        prefabMailItem.gameObject.SetActive(false);

        Scroller.Delegate = this;
        Detail.OnReceiveAction = OnReceiveSingleMail;

        BCUtils.AddClickListener(btnDeleteAll, GetType().Name, OnClickDeleteAll);
        BCUtils.AddClickListener(btnReceiveAll, GetType().Name, OnClickReceiveAll);
    }

    void OnEnable()
    {
        BCGameController.Api.OnUpdateNewMail += SetData;
    }

    void OnDisable()
    {
        BCGameController.Api.OnUpdateNewMail -= SetData;
        // New status is checked before the list is cleared; checked afterwards, the list would be
        // empty and the notification would always be reported done.
        bool hasNewMail = Items.Any(x => x.Status == EnumMailItemStatus.New);
        Items.Clear();
        if (!hasNewMail)
        {
            BCNotifyController.Api.DoneNotify(EnumNotifyType.Mail);
        }
    }
    #endregion
    #region Public Function
    public void SetData(List<MailItemData> data)
    {
        isFirstSelected = false;
        Items.Clear();
        Items.AddRange(data);
        Scroller.gameObject.SetActive(true);
        Scroller.ReloadData(true);
        Scroller.JumpToDataIndex(0, 0.5f);
        // The detail panel shows only when there is mail. The buttons use the incoming count,
        // which equals Items.Count after AddRange.
        Detail.gameObject.SetActive(Items.Count > 0);
        btnDeleteAll.interactable = data.Count > 0;
        btnReceiveAll.interactable = data.Count > 0;
    }
    /// <summary>
    /// Same as the one-argument overload, but it also records where delivery effects should fly.
    /// </summary>
    public void SetData(List<MailItemData> data, Vector3 playerInfoPos)
    {
        isFirstSelected = false;
		_mailButtonPos = playerInfoPos;
        Items.Clear();
        Items.AddRange(data);
        Scroller.gameObject.SetActive(true);
        Scroller.ReloadData(true);
        Scroller.JumpToDataIndex(0, 0.5f);
        Detail.gameObject.SetActive(Items.Count > 0);
        btnDeleteAll.interactable = data.Count > 0;
        btnReceiveAll.interactable = data.Count > 0;
    }


    #endregion
    #region IDynamicScrollerDelegate implementation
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
        BCMailItemView cellView = scroller.GetCellView(prefabMailItem, dataIndex) as BCMailItemView;
        cellView.SetData(Items[dataIndex]);
        cellView.OnClickAction = OnClickMailItem;

        // A cell view returned by the scroller may still show an earlier highlight, so every row
        // other than selectedIndex is cleared.
        if (dataIndex != selectedIndex)
        {
            cellView.EnableSelected(false);
        }
        // The first cell built after a reset clicks itself and runs OnClickMailItem to select it
        // and fill the detail panel.
        if (!isFirstSelected)
        {
            cellView.OnClickMe();
            isFirstSelected = true;
        }
        return cellView;
    }

    void OnClickMailItem(BCMailItemView item)
    {
        if (item == null)
        {
            return;
        }
        // Removes the highlight from the previous row; the null check covers the case where the
        // scroller returns no view for that index.
        BCMailItemView cell = Scroller.GetCellView(selectedIndex) as BCMailItemView;
        if (cell != null)
        {
            cell.EnableSelected(false);
        }
        selectedIndex = item.DataIndex;

        _selectedMail = item;

        Detail.SetData(item.Data);
        item.EnableSelected(true);

        // Only New mail triggers a read request. On response, the item is looked up by id, so
        // nothing changes if it has left Items; otherwise it is marked Read and the row is redrawn
        // with the read icon.
        if (item.Data.Status == EnumMailItemStatus.New)
        {
            BCGameService.Api.MailRead(item.Data.Id, (Dictionary<string, object> reponse) =>
            {
                MailItemData newData = Items.Find(x => x.Id == item.Data.Id);
                if (newData != null)
                {
                    newData.Status = EnumMailItemStatus.Read;
                    item.SetData(newData);
                }
            });
        }

    }


    #endregion

    #region On Click
    public void OnClickClose()
    {
        BCViewHelper.Api.Popup.Hide("MailView", false, false);
    }

    public override void OnBackFunction()
    {
        base.OnBackFunction();
        OnClickClose();
    }

    /// <summary>
    /// After the server confirms, every mail with rewards is marked Receive and the list reloads.
    /// Each visible row then launches at most Max_item_mail_receive_all delivery effects.
    /// </summary>
    void OnClickReceiveAll()
    {
        BCViewHelper.Api.ShowLoading();
        BCGameService.Api.MailReceiveAll((Dictionary<string, object> response) =>
        {
            foreach (MailItemData item in Items)
            {
                if (item.Rewards.Count > 0)
                {
                    item.Status = EnumMailItemStatus.Receive;
                }

                isFirstSelected = false;
                Scroller.ReloadData(true);
                BCViewHelper.Api.HideLoading();
            }

            foreach (DynamicScrollerCellView cell in Scroller.ActiveCells)
            {
                BCMailItemView mailItem = cell as BCMailItemView;
                int count = 0;
                float height = mailItem.gameObject.GetComponent<RectTransform>().rect.height;
                foreach (ItemData rewardItem in mailItem.Data.Rewards)
                {
                    if (count >= BCConfig.Api.Max_item_mail_receive_all)
                    {
                        break;
                    }
                    BCObjectPool.Api.GetEffectAsync("FishItemDelivery", count, (int index, GameObject goDelivery) =>
                    {
                        float deliveryHeight = goDelivery.gameObject.GetComponent<RectTransform>().rect.height;
                        // Scales the effect so its height matches the row; a 60-unit row and a
                        // 120-unit effect give a scale of 0.5.
                        float scale = height / deliveryHeight;
                        BCSpecialFishItemDeliveryView mailDelivery = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
                        goDelivery.transform.localScale = new Vector3(scale, scale, scale);
                        goDelivery.transform.SetParent(RewardsContainer);
                        // Each reward's effect starts one row height further right; with 60-unit
                        // rows, the third reward (index 2) starts 120 units right of the row.
                        mailDelivery.transform.position = new Vector3(mailItem.transform.position.x + height * index, mailItem.transform.position.y, mailItem.transform.position.z);
                        goDelivery.SetActive(true);
                        mailDelivery.Init(rewardItem, _mailButtonPos, 1f);
                    });
                    count++;
                }
            }
        });
    }

    /// <summary>
    /// Only hides the loading indicator on response; Items is not changed here.
    /// </summary>
    void OnClickDeleteAll()
    {
        BCViewHelper.Api.ShowLoading();
        BCGameService.Api.MailDeleteAll((Dictionary<string, object> response) =>
        {
            BCViewHelper.Api.HideLoading();
        });
    }

    /// <summary>
    /// Does nothing if the id is not in Items. Otherwise it spawns an effect from each visible
    /// reward cell in the detail panel, marks the mail Receive, refreshes the detail panel so the
    /// claim button disables, and reloads the list so the attachment icon hides.
    /// </summary>
    void OnReceiveSingleMail(MailItemData data)
    {
        int index = Items.FindIndex(x => x.Id == data.Id);
        if (index >= 0)
        {
            foreach (DynamicScrollerCellView cell in Detail.Scroller.ActiveCells)
            {
                BCObjectPool.Api.GetEffectAsync("FishItemDelivery", goDelivery =>
                {
                    BCItemView cellDetail = cell as BCItemView;
                    goDelivery.transform.SetParent(Detail.transform);
                    BCSpecialFishItemDeliveryView mailDelivery = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
                    mailDelivery.transform.position = cellDetail.transform.position;
                    goDelivery.SetActive(true);
                    mailDelivery.Init(cellDetail.Data, _mailButtonPos);
                });
            }
            Items[index].Status = EnumMailItemStatus.Receive;
            Detail.SetData(Items[index]);
            Scroller.ReloadData(false);
        }
    }
    #endregion
}
}
