/*
 * Draws one segment of the point progress bar between two milestone values, showing how far the
 * player's points fill it and a runner label with the current points when they fall inside the
 * segment.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class BCFishPointParameterLine : MonoBehaviour
    {
        public RectTransform Rect;
        public RectTransform CompleteLine;
        public GameObject ParameterRunner;
        public Text ParameterRunnerText;
        public Text MarkText;

        public void SetData(long oldPoint, long targetPoint, long currentPoint, int totalPoints)
        {
            MarkText.text = Utils.ToMoneyFormat(targetPoint);
            // Example: old 100, target 300 and current 200 give from 100, desc 200 and process
            // 0.5; with a parent width of 600 and 3 milestones, unit is 100 and CompleteLine's
            // width offset becomes -100. When old equals target only MarkText is set.
            if (targetPoint > oldPoint)
            {
                CompleteLine.gameObject.SetActive(currentPoint >= oldPoint);
                if (oldPoint <= currentPoint && currentPoint <= targetPoint)
                {
                    Transform parentRect = Rect.transform.parent;
                    var from = currentPoint - oldPoint;
                    var desc = targetPoint - oldPoint;
                    float process = (1 - ((float)from / desc));
                    var unit = process * parentRect.GetComponent<RectTransform>().rect.width / totalPoints;
                    CompleteLine.sizeDelta = new Vector2(-unit, CompleteLine.sizeDelta.y);
                    ParameterRunner.SetActive(true);
                    ParameterRunnerText.text = Utils.ToMoneyFormat(currentPoint);
                }
                else
                {
                    CompleteLine.sizeDelta = new Vector2(Rect.sizeDelta.x, CompleteLine.sizeDelta.y);
                }
            }
        }
    }
}
