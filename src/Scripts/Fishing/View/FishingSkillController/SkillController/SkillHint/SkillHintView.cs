/*
 * Fills a skill hint. It clears the text container, fetches a pooled "PoppingText" effect
 * asynchronously and localizes it with a key built from the hint's Loc_id, and tints every line
 * image with the hint's colour string.
 */
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;


namespace Studio.BC
{
    public class SkillHintView : MonoBehaviour
    {
        public Image[] LineImages;
        public Transform TextContainer;

        public void SetData(SkillHintData data)
        {
            Utils.ClearAllChild(TextContainer);
            // The text arrives in a callback, so the images may be tinted before the text appears.
            // For a Loc_id of 3 the key is "ID_GUI_SKILL_HINT_3".
            BCObjectPool.Api.GetEffectAsync("PoppingText", (go) =>
            {
                go.transform.SetParent(TextContainer);
                go.transform.localScale = new Vector3(1f,1f,1f);
                go.transform.localPosition = new Vector3(0f, 0f,0f);
                go.SetActive(true);
                var text = go.GetComponent<Text2>();
                text.SetLocalize("ID_GUI_SKILL_HINT_"+data.Loc_id);

            });

            foreach (Image img in LineImages)
            {
                Color color;
                ColorUtility.TryParseHtmlString(data.Color_id, out color);
                img.color = color;
            }
        }
    }
}
