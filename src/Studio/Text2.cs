using UnityEngine;
using UnityEngine.UI;

namespace Studio
{
	[RequireComponent(typeof(Text))]
	public class Text2 : MonoBehaviour
	{
		// localize key set in the prefab or by SetLocalize; rendered with the tokens into the Text beside it
		public string Key;

		// shown instead of the localized key while not empty
		public string alternativeText;

		string[] _tokens;
		Text _label;

		/// <summary>
		/// Adds a Text if none is found, so Label never returns null.
		/// </summary>
		Text Label
		{
			get
			{
				if (_label == null)
				{
					_label = GetComponent<Text>();
					if (_label == null)
					{
						_label = gameObject.AddComponent<Text>();
					}
				}
				return _label;
			}
		}

		public string text
		{
			get { return Label.text; }
			set
			{
				// Setting raw text drops the key, so a later language change cannot overwrite it.
				Key = null;
				Label.text = value;
			}
		}

		/// <summary>
		/// Refreshes on every enable, so a language change made while disabled shows up.
		/// </summary>
		void OnEnable()
		{
			OnLanguageChanged();
		}

		public void SetLocalize(string key, params string[] tokens)
		{
			Key = key;
			_tokens = tokens;
			OnLanguageChanged();
		}

		public void SetTokens(string[] tokens)
		{
			_tokens = tokens;
			OnLanguageChanged();
		}

		/// <summary>
		/// alternativeText wins over Key. With neither set, the label text is left as it is.
		/// </summary>
		public void OnLanguageChanged()
		{
			if (!string.IsNullOrEmpty(alternativeText))
			{
				Label.text = alternativeText;
			}
			else if (!string.IsNullOrEmpty(Key))
			{
				Label.text = LanguageManager.api.GetKey(Key, _tokens);
			}
		}
	}
}
