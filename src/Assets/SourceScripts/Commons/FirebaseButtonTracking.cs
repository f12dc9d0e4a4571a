using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio.BC
{
    // Tracks the clicks of the button it sits on (the analytics event is only logged here).
    public class FirebaseButtonTracking : MonoBehaviour, IPointerClickHandler
    {
        public TrackType Type;
        public string TrackPrefix;

        public void OnPointerClick(PointerEventData eventData)
        {
            DebugX.Log("Track " + Type + ": " + TrackPrefix);
        }
    }
}
