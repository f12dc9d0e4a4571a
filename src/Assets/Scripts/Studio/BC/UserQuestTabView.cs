/*
 * Acts as a tab button for one quest group. SetTabData stores the quest record, names the button
 * after its group, wires the click and sets a localized title. A click passes this tab to
 * OnClickTab, and the Notify object is shown or hidden separately.
 */
using System;
using Newtonsoft.Json;
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class UserQuestTabView : MonoBehaviour
    {
        public UserQuestData TabData;
        public Text TabText;
        public Button TabButton;

        public Action<UserQuestTabView> OnClickTab;

        public GameObject Notify;

        public void SetTabData(UserQuestData tabData)
        {
            TabData = tabData;
            TabButton.name = "group_" + tabData.GroupID;
            BCUtils.AddClickListener(TabButton, "UserQuestIngame", OnTabButtonClick);

            // The key ends with the name of the EnumUserQuestRank member cast from GroupID, or
            // with the bare number if no member has that value.
            TabText.text = LanguageManager.api.GetKey("ID_GUI_USER_QUEST_TITLE_" + (EnumUserQuestRank)TabData.GroupID);
        }

        public void OnTabButtonClick()
        {
            if (OnClickTab != null)
            {
                OnClickTab(this);
            }
        }

        public void SetActiveNotify(bool isEnable)
        {
            Notify.SetActive(isEnable);
        }
    }
}
