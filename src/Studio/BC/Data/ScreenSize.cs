/*
 * Gives screen-size constants and scale factors that compare the current Screen size with a
 * 960×640 base. For example, a 1920×1080 screen gives ScaleX 2.0 and ScaleY 1.6875.
 */
using UnityEngine;

namespace Studio.BC
{
	public static class ScreenSize
	{

		public const int MinWidth = 0;
		public const int MinHeight = 0;

		public const int MiddleWidth = 640;
		public const int MiddleHeight = 360;

		public const int MaxWidth = 1280;
		public const int MaxHeight = 800;

		public static float ScaleX
		{
            get
            {
                // Float division, so widths that are not a multiple of 960 keep their fractional
                // part instead of being truncated.
                return Screen.width / 960f;
            }
        }

		public static float ScaleY
		{
            get
            {
                return Screen.height / 640f;
            }
        }
	}
}
