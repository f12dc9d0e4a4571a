/*
 * Shows the room's boss quest: the boss icon, the target fish icon and name, a current/total
 * counter and a row of progress markers. RoomQuestInit rebuilds the whole display for a quest
 * number, showing one marker per quest reached, with an animated dot on the current one and a
 * filled bar for its progress. RoomQuestUpdate only refreshes the counter and bar while the quest
 * stays the same. When a new quest starts at zero, it plays a boss effect, fills the previous bar
 * and rebuilds through RoomQuestInit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Studio.BC
{
    public class RoomQuestController : MonoBehaviour
    {
        private int QuestID;
        
        [SerializeField]
        public Text QuestProcessText;
        [SerializeField]
        public Text QuestText;
        [SerializeField]
        public GameObject QuestTargetIcon;
        [SerializeField]
        public GameObject[] QuestProcesses;

        [SerializeField]
        public GameObject BossIcon;

        public void RoomQuestInit(int questID, int questtarget, int currentquantity, int questquantity, int bossID)
        {
            QuestID = questID;
            
            BossIcon.GetComponent<BCDynamicImage>().Type = EnumDynamicImageType.Fish;
            string assetpathBoss = BCCache.Api.DataConfig.FishWiki[bossID].Asset2D;
            BossIcon.GetComponent<BCDynamicImage>().SetImage(assetpathBoss);

            QuestProcessText.text = "<color=yellow>" + currentquantity + "/" + questquantity + "</color>";
            string QuestTargetFishName = LanguageManager.api.GetKey("ID_GUI_CATCH") + LanguageManager.api.GetKey("ID_GUI_FISH_NAME_" + questtarget);
            QuestText.text = QuestTargetFishName;
            HideAllQuestProcess();
            //Hiển thị các điểm mốc
            for (int i = 0; i < questID; i++)
            {
                
                // questID must be between 1 and the number of markers; for quest 3, markers 0, 1
                // and 2 are shown and index 2 gets the animated dot.
                QuestProcesses[i].SetActive(true);
                var pointObject = QuestProcesses[i].transform.Find("BossProcessPoint").gameObject;
                // Old dots are removed before a new pooled dot is attached, so rebuilding does not
                // stack dots.
                DestroyChildObject(pointObject);
                if (i == questID - 1)
                {
                    BCObjectPool.Api.GetEffectAsync("QuestDotAnimatingFX", (go) =>
                    {
                        go.transform.SetParent(pointObject.transform, false);
                        go.SetActive(true);
                    });
                    
                }
                else
                {
                    BCObjectPool.Api.GetEffectAsync("QuestDotFX", (go) =>
                    {
                        go.transform.SetParent(pointObject.transform, false);
                        go.SetActive(true);
                    });
                }
            }
            
            float ProcessPercent = ((float)currentquantity/questquantity);
            // The fill is current over total as a float; for example, 4 of 10 gives 0.4.
            QuestProcesses[(questID - 1)].transform.Find("BossProcessBar").GetComponent<Image>().fillAmount = ProcessPercent;

            QuestTargetIcon.GetComponent<BCDynamicImage>().Type = EnumDynamicImageType.Fish;
            string assetpath = BCCache.Api.DataConfig.FishWiki[questtarget].Asset2D;
            QuestTargetIcon.GetComponent<BCDynamicImage>().SetImage(assetpath);
        }

        public void RoomQuestUpdate(int questID, int questTarget, int currentQuantity, int questQuantity, int bossID)
        {
            
            // A different quest id with a count of 0 marks the start of the next quest. The
            // rebuild runs inside the effect callback, so QuestID changes only once the effect has
            // been delivered.
            if (questID != QuestID && currentQuantity == 0)
            {
                BCObjectPool.Api.GetEffectAsync("QuestBossFX", (go) =>
                {
                    go.transform.SetParent(BossIcon.transform, false);
                    go.SetActive(true);
                    GameObject.Destroy(go, 3f);
                    //chuẩn lại process
                    if (questID != 1)
                    {
                        // Quest 1 has no previous marker; for quest 3, the bar at index 1 is set
                        // full.
                        QuestProcesses[(questID - 2)].transform.Find("BossProcessBar").GetComponent<Image>().fillAmount = 1;
                    }
                    RoomQuestInit(questID, questTarget, currentQuantity, questQuantity, bossID);
                });
                
            }
            else
            {
                QuestProcessText.text = "<color=yellow>" + currentQuantity + "/" + questQuantity + "</color>";
                float ProcessPercent = ((float)currentQuantity / questQuantity);
                QuestProcesses[(questID - 1)].transform.Find("BossProcessBar").GetComponent<Image>().fillAmount = ProcessPercent;
            }
            
        }

        private void DestroyChildObject(GameObject Go)
        {
            // Destroy takes effect at the end of the frame, so removing children while enumerating
            // the transform does not disturb the loop.
            foreach (Transform child in Go.transform)
            {
                if (child.gameObject != Go)
                {
                    GameObject.Destroy(child.gameObject);
                }
            }
        }
        
        private void HideAllQuestProcess()
        {
            foreach (GameObject questProcess in QuestProcesses)
            {
                questProcess.SetActive(false);
            }
        }
       
    }
}
