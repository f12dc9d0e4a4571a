/*
 * Counts down a time-left display every frame, starting from the seconds value given to
 * InitTimeLeft. It shows the time as hh:mm:ss and shows 00:00:00 once all three parts reach zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class TimeLeftController : MonoBehaviour
    {
        public Text TimeLeftText;

		private float hour;
		private float minute;
		private float second;

		public void InitTimeLeft(long challengeTimeLeft)
		{
			challengeTimeLeft = challengeTimeLeft + 3;  // Hack them gio

			// The division happens on the long before the result becomes a float, so each part is
			// a whole number. For example, 3725 becomes 3728 and displays as 01:02:08.
			hour            = challengeTimeLeft / 3600;
			challengeTimeLeft    %= 3600;

			minute          = challengeTimeLeft / 60;
			challengeTimeLeft    %= 60;

			second          = challengeTimeLeft;

			TimeLeftText.text = ((int)hour).ToString("D2") + ":" + ((int)minute) .ToString("D2") + ":" + ((int)second) .ToString("D2");
		}

		private void Update()
		{
			if (hour > 0 || minute > 0 || second > 0)
			{
				second -= Time.deltaTime;
				// When the seconds run out, the minute is decremented, or the hour if minutes are
				// already at zero, and the lower field is refilled to 60.
				if (second <= 0)
				{
					if (minute <= 0)
					{
						hour--;
						if (hour >= 0)
						{
							minute = 60;
						}
					}
					else
					{
						minute--;
						second = 60;
					}
				}
				TimeLeftText.text = string.Empty + ((int)hour).ToString("D2") + ":" + ((int)minute).ToString("D2") + ":" + ((int)second).ToString("D2");
			}
			else
			{
				TimeLeftText.text = "00:00:00";
			}
		}
	}
}
