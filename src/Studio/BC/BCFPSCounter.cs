/*
 * Shows frames counted per roughly one-second window, plus the current quality level, and is
 * enabled only when BCConfig.Api.M_ShowFps is set.
 */
using UnityEngine;
using UnityEngine.UI;
using Studio.BC;

namespace Studio.BC
{
	public class BCFPSCounter : MonoBehaviour {
		public Text FpsText;
		private float _startTime;
		private float _counter;
		private bool _isReset = true;

		void Awake(){
			this.gameObject.SetActive (BCConfig.Api.M_ShowFps);

		}

		void Update () {
			// Shows the count from the window just ended (0 on the first frame), then starts a new
			// window; this frame counts toward it.
			if (_isReset) {
				if (FpsText != null) {
					FpsText.text = _counter + " FPS " + QualitySettings.GetQualityLevel();
				}

				_startTime = Time.time;
				_counter = 0;
				_isReset = false;
			}
			
			_counter++;
			if (Time.time - _startTime >= 1) {
				_isReset = true;
			}
		}
	}
}
