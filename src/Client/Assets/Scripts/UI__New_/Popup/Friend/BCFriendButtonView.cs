/*
 * Action button inside a friend row, tagged with the friend action it stands for. It reports
 * clicks through OnClickAction and carries an optional badge that starts hidden.
 */
using Studio.BC;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BCFriendButtonView : MonoBehaviour
{
    public Button btn;
    public EnumFriendAction Action;
    public Action<BCFriendButtonView> OnClickAction;
    public Studio.BC.BCNotifyInstance Notify;

    void Awake()
    {
        // The click listener is registered once here, keyed by this type's name.
        BCUtils.AddClickListener(btn, GetType().Name, OnClickMe);
        if (Notify != null)
        {
            // Starts with the badge off until the owner calls EnableNotify.
            Notify.EnableCondition(false);
        }
    }

    public void EnableNotify(bool isEnable)
    {
        if (Notify != null)
        {
            Notify.EnableCondition(isEnable);
        }
    }

    private void OnClickMe()
    {
        if (OnClickAction != null)
        {
            OnClickAction(this);
        }
    }
}
