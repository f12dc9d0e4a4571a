// Stand-in for MiniJSON (Calvin Rien's Json.cs): Deserialize hands the text to Newtonsoft.Json and returns MiniJSON's shapes:
// objects -> Dictionary<string,object>, arrays -> List<object>, integers -> long, reals -> double, true/false -> bool,
// strings -> string (never dates), null -> null. Text that is not JSON gives null, as MiniJSON does.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try { return ToPlain(Sfs2X.Util.SFSJson.Parse(json)); }
			catch (JsonException) { return null; }
		}

		internal static object ToPlain(JToken t)
		{
			if (t == null) return null;
			switch (t.Type)
			{
				case JTokenType.Object:
					var d = new Dictionary<string, object>();
					foreach (var p in ((JObject)t).Properties()) d[p.Name] = ToPlain(p.Value);
					return d;
				case JTokenType.Array:
					var l = new List<object>();
					foreach (var x in (JArray)t) l.Add(ToPlain(x));
					return l;
				case JTokenType.Integer:
					var v = ((JValue)t).Value;
					// Integers beyond long become double here; MiniJSON's long.TryParse gives 0
					// instead.
					return v is long ? v : (double)t;
				case JTokenType.Float: return (double)t;
				case JTokenType.Boolean: return (bool)t;
				case JTokenType.String: return (string)t;
				case JTokenType.Null: case JTokenType.Undefined: return null;
				default: return ((JValue)t).Value == null ? null : t.ToString(Formatting.None);
			}
		}
	}
}
