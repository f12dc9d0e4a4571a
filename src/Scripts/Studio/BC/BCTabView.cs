/*
 * A tab button that reports its own clicks through OnClickAction and shows a Selected marker. The
 * owner, such as BCFriendView, sets the handler and decides which tab is selected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    /// <summary>
    /// Guarantees the Button that Awake fetches.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class BCTabView : MonoBehaviour
    {
        public EnumFeature Type;
        public GameObject Selected;
        public GameObject QuestNotify;

        /// <summary>
        /// Holds one handler: assigning replaces it, and with none set a click does nothing.
        /// </summary>
        public Action<BCTabView> OnClickAction;

        void Awake()
        {
            GetComponent<Button>().AddClickListener(GetType().Name, OnClickTab);
        }

        void OnClickTab()
        {
            if (OnClickAction != null)
            {
                OnClickAction(this);
            }
        }

        public void EnableSelected(bool isSelected)
        {
            Selected.SetActive(isSelected);
        }
    }
}
