/*
 * A string-to-string dictionary whose CopyFrom clears it first, so copying from null leaves it
 * empty.
 */
using System;
using System.Collections.Generic;

namespace Studio
{
	[Serializable]
	public class StringStringDictionary : Dictionary<string, string>
	{
		public void CopyFrom(IDictionary<string, string> dictionary)
		{
			Clear();
			if (dictionary == null)
			{
				return;
			}
			foreach (var item in dictionary)
			{
				this[item.Key] = item.Value;
			}
		}
	}
}
