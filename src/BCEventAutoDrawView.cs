/*
 * SetData reuses the milestone views from earlier calls and creates only those beyond the current
 * count, so calling it again after an update refreshes in place. Extra views left from a longer
 * earlier list are hidden. A click on any milestone is forwarded to OnClickAction. The tab passed
 * in is remembered, so later calls can pass null and still update its badge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.BC
{
    // Draws the milestone track of a generic event (one BCEventMileStoneView each) and keeps its tab's badge in step.
    public class BCEventAutoDrawView : MonoBehaviour
    {
        public Transform Container;
        public BCEventMileStoneView PrefabMileStone;

        public Action<BCEventMileStoneView> OnClickAction;

        private readonly List<BCEventMileStoneView> _mileStones = new List<BCEventMileStoneView>();
        private BCEventTabView _tab;

        void Awake()
        {
            PrefabMileStone.gameObject.SetActive(false);
        }

        public void SetData(EventData data, BCEventTabView tab)
        {
            // A null tab keeps the tab remembered earlier.
            if (tab != null)
            {
                _tab = tab;
            }

            // Every view is hidden first and the needed ones are shown again below, so with 5
            // views and 3 milestones the last 2 stay hidden.
            foreach (BCEventMileStoneView view in _mileStones)
            {
                view.gameObject.SetActive(false);
            }

            for (int i = 0; i < data.MileStones.Count; i++)
            {
                if (i >= _mileStones.Count)
                {
                    BCEventMileStoneView view = Instantiate(PrefabMileStone, Container, false);
                    // The handler is wired once, when the view is created; reused views keep it.
                    view.OnClickAction = OnClickMileStone;
                    _mileStones.Add(view);
                }
                _mileStones[i].gameObject.SetActive(true);
                _mileStones[i].SetData(data.MileStones[i]);
            }

            if (_tab != null)
            {
                // The badge shows while any milestone is Active, the same state in which the
                // reward popup enables receiving.
                _tab.NotifyGo.SetActive(data.MileStones.Exists(x => x.Status == EnumMilestoneStatus.Active));
            }
        }

        private void OnClickMileStone(BCEventMileStoneView view)
        {
            if (OnClickAction != null)
            {
                OnClickAction(view);
            }
        }
    }
}
