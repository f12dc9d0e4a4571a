/*
 * Scroller cell showing one friend: avatar, name, level, online state and a set of action buttons.
 * Awake routes every button's click into OnAction, so the owner receives both this cell and the
 * pressed button and can read its Action and the cell's Data. SetData fills in the fields, then
 * picks which buttons are visible and usable from the feature the list is showing.
 */
using Studio;
using Studio.BC;
using System;
using System.Collections.Generic;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BCFriendCellView : DynamicScrollerCellView
{
    public BCAvatarView AvatarView;
    public Text txtName;
    public Text txtLevel;
    public Text2 txtOnline;
    public Image iconOnline;
    public List<BCFriendButtonView> Btns;
    public Action<BCFriendCellView, BCFriendButtonView> OnAction;

    public FriendCellData Data;

    void Awake()
    {
        // Overwrites each button's click handler, so the buttons report only through this cell.
        foreach (var btn in Btns)
        {
            btn.OnClickAction = OnClick;
        }
    }

    public void SetData(FriendCellData data, EnumFeature feature, bool isHaveChatMessage = false)
    {
        Data = data;

        AvatarView.SetData(data);
        txtName.text = data.Nick;
        txtLevel.text = data.Level.ToString();
        // Online state drives the label key, and the icon sprite below, with friend_6 for online
        // and friend_7 for offline.
        txtOnline.SetLocalize(data.IsOnline ? "ID_GUI_ONLINE" : "ID_GUI_OFFLINE", null);
        iconOnline.GetComponent<ImageUIHelper>().SetSprite(data.IsOnline ? "friend_6" : "friend_7", false);

        switch (feature)
        {
            case EnumFeature.FriendList:
                // In the friend list, the receive, send, chat and unfriend buttons are shown, and
                // any other action is hidden.
                foreach (var btn in Btns)
                {
                    if (btn.Action == EnumFriendAction.ReceiveGift)
                    {
                        btn.gameObject.SetActive(true);
                        // Gift buttons stay visible but are greyed out when the data marks the
                        // gift as unavailable.
                        btn.btn.interactable = data.IsAvaiableReceive;
                    } 
                    else if (btn.Action == EnumFriendAction.SendGift)
                    {
                        btn.gameObject.SetActive(true);
                        btn.btn.interactable = data.IsAvaiableSend;
                    }
                    else if (btn.Action == EnumFriendAction.Chat)
                    {
                        // Chat is only clickable while the friend is online, and its badge shows
                        // whether unread messages exist.
                        btn.btn.interactable = data.IsOnline;
                        btn.gameObject.SetActive(true);
                        btn.EnableNotify(isHaveChatMessage);
                    }
                    else if (btn.Action == EnumFriendAction.UnFriend)
                    {
                        btn.gameObject.SetActive(true);
                    }
                    else
                    {
                        btn.gameObject.SetActive(false);
                    }
                }
                break;
            case EnumFeature.FriendRequest:
                foreach (var btn in Btns)
                {
                    // Request rows show only chat, accept and deny, and only chat has its
                    // interactable state and badge updated.
                    btn.gameObject.SetActive(btn.Action == EnumFriendAction.Chat || btn.Action == EnumFriendAction.AcceptRequest || btn.Action == EnumFriendAction.DenyRequest);
                    if (btn.Action == EnumFriendAction.Chat)
                    {
                        btn.btn.interactable = data.IsOnline;
                        btn.EnableNotify(isHaveChatMessage);
                    }
                }
                break;
            case EnumFeature.FriendSearch:
                foreach (var btn in Btns)
                {
                    // Search results show only the send-request button.
                    btn.gameObject.SetActive(btn.Action == EnumFriendAction.SendRequest);
                }
                break;
        }
    }

    private BCFriendButtonView GetButton(EnumFriendAction action)
    {
        // Returns the first button tagged with the action, or null when none matches.
        return Btns.Find(x => x.Action == action);
    }

    private void OnClick(BCFriendButtonView btn)
    {
        // Nothing happens unless the owner has assigned OnAction.
        if (OnAction != null)
        {
            OnAction(this, btn);
        }
    }
}
