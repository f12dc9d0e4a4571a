/*
 * Holds one lazily created, process-wide table of localized texts. AddLocale fills it from JSON
 * objects, and the GetKey overloads read it and substitute numbered tokens. Every locale merges
 * into the same table, so a key absent from a later locale keeps the earlier text. A missing key
 * comes back as the key itself.
 */
using System;
using System.Collections.Generic;

namespace Studio
{
	public class LanguageManager
	{
		static LanguageManager _api;
		public static LanguageManager api
		{
			get
			{
				if (_api == null)
				{
					_api = new LanguageManager();
				}
				return _api;
			}
		}

		readonly Dictionary<string, string> _keys = new Dictionary<string, string>();
		string _locale = string.Empty;

		// localize.<lang> data is a JSON object of key -> text; "{0}", "{1}"... are the tokens
		public void AddLocale(string localizeName, string content, bool isCurrent)
		{
			var data = Utils.JsonToDictionary(content);
			if (data == null)
			{
				DebugX.LogError("LanguageManager: bad locale " + localizeName);
				return;
			}
			foreach (var item in data)
			{
				// Later entries overwrite earlier ones that have the same key, whatever locale
				// they came from.
				_keys[item.Key] = Convert.ToString(item.Value);
			}
			if (isCurrent)
			{
				// A name like "localize.en" gives "en". A name with no dot is kept whole, because
				// LastIndexOf returns -1 and the substring starts at 0.
				_locale = localizeName.Substring(localizeName.LastIndexOf('.') + 1);
			}
		}

		public string GetLocale()
		{
			return _locale;
		}

		bool HasKey(string key)
		{
			return key != null && _keys.ContainsKey(key);
		}

		public string GetKey(string key)
		{
			string text;
			return key != null && _keys.TryGetValue(key, out text) ? text : key;
		}

		public string GetKey(string key, string[] tokens, string defaultText = null)
		{
			// defaultText is used only when the key is missing. With tokens {"5"}, the text "Win
			// {0}" becomes "Win 5", and tokens beyond the placeholders are ignored.
			var text = HasKey(key) || defaultText == null ? GetKey(key) : defaultText;
			if (tokens == null) return text;
			for (int i = 0; i < tokens.Length; i++)
			{
				text = text.Replace("{" + i + "}", tokens[i]);
			}
			return text;
		}

		public string GetKey(string key, List<object> tokens)
		{
			return GetKey(key, tokens == null ? null : tokens.ConvertAll(t => Convert.ToString(t)).ToArray());
		}

		public string GetKey(string key, List<string> tokens)
		{
			return GetKey(key, tokens == null ? null : tokens.ToArray());
		}
	}
}
