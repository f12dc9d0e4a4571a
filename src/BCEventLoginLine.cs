using UnityEngine;

namespace Studio.BC
{
    // A stretch of the daily-login track: its width is the distance (in days) to the next reward day; empty stretches hide.
    public class BCEventLoginLine : MonoBehaviour
    {
        public void SetLineLength(float length)
        {
            RectTransform rect = GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(length, rect.sizeDelta.y);
            gameObject.SetActive(length > 0);
        }
    }
}
