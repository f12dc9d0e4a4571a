using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    // One tab of the event popup: shows an event's name and its "gift to receive" badge; the event views keep it to clear the badge.
    public class BCEventTabView : MonoBehaviour
    {
        public Text txtName;
        public Button btnTab;
        public GameObject NotifyGo;
        public GameObject SelectedGo;

        public EventData Data;
        public Action<BCEventTabView> OnClickAction;

        public int Type
        {
            get { return Data != null ? Data.EventType : 0; }
        }

        void Awake()
        {
            BCUtils.AddClickListener(btnTab, GetType().Name, OnClickMe);
        }

        public void SetData(EventData data)
        {
            Data = data;
            name = "Tab" + data.EventType;
            txtName.text = LanguageManager.api.GetKey(data.LocId);
            NotifyGo.SetActive(data.IsHaveGiftReceive);
        }

        public void EnableSelected(bool isSelected)
        {
            SelectedGo.SetActive(isSelected);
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
