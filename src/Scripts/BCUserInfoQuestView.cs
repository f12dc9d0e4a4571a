/*
 * Lists the player's life quests in one scroller, claimable ones first, and handles reward claims.
 * SetData builds Quest from the server's "items". Each entry is merged into a deep copy of the
 * configured quest matching both quest and group id, and SetData sets the tab marker when any
 * quest can be claimed. The scroller pulls count, size and cells from Quest through the delegate
 * methods. A claim either replaces the row in place with the next quest the reply names or removes
 * it, then recomputes the marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRALIX.DynamicScroller;
using UnityEngine.UI;
using UnityEngine;

namespace Studio.BC
{
    public class BCUserInfoQuestView : MonoBehaviour, IDynamicScrollerDelegate
    {
        /// <summary>
        /// Set by SetData; the parent view resets it when disabled, forcing a reload on the next
        /// visit.
        /// </summary>
        [HideInInspector] public bool IsFirstLoadData = false;
        public DynamicScroller Scroller;
        public BCUserQuestCellView prefabItem;
        public BCTabView TabView;
        public Transform QuestRewardPos;

        private List<LifeQuestItemData> _quest;
        public List<LifeQuestItemData> Quest
        {
            get
            {
                if (_quest == null)
                {
                    _quest = new List<LifeQuestItemData>();
                }
                return _quest;
            }
        }

        /// <summary>
        /// Read from the prefab height in Awake, with 140 when the rect reports zero.
        /// </summary>
        private float cellSize;

        /// <summary>
        /// Hides the prefab, which serves only as a template for recycled cells, and makes this
        /// view the scroller's delegate.
        /// </summary>
        void Awake()
        {
            cellSize = prefabItem.GetComponent<RectTransform>().rect.size.y;
            if (cellSize == 0)
            {
                cellSize = 140;
            }
            prefabItem.gameObject.SetActive(false);
            Scroller.Delegate = this;
        }

        /// <summary>
        /// Expects "items" as a list of dictionaries. Unlike achievements, the list holds only the
        /// quests the server reports.
        /// </summary>
        public void SetData(Dictionary<string, object> data)
        {
            IsFirstLoadData = true;
            // Cleared first so the marker reflects only the claimable quests found below.
            TabView.QuestNotify.SetActive(false);
            Quest.Clear();
            List<object> items = data.Get<List<object>>("items", true);
            if (items != null)
            {
                List<LifeQuestItemData> notReceived = new List<LifeQuestItemData>();
                List<LifeQuestItemData> received = new List<LifeQuestItemData>();
                foreach (Dictionary<string, object> infoDic in items)
                {
                    int questId = infoDic.Get<int>("quest_id", true);
                    int groupId = infoDic.Get<int>("group_id", true);
                    // A match needs both quest_id and group_id. The matched config entry is deep
                    // cloned so parsing leaves the shared list unchanged; with no match, the quest
                    // is built from the server entry alone.
                    LifeQuestItemData questBase = BCCache.Api.DataConfig.ListLifeQuest.Find(x => x.QuestId == questId && x.GroupId == groupId);
                    if (questBase != null)
                    {
                        questBase = BCUtils.DeepClone(questBase);
                        questBase.Parse(infoDic);
                    }
                    else
                    {
                        questBase = new LifeQuestItemData(infoDic);
                    }
                    // Claimable quests are inserted at the head, so they appear in reverse server
                    // order ahead of the rest. Example: A done, B not, C done gives C, A, B.
                    if (!questBase.IsReceived && questBase.Current >= questBase.Quantity)
                    {
                        TabView.QuestNotify.SetActive(true);
                        Quest.Insert(0, questBase);
                    }
                    else
                    {
                        Quest.Add(questBase);
                    }
                }
            }
            Scroller.ReloadData(true);
        }

        /// <summary>
        /// Reloads the stored list without a server request.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
            Scroller.ReloadData(true);
        }

        public int GetCellCount(DynamicScroller scroller)
        {
            return Quest.Count;
        }

        public float GetCellSize(DynamicScroller scroller, int dataIndex)
        {
            return cellSize;
        }

        /// <summary>
        /// Cells are recycled from the hidden prefab, so each is reactivated and its claim callback
        /// reassigned on every reuse.
        /// </summary>
        public DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex)
        {
            BCUserQuestCellView cell = scroller.GetCellView(prefabItem, dataIndex) as BCUserQuestCellView;
            cell.gameObject.SetActive(true);
            cell.SetData(Quest[dataIndex]);
            cell.OnClickReceiveAction = OnClickReceiveQuestReward;
            return cell;
        }

        /// <summary>
        /// Claims by the row's Id while the loading overlay is shown; the reply's quest_id and
        /// group_id name the next quest in the config list.
        /// </summary>
        void OnClickReceiveQuestReward(BCUserQuestCellView view)
        {
            BCViewHelper.Api.ShowLoading();
            BCGameService.Api.ReceiveLifeQuestReward(view.Data.Id, (response) =>
            {
                int quest_id = response.Get<int>("quest_id", true);
                int group_id = response.Get<int>("group_id", true);

                LifeQuestItemData vanish = Quest.Find(x => x.Id == view.Data.Id);
                bool hide = response.Get<int>("is_hide", true).ToBool();
                LifeQuestItemData qso = BCCache.Api.DataConfig.ListLifeQuest.Find(x => x.QuestId == quest_id && x.GroupId == group_id);

                // Starts one delivery effect per visible item in the cell's own reward scroller,
                // each flying from the item to QuestRewardPos.
                foreach (DynamicScrollerCellView cell in view.Scroller.ActiveCells)
                {
                    BCObjectPool.Api.GetEffectAsync("FishItemDelivery", (goDelivery) =>
                    {
                        BCItemView itemView = cell as BCItemView;
                        goDelivery.transform.SetParent(transform);
                        BCSpecialFishItemDeliveryView script = goDelivery.GetComponent<BCSpecialFishItemDeliveryView>();
                        script.transform.position = itemView.transform.position;
                        goDelivery.SetActive(true);
                        script.Init(itemView.Data, QuestRewardPos.transform.position);
                    });
                }
                // With a configured next quest, a clone parsed from the reply is merged into the
                // existing row object and the cell redrawn in place, so order and count stay the
                // same. Otherwise the row is removed and the scroller reloaded.
                if (qso != null)
                {
                    qso = BCUtils.DeepClone(qso);
                    qso.Parse(response);
                    vanish.Parse(qso);
                    view.SetData(vanish);
                    BCObjectPool.Api.GetEffectAsync("gift_open", goFx =>
                    {
                        goFx.name = "gift_open";
                        goFx.transform.SetParent(view.btnReceive.gameObject.transform);
                        goFx.transform.localPosition = Vector3.zero;
                        goFx.gameObject.SetActive(true);
                    });
                }
                else
                {
                    Quest.Remove(vanish);
                    Scroller.ReloadData(true);
                }
                // The marker is recomputed over the remaining quests after the list changes.
                TabView.QuestNotify.SetActive(false);
                foreach (LifeQuestItemData questBase in Quest)
                {
                    if (questBase.Current >= questBase.Quantity)
                    {
                        if (!questBase.IsReceived)
                        {
                            TabView.QuestNotify.SetActive(true);
                        }
                    }
                }
                BCViewHelper.Api.HideLoading();
            });
        }

        /// <summary>
        /// True when any quest has reached its quantity and is not yet received.
        /// </summary>
        public bool IsHaveReward()
        {
            return Quest.Any(x => !x.IsReceived && x.Current >= x.Quantity);
        }
    }
}
