/*
 * One tab in the chat tab bar, bound to a friend. Its clicks are passed to whichever handlers the
 * owner assigns, along with the tab itself, and the owner toggles its highlight and unread badge.
 */
using Studio.BC;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BCChatTabView : MonoBehaviour
{
    public ImageUIHelper BG;
    public Text txtName;
    public Studio.BC.BCNotifyInstance Notify;

    [HideInInspector]
    public FriendCellData Data;

    public Action<BCChatTabView> OnClickAction;
    public Action<BCChatTabView> OnClickCloseAction;

    public void SetData(FriendCellData data)
    {
        // Binding new data always resets the tab to the unselected sprite.
        Data = data;
        EnableSelected(false);
        txtName.text = data.Nick;
    }

    public void OnClickMe()
    {
        // Handlers are optional, so a click with none assigned does nothing.
        if (OnClickAction != null)
        {
            OnClickAction(this);
        }
    }

    public void OnClickClose()
    {
        if (OnClickCloseAction != null)
        {
            OnClickCloseAction(this);
        }
    }

    public void EnableSelected(bool isEnable)
    {
        BG.SetSprite(isEnable ? "friend_9" : "friend_8", false);
    }

    public void EnableNotify(bool isEnable)
    {
        // The badge reference is optional and skipped when unset.
        if (Notify != null)
        {
            Notify.EnableCondition(isEnable);
        }
    }
}
