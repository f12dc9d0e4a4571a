/*
 * Sets the CanvasScaler match axis at startup: screens at least 3:2 wide match height (1),
 * narrower ones match width (0).
 */
using UnityEngine;
using Studio.BC;
using UnityEngine.UI;

namespace Studio.BC
{
	public class BCCanvasHelper : MonoBehaviour {
		
		// Use this for initialization
		void Awake () {
			float designAspectRatio = 1.5f;
			// The float cast prevents integer division; 1920/1080 gives about 1.78, which is at
			// least 1.5, so the scaler matches height.
			float screenAspectRatio = (float)Screen.width / Screen.height;
			
			bool shouldSet = screenAspectRatio >= designAspectRatio;
			
			CanvasScaler scaler = GetComponent<CanvasScaler>();
			scaler.matchWidthOrHeight = shouldSet ? 1 : 0;
		}
	}
}
