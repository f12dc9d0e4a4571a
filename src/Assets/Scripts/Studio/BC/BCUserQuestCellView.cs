/*
 * Displays one quest entry in a list: a localized title, a progress bar with a count, an icon, a
 * receive button and a nested scroller of reward items. SetData fills all of these and reloads the
 * inner Scroller. OnEnable has already made this object that scroller's delegate, so the scroller
 * gets its cell count, size and views from the methods at the end. OnEnable must run before
 * SetData, because it measures the reward cell width and sets the delegate. A click on the receive
 * button passes this cell to OnClickReceiveAction.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WELRALIX.DynamicScroller;
using UnityEngine;
using UnityEngine.UI;
namespace Studio.BC
{
    public class BCUserQuestCellView : DynamicScrollerCellView, IDynamicScrollerDelegate
    {
        public Text2 txtQuestTitle;
        public Text txtProgressing;
        public Button btnReceive;
        public Text txtReceive;
        public BCItemView itemReward;
        public BCItemView itemQuest;
        public Slider progressBar;

        public Action<BCUserQuestCellView> OnClickReceiveAction;
        public LifeQuestItemData Data;

        public DynamicScroller Scroller;

        public BCItemView Prefab;

        private float _cellWidth;
        private int _selectedIndex;

        private List<ItemData> _listRewardItems;

        void Awake()
        {
            // Clicks on the quest icon are turned off once, before any SetData call.
            itemQuest.IsAllowClick = false;
        }

        void OnEnable()
        {
            // The template item is measured before it is hidden, and GetCellSize returns this one
            // width for every reward cell.
            _cellWidth = Prefab.GetComponent<RectTransform>().rect.size.x;
            // The template stays inactive, and GetCellView activates each view it gets from the
            // scroller.
            Prefab.gameObject.SetActive(false);

            Scroller.Delegate = this;
        }

        public void SetData(LifeQuestItemData data)
        {
            Data = data;

            // Any child named gift_open under the button is destroyed each time the cell is
            // filled.
            var effect = btnReceive.transform.Find("gift_open");
            if (effect != null)
            {
                Destroy(effect.gameObject);
            }

            // For example, Type 1, GroupId 2 and QuestId 5 give ID_GUI_QUEST_DESC_1_2_5, and the
            // button name is built from the same string.
            var questName = "ID_GUI_QUEST_DESC_" + data.Type + "_" + data.GroupId + "_" + data.QuestId;
            txtQuestTitle.SetLocalize(questName);

            // The float cast avoids integer division, so Current 3 and Quantity 4 give 0.75 rather
            // than 0.
            var progress = (float)data.Current / data.Quantity;

            progressBar.value = progress;
            txtProgressing.text = data.Current + "/" + data.Quantity;
            // The button works only when progress is complete and the reward is not yet received.
            // With 4/4 or 5/4 and not received, it is enabled; once received, it is disabled.
            btnReceive.interactable = data.Current >= data.Quantity && !data.IsReceived;
            btnReceive.name = "btnReceive_" + questName;

            BCUtils.AddClickListener(btnReceive, "User Quest", OnClickReceive);

            if (data.IsReceived)
            {
                txtReceive.text = LanguageManager.api.GetKey("ID_GUI_ALREADY_RECEIVE");
            }
            else
            {
                txtReceive.text = LanguageManager.api.GetKey("ID_GUI_RECEIVE_REWARD");
            }

            // Type values other than 1 to 4 leave the icon's previous image type unchanged.
            switch (data.Type)
            {
                case 1: //fish
                    itemQuest.ChangeItemImageType(EnumDynamicImageType.Fish);
                    break;
                case 2: //skill
                    itemQuest.ChangeItemImageType(EnumDynamicImageType.Skill);
                    break;
                case 3:
                case 4://icon
                    itemQuest.ChangeItemImageType(EnumDynamicImageType.Quest);
                    break;
            }

            itemQuest.SetData(data.Asset);

            // The same list instance is reused: it is cleared and then refilled with this quest's
            // rewards for the scroller to read.
            var listRewardItems = ListRewardItems;
            listRewardItems.Clear();
            listRewardItems.AddRange(BCCache.Api.DataConfig.GetSuiteCommonRewards(data.SuiteCommonId));

            // The reload runs after the refill so the scroller's count and views match the new
            // rewards.
            Scroller.ReloadData();
            Scroller.EnableScrollRect(true);
        }

        void OnClickReceive()
        {
            if (OnClickReceiveAction != null)
            {
                OnClickReceiveAction(this);
            }
        }

        /// <summary>
        /// The list is created on first access, so GetCellCount sees an empty list rather than null
        /// even before SetData.
        /// </summary>
        public List<ItemData> ListRewardItems
        {
            get
            {
                if (_listRewardItems == null)
                {
                    _listRewardItems = new List<ItemData>();
                }

                return _listRewardItems;
            }
        }

        #region IDynamicScrollerDelegate implementation

        public int GetCellCount(DynamicScroller scroller)
        {
            return ListRewardItems.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return _cellWidth;
        }

        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            // dataIndex indexes ListRewardItems directly, so it must stay below GetCellCount.
            var cellView = Scroller.GetCellView(Prefab, dataIndex) as BCItemView;
            cellView.gameObject.SetActive(true);
            cellView.SetData(true, ListRewardItems[dataIndex]);


            return cellView;
        }

        #endregion
    }
}
