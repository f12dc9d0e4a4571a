/*
 * Static helpers for reading loosely typed JSON and socket data, formatting numbers and times, and
 * small Unity tasks. Get looks up a key and hands the value to Convert. Convert accepts values
 * already of type T, strings, bools, int arrays built from lists, and numeric primitives, and
 * returns default(T) for any other target or any failed conversion. JSON is read with MiniJSON and
 * written with Newtonsoft. UtilsExtension only forwards to these helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MiniJSON;
using Newtonsoft.Json;
using UnityEngine;

namespace Studio
{
	public static class Utils
	{
		public static T Get<T>(Dictionary<string, object> data, string key, bool isHideLog = false)
		{
			object value;
			if (data == null || key == null || !data.TryGetValue(key, out value) || value == null)
			{
				if (!isHideLog)
				{
					DebugX.Log("Utils.Get: missing key " + key);
				}
				// A missing key and a null value both give default(T), so a result of 0 or null
				// cannot be told apart from absence.
				return default(T);
			}
			return Convert<T>(value);
		}

		static T Convert<T>(object value)
		{
			// An exact type match is returned as is, so a boxed long comes back unchanged only
			// when T is long.
			if (value is T)
			{
				return (T)value;
			}
			var type = typeof(T);
			try
			{
				if (type == typeof(string))
				{
					return (T)(object)System.Convert.ToString(value, CultureInfo.InvariantCulture);
				}
				if (type == typeof(bool))
				{
					return (T)(object)ToBool(value);
				}
				if (type == typeof(int[]) && value is IList)
				{
					var list = (IList)value;
					var arr = new int[list.Count];
					// Each element goes through ToInt, so "3.7" becomes 3 and an unparsable entry
					// becomes 0.
					for (int i = 0; i < arr.Length; i++) arr[i] = ToInt(list[i]);
					return (T)(object)arr;
				}
				if (type.IsPrimitive || type == typeof(decimal))
				{
					// Numbers pass through double, while strings are parsed directly. For int, a
					// double 2.7 rounds to 3, but the string "2.7" fails to parse and the catch
					// yields 0.
					return (T)System.Convert.ChangeType(value is string ? value : System.Convert.ToDouble(value, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
				}
			}
			catch (Exception)
			{
			}
			return default(T);
		}

		public static bool IsDicNullOrEmpty(Dictionary<string, object> dic, string logName = "")
		{
			return dic == null || dic.Count == 0;
		}

		public static Dictionary<string, object> JsonToDictionary(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			// A top level that is not a JSON object, such as an array, gives null.
			return Json.Deserialize(json) as Dictionary<string, object>;
		}

		public static string DictionaryToJson(Dictionary<string, object> dic)
		{
			return JsonConvert.SerializeObject(dic);
		}

		public static string DeepTrace(object obj, int level = 0)
		{
			return SfsObjectUtils.DeepTrace(obj, level);
		}

		public static bool ToBool(object value)
		{
			if (value is bool) return (bool)value;
			// Only "1" and "true" in any letter case are true; every other string, including "2",
			// is false.
			if (value is string) return (string)value == "1" || ((string)value).ToLower() == "true";
			// Other values are true when their whole-number part is nonzero, so 0.5 gives false.
			return value != null && ToLong(value) != 0;
		}

		public static int ToInt(object value, int defaultValue = 0)
		{
			return (int)ToLong(value, defaultValue);
		}

		public static long ToLong(object value, long defaultValue = 0)
		{
			if (value == null) return defaultValue;
			double result;
			// Parses the invariant string form and truncates toward zero, so 3.9 gives 3 and -3.9
			// gives -3. Text that is not a number gives defaultValue.
			if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				return (long)result;
			}
			return defaultValue;
		}

		public static float ToFloat(object value, float defaultValue = 0)
		{
			float result;
			return float.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		static float[] ToFloats(string value, int size)
		{
			var result = new float[size];
			if (string.IsNullOrEmpty(value)) return result;
			// Brackets and spaces at the ends are trimmed, so "(1, 2, 3)" yields 1, 2 and 3.
			// Missing or unparsable parts stay 0.
			var parts = value.Trim('(', ')', '[', ']', ' ').Split(',');
			for (int i = 0; i < size && i < parts.Length; i++) result[i] = ToFloat(parts[i].Trim());
			return result;
		}

		public static Vector3 ToVector3(string value)
		{
			var f = ToFloats(value, 3);
			return new Vector3(f[0], f[1], f[2]);
		}

		public static Vector2 ToVector2(string value)
		{
			var f = ToFloats(value, 2);
			return new Vector2(f[0], f[1]);
		}

		public static Color ColorFromHex(string hex)
		{
			hex = hex.TrimStart('#');
			// Six digits get full alpha appended, and the value is read as RRGGBBAA. For example,
			// "#FF000080" is red at about 0.5 alpha.
			if (hex.Length == 6) hex += "FF";
			var v = uint.Parse(hex, NumberStyles.HexNumber);
			return new Color((v >> 24 & 255) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
		}

		public static string ToMoneyFormat(long value)
		{
			return value.ToString("#,0", CultureInfo.InvariantCulture);
		}

		public static string ToQuantityFormat(long value, bool isShort = true)
		{
			if (isShort)
			{
				// Values from 10000 up are shortened with at most one decimal, so 12345 gives
				// "12.3K" and 2500000 gives "2.5M". Smaller values and negatives use grouping, as
				// in "9,999".
				if (value >= 1000000000) return (value / 1000000000f).ToString("0.#", CultureInfo.InvariantCulture) + "B";
				if (value >= 1000000) return (value / 1000000f).ToString("0.#", CultureInfo.InvariantCulture) + "M";
				if (value >= 10000) return (value / 1000f).ToString("0.#", CultureInfo.InvariantCulture) + "K";
			}
			return ToMoneyFormat(value);
		}

		public static int[] GetTimeFormatArr(int seconds)
		{
			seconds = Math.Max(0, seconds);
			// Splits into days, hours, minutes and seconds, so 90061 gives 1, 1, 1, 1. Negative
			// input counts as 0.
			return new[] { seconds / 86400, seconds / 3600 % 24, seconds / 60 % 60, seconds % 60 };
		}

		public static string GetTimeFormatString(int seconds)
		{
			var arr = GetTimeFormatArr(seconds);
			var time = string.Format("{0:00}:{1:00}:{2:00}", arr[1], arr[2], arr[3]);
			// Days appear only when nonzero, as in "1d 01:01:01".
			return arr[0] > 0 ? arr[0] + "d " + time : time;
		}

		public static void ClearAllChild(Transform parent)
		{
			if (parent == null) return;
			// Destroy takes effect at the end of the frame, so childCount is unchanged right after
			// this call.
			for (int i = parent.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
			}
		}

		public static void SetLayer(GameObject go, string layerName)
		{
			var layer = LayerMask.NameToLayer(layerName);
			foreach (var t in go.GetComponentsInChildren<Transform>(true))
			{
				t.gameObject.layer = layer;
			}
		}

		public static void OpenURL(string url)
		{
			Application.OpenURL(url);
		}

		public static string GetGameOS()
		{
			// Every platform other than iOS and WebGL, including the editor and desktop, reports
			// "android".
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer: return "ios";
				case RuntimePlatform.WebGLPlayer: return "web";
				default: return "android";
			}
		}

		public static string GetDeviceUniqueIdentifier()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}

		public static string GenerateFakeVersionForWeb()
		{
			// Built from the current UTC tick count, so the value changes on every call.
			return "v=" + DateTime.UtcNow.Ticks;
		}

		public static class SimpleEncryptDecrypt
		{
			const string Key = "BCStudio";

			static byte[] Xor(byte[] data)
			{
				// XORs with the repeating key bytes, so applying it twice restores the input,
				// which is why Encrypt and Decrypt share it. The array is changed in place.
				for (int i = 0; i < data.Length; i++) data[i] ^= (byte)Key[i % Key.Length];
				return data;
			}

			public static string Encrypt(string text)
			{
				return System.Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));
			}

			public static string Decrypt(string text)
			{
				// Surrounding whitespace is trimmed before Base64 decoding.
				return Encoding.UTF8.GetString(Xor(System.Convert.FromBase64String(text.Trim())));
			}
		}
	}

	public static class UtilsExtension
	{
		public static T Get<T>(this Dictionary<string, object> data, string key, bool isHideLog = false)
		{
			return Utils.Get<T>(data, key, isHideLog);
		}

		public static string DeepTrace(this Dictionary<string, object> data)
		{
			return Utils.DeepTrace(data);
		}

		public static int ToInt(this object value)
		{
			return Utils.ToInt(value);
		}

		public static bool ToBool(this int value)
		{
			// The int goes to the object overload, so any nonzero value is true.
			return Utils.ToBool(value);
		}

		public static bool HasEncrypt(this string text)
		{
			text = text == null ? string.Empty : text.Trim();
			// Any non-empty text that does not start with '{' or '[', and so is not raw JSON,
			// counts as encrypted.
			return text.Length > 0 && text[0] != '{' && text[0] != '[';
		}

		public static string Decrypt(this string text)
		{
			return Utils.SimpleEncryptDecrypt.Decrypt(text);
		}
	}
}
