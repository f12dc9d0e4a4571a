/*
 * Builds the extra skill buttons from a list. Each entry's prefab is fetched from the skill pool
 * and placed in Container at its Pos sibling index. Its SkillButton child is then given the
 * entry's data and recorded under its SkillID.
 */
using UnityEngine;
using WELRALIX.DynamicScroller;
using System.Collections.Generic;

namespace Studio.BC
{
    public class BCExtraSkillController : MonoBehaviour
    {
        public Transform Container;
        public BCItemSkillController PrefabItem;

        /// <summary>
        /// Init Button
        /// </summary>
        public Dictionary<int, BCItemSkillController> SetData(List<IngameSkillData> listItem)
        {
            Dictionary<int, BCItemSkillController> listSkill = new Dictionary<int, BCItemSkillController>();
            foreach (var item in listItem)
            {
                BCObjectPool.Api.GetSkillAsync(item.PrefabName, (go) =>
                {
                    go.transform.SetParent(Container);
                    go.SetActive(true);
                    go.transform.SetSiblingIndex(item.Pos);
                    var cell = go.transform.Find("SkillButton").GetComponent<BCItemSkillController>();
                    cell.SetData(item);
                    // Entries appear in the dictionary only as each pool callback runs, and a
                    // repeated SkillID makes Add throw.
                    listSkill.Add(item.SkillID, cell);
                });
            }
            var SkillContainerTrans = gameObject.GetComponent<RectTransform>();
            // The height allows one extra row: with a prefab height of 100 and 3 skills it is (100
            // + 15) * 4 = 460.
            SkillContainerTrans.sizeDelta = new Vector2(SkillContainerTrans.sizeDelta.x, (PrefabItem.GetComponent<RectTransform>().sizeDelta.y + 15) * (listItem.Count + 1));
            return listSkill;
        }
    }
}
