/*
 * Drives the catch-fish quest panel. UserQuestInit parses the server's quest data into _quests,
 * fills one tab per quest and picks a quest; Select writes that quest's target and progress to the
 * texts. When the selected quest is complete, the card button sends a lucky-match spin request,
 * and CardButtonClickResponse shows the reward the server returned. _selected ties these calls
 * together, and the panel's active flag decides whether UserQuest hands this controller out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class UserQuestController : MonoBehaviour
    {
        public GameObject Panel;
        public Text QuestText;
        public Text ProgressText;
        public Text RewardText;
        public UserQuestTabView[] Tabs;

        private readonly List<UserQuestData> _quests = new List<UserQuestData>();
        private UserQuestData _selected;

        public bool IsQuestComplete
        {
            // True when any loaded quest is complete; false when there are no quests.
            get { return _quests.Exists(IsComplete); }
        }

        // the open quest panel is what answers the lucky-card spin
        public UserQuestController UserQuest
        {
            // Returns null while Panel is inactive, even though the controller itself exists.
            get { return Panel.activeSelf ? this : null; }
        }

        public void UserQuestInit(Dictionary<string, object> userQuestData)
        {
            _quests.Clear();
            // The data comes either as a list under "items", where each entry is one quest, or as
            // a single quest dictionary.
            if (userQuestData.ContainsKey("items"))
            {
                foreach (Dictionary<string, object> item in Utils.Get<List<object>>(userQuestData, "items"))
                {
                    _quests.Add(new UserQuestData().Parse(item));
                }
            }
            else
            {
                _quests.Add(new UserQuestData().Parse(userQuestData));
            }
            // Tabs beyond the quest count are hidden. Quests beyond Tabs.Length get no tab but
            // still count for IsQuestComplete. Example: with 3 tabs and 2 quests, tabs 0 and 1 are
            // shown and tab 2 is hidden.
            for (int i = 0; i < Tabs.Length; i++)
            {
                Tabs[i].gameObject.SetActive(i < _quests.Count);
                if (i < _quests.Count)
                {
                    Tabs[i].SetTabData(_quests[i]);
                    // The handler reads the tab's own TabData at click time rather than capturing
                    // the loop index.
                    Tabs[i].OnClickTab = tab => Select(tab.TabData);
                    Tabs[i].SetActiveNotify(IsComplete(_quests[i]));
                }
            }
            // The quest objects are new on every call, so the previous choice is found again by
            // GroupID, falling back to the first quest. With no quests nothing is selected anew
            // and _selected keeps its old value.
            var selected = _selected == null ? null : _quests.Find(x => x.GroupID == _selected.GroupID);
            if (_quests.Count > 0)
            {
                Select(selected ?? _quests[0]);
            }
        }

        public void UserQuestButtonClick()
        {
            Panel.SetActive(!Panel.activeSelf);
            var battleView = GetComponentInParent<BCBattleView>();
            // The battle view is told about the panel state only when it has more than 6 lobby
            // quest items.
            if (battleView != null && battleView.LobbyQuestItems.Length > 6)
            {
                battleView.SetQuestPanelState(Panel.activeSelf);
            }
        }

        public void OnCardButtonClick()
        {
            // A spin is requested only for a selected quest that is complete.
            if (_selected != null && IsComplete(_selected))
            {
                BCBattleService.Api.SendRequest("LUCKY_MATCH_SPIN", "ID", _selected.QuestID);
            }
        }

        public void CardButtonClickResponse(Dictionary<string, object> rewardData)
        {
            // A nonzero "ec" is an error. The "es" value is used as a language key for the message
            // box, and the reward text is left as it is.
            if (Utils.Get<int>(rewardData, "ec") != 0)
            {
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey(Utils.Get<string>(rewardData, "es")));
                return;
            }
            var dropId = Utils.Get<int>(rewardData, "idSuiteDropRate");
            // The reward is looked up by the returned id among the selected quest's suite
            // drop-rate rewards. If nothing is selected or no BaseID matches, the text is cleared.
            // Example: a localized name "Gold" with Quantity 50 shows "Gold x50".
            var reward = _selected == null ? null : BCCache.Api.DataConfig.GetSuiteDropRateRewards(_selected.SuiteDropRateID).Find(x => x.BaseID == dropId);
            RewardText.text = reward == null ? string.Empty : LanguageManager.api.GetKey("ID_GUI_ITEM_NAME_" + reward.LocId) + " x" + reward.Quantity;
        }

        private void Select(UserQuestData quest)
        {
            _selected = quest;
            QuestText.text = LanguageManager.api.GetKey("ID_GUI_CATCH") + LanguageManager.api.GetKey("ID_GUI_FISH_NAME_" + quest.QuestTargetID);
            ProgressText.text = quest.CurrentQuantity + "/" + quest.TargetQuantity;
            // Clears any reward left from a previous spin.
            RewardText.text = string.Empty;
        }

        private static bool IsComplete(UserQuestData quest)
        {
            // A zero or negative target never counts as complete. Example: 5/5 and 7/5 are
            // complete; 4/5 and 0/0 are not.
            return quest.TargetQuantity > 0 && quest.CurrentQuantity >= quest.TargetQuantity;
        }
    }
}
