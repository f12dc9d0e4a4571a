// Stand-in for CodeStage Anti-Cheat Toolkit (ACTk): ObscuredPrefs, kept on top of UnityEngine.PlayerPrefs.
// Keys are stored as "ACTk." + base64(key); values as base64 of (type tag + text) XOR-ed with ACTk's default crypto key,
// so a GetBool never reads a string and values are not plain text. Plain PlayerPrefs keys of the same name are still read.
using System;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		private const string CryptoKey = "e806f6";

		private static string Key(string key) { return "ACTk." + Convert.ToBase64String(Encoding.UTF8.GetBytes(key)); }

		private static byte[] Xor(byte[] data)
		{
			var k = Encoding.UTF8.GetBytes(CryptoKey);
			for (int i = 0; i < data.Length; i++) data[i] ^= k[i % k.Length];
			return data;
		}

		private static void Set(string key, char tag, string text)
		{
			PlayerPrefs.SetString(Key(key), Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(tag + text))));
		}

		// The stored text of the given type, else null.
		private static string Get(string key, char tag)
		{
			if (PlayerPrefs.HasKey(Key(key)))
			{
				string plain;
				try { plain = Encoding.UTF8.GetString(Xor(Convert.FromBase64String(PlayerPrefs.GetString(Key(key))))); }
				catch (FormatException) { return null; }
				return plain.Length > 0 && plain[0] == tag ? plain.Substring(1) : null;
			}
			if (tag == 's' && PlayerPrefs.HasKey(key)) return PlayerPrefs.GetString(key);
			return null;
		}

		public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
		public static void SetBool(string key, bool value) { Set(key, 'b', value ? "1" : "0"); }
		public static bool GetBool(string key, bool defaultValue = false) { var v = Get(key, 'b'); return v == null ? defaultValue : v == "1"; }
		public static bool HasKey(string key) { return PlayerPrefs.HasKey(Key(key)) || PlayerPrefs.HasKey(key); }
		public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(Key(key)); PlayerPrefs.DeleteKey(key); }
		public static void Save() { PlayerPrefs.Save(); }
	}
}
