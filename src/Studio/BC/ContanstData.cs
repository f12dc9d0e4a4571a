/*
 * Exposes PlatformType, which returns 1 on every read.
 */
using UnityEngine;

namespace Studio.BC
{
	public static class BCContanst
	{
		public static int PlatformType
        {
            get
            {
				return 1;
            }
        }
	}

}
