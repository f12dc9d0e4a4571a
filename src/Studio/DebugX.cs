/*
 * Logs through Unity's Debug class only while IsEnable is set.
 */
using UnityEngine;

namespace Studio
{
	public static class DebugX
	{
		public static bool IsEnable = true;

		public static void Log(object message)
		{
			if (IsEnable) Debug.Log(message);
		}

		public static void LogWarning(object message)
		{
			if (IsEnable) Debug.LogWarning(message);
		}

		/// <summary>
		/// Errors are logged even when IsEnable is false.
		/// </summary>
		public static void LogError(object message)
		{
			Debug.LogError(message);
		}
	}
}
