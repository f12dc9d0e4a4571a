/*
 * Marks one milestone point on the progress bar as reached when the current points are at least
 * its target.
 */
using UnityEngine;

namespace Studio.BC
{
    public class BCFishPointParameterMark : MonoBehaviour
    {
        public RectTransform Rect;
        public GameObject CompletePoint;

        public void SetData(long oldPoint, long targetPoint, long currentPoint)
        {
            CompletePoint.SetActive(currentPoint >= targetPoint);
        }
    }
}
