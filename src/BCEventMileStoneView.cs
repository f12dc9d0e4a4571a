/*
 * SetData stores the milestone and turns its status into a localized label, a claim button state
 * and a received mark. The claim click passes this view itself to OnClickAction, so the handler
 * can read Data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    // One milestone of a generic event: its target value and state; the claim button opens the reward popup through OnClickAction.
    public class BCEventMileStoneView : MonoBehaviour
    {
        public Text txtValue;
        public Text txtStatus;
        public Button btnClaim;
        public GameObject ReceivedGo;

        public EventMileStoneData Data;
        public Action<BCEventMileStoneView> OnClickAction;

        void Awake()
        {
            BCUtils.AddClickListener(btnClaim, GetType().Name, OnClickMe);
        }

        public void SetData(EventMileStoneData data)
        {
            Data = data;
            // Named after the detail id, so id 12 gives "MileStone12".
            name = "MileStone" + data.EventDetailId;
            txtValue.text = Utils.ToMoneyFormat(data.MileStoneValue);
            // Any status other than Active or Received gets the not-yet-received label.
            switch (data.Status)
            {
                case EnumMilestoneStatus.Active:
                    txtStatus.text = LanguageManager.api.GetKey("ID_GUI_RECEIVE");
                    break;
                case EnumMilestoneStatus.Received:
                    txtStatus.text = LanguageManager.api.GetKey("ID_GUI_ALREADY_RECEIVE");
                    break;
                default:
                    txtStatus.text = LanguageManager.api.GetKey("ID_GUI_HAVENOT_RECEIVE");
                    break;
            }
            // Only received milestones are locked and show the mark; Active and other states stay
            // clickable, so a milestone not yet reached can still open its rewards.
            btnClaim.interactable = data.Status != EnumMilestoneStatus.Received;
            ReceivedGo.SetActive(data.Status == EnumMilestoneStatus.Received);
        }

        public void OnClickMe()
        {
            if (OnClickAction != null)
            {
                OnClickAction(this);
            }
        }
    }
}
