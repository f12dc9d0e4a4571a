// Stand-in for the SmartFoxServer 2X C# client API (Sfs2X.dll): Sfs2X.Util.
// ClientDisconnectionReason as in the real client; SFSJson is stand-in only: the typed JSON form of SFSObject/SFSArray
// used on the wire (see SmartFox.cs), public so the GameServer stand-in speaks the same encoding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace Sfs2X.Util
{
	public static class ClientDisconnectionReason
	{
		public static readonly string IDLE = "idle";
		public static readonly string KICK = "kick";
		public static readonly string BAN = "ban";
		public static readonly string MANUAL = "manual";
		public static readonly string UNKNOWN = "unknown";
	}

	// SFSObject  -> {"key":[typeCode, value], ...}   SFSArray -> [[typeCode, value], ...]
	// typeCode = (int)SFSDataType. Values: NULL null; BOOL true/false; BYTE/SHORT/INT/LONG integer; FLOAT/DOUBLE number;
	// UTF_STRING/TEXT string; *_ARRAY (bool/short/int/long/float/double/utf_string) JSON array of those; BYTE_ARRAY base64 string;
	// SFS_OBJECT nested object form; SFS_ARRAY nested array form; CLASS the object as plain JSON (read back as
	// Dictionary<string,object>/List<object>/long/double/bool/string).
	public static class SFSJson
	{
		public static string ToJson(ISFSObject obj) { return ToJToken(obj).ToString(Formatting.None); }
		public static string ArrayToJson(ISFSArray arr) { return ArrayToJToken(arr).ToString(Formatting.None); }
		public static SFSObject FromJson(string json) { return FromJToken(Parse(json)); }
		public static SFSArray ArrayFromJson(string json) { return ArrayFromJToken(Parse(json)); }

		// Parses JSON without turning date-like strings into dates.
		public static JToken Parse(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
			{
				var token = JToken.ReadFrom(reader);
				while (reader.Read()) if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("Additional text after JSON value");
				return token;
			}
		}

		public static JObject ToJToken(ISFSObject obj)
		{
			if (obj == null) return null;
			var jo = new JObject();
			foreach (var key in obj.GetKeys()) jo[key] = Encode(obj.GetData(key));
			return jo;
		}

		public static JArray ArrayToJToken(ISFSArray arr)
		{
			if (arr == null) return null;
			var ja = new JArray();
			for (int i = 0; i < arr.Size(); i++) ja.Add(Encode(arr.GetWrappedElementAt(i)));
			return ja;
		}

		public static SFSObject FromJToken(JToken token)
		{
			if (token == null || token.Type == JTokenType.Null) return null;
			if (!(token is JObject jo)) throw new FormatException("SFSObject JSON must be an object, got " + token.Type);
			var obj = new SFSObject();
			foreach (var p in jo.Properties()) obj.Put(p.Name, Decode(p.Value));
			return obj;
		}

		public static SFSArray ArrayFromJToken(JToken token)
		{
			if (token == null || token.Type == JTokenType.Null) return null;
			if (!(token is JArray ja)) throw new FormatException("SFSArray JSON must be an array, got " + token.Type);
			var arr = new SFSArray();
			foreach (var item in ja) arr.Add(Decode(item));
			return arr;
		}

		// One wrapped value -> [typeCode, value]
		public static JArray Encode(SFSDataWrapper w)
		{
			if (w == null) return new JArray(0, null);
			return new JArray(w.Type, EncodeValue((SFSDataType)w.Type, w.Data));
		}

		// [typeCode, value] -> wrapped value of that type
		public static SFSDataWrapper Decode(JToken pair)
		{
			if (!(pair is JArray ja) || ja.Count != 2 || ja[0].Type != JTokenType.Integer)
				throw new FormatException("SFS value must be [typeCode, value], got " + (pair == null ? "nothing" : pair.ToString(Formatting.None)));
			var type = (SFSDataType)(int)ja[0];
			return new SFSDataWrapper(type, DecodeValue(type, ja[1]));
		}

		public static JToken EncodeValue(SFSDataType type, object data)
		{
			if (data == null) return JValue.CreateNull();
			switch (type)
			{
				case SFSDataType.NULL: return JValue.CreateNull();
				case SFSDataType.BOOL: return new JValue(Convert.ToBoolean(data));
				case SFSDataType.BYTE: case SFSDataType.SHORT: case SFSDataType.INT: case SFSDataType.LONG: return new JValue(Convert.ToInt64(data));
				case SFSDataType.FLOAT: return new JValue(Convert.ToSingle(data));
				case SFSDataType.DOUBLE: return new JValue(Convert.ToDouble(data));
				case SFSDataType.UTF_STRING: case SFSDataType.TEXT: return new JValue(Convert.ToString(data, System.Globalization.CultureInfo.InvariantCulture));
				case SFSDataType.BYTE_ARRAY: return new JValue(Convert.ToBase64String((byte[])data));
				case SFSDataType.BOOL_ARRAY: return Items(data, x => new JValue(Convert.ToBoolean(x)));
				case SFSDataType.SHORT_ARRAY: case SFSDataType.INT_ARRAY: case SFSDataType.LONG_ARRAY: return Items(data, x => new JValue(Convert.ToInt64(x)));
				case SFSDataType.FLOAT_ARRAY: return Items(data, x => new JValue(Convert.ToSingle(x)));
				case SFSDataType.DOUBLE_ARRAY: return Items(data, x => new JValue(Convert.ToDouble(x)));
				case SFSDataType.UTF_STRING_ARRAY: return Items(data, x => x == null ? JValue.CreateNull() : new JValue(x.ToString()));
				case SFSDataType.SFS_OBJECT: return ToJToken((ISFSObject)data);
				case SFSDataType.SFS_ARRAY: return ArrayToJToken((ISFSArray)data);
				case SFSDataType.CLASS: return JToken.FromObject(data);
			}
			throw new FormatException("Unknown SFSDataType " + (int)type);
		}

		public static object DecodeValue(SFSDataType type, JToken v)
		{
			if (v == null || v.Type == JTokenType.Null) return null;
			switch (type)
			{
				case SFSDataType.NULL: return null;
				case SFSDataType.BOOL: return (bool)v;
				case SFSDataType.BYTE: return (byte)v;
				case SFSDataType.SHORT: return (short)v;
				case SFSDataType.INT: return (int)v;
				case SFSDataType.LONG: return (long)v;
				case SFSDataType.FLOAT: return (float)v;
				case SFSDataType.DOUBLE: return (double)v;
				case SFSDataType.UTF_STRING: case SFSDataType.TEXT: return (string)v;
				case SFSDataType.BYTE_ARRAY: return Convert.FromBase64String((string)v);
				case SFSDataType.BOOL_ARRAY: return v.ToObject<bool[]>();
				case SFSDataType.SHORT_ARRAY: return v.ToObject<short[]>();
				case SFSDataType.INT_ARRAY: return v.ToObject<int[]>();
				case SFSDataType.LONG_ARRAY: return v.ToObject<long[]>();
				case SFSDataType.FLOAT_ARRAY: return v.ToObject<float[]>();
				case SFSDataType.DOUBLE_ARRAY: return v.ToObject<double[]>();
				case SFSDataType.UTF_STRING_ARRAY: return v.ToObject<string[]>();
				case SFSDataType.SFS_OBJECT: return FromJToken(v);
				case SFSDataType.SFS_ARRAY: return ArrayFromJToken(v);
				case SFSDataType.CLASS: return MiniJSON.Json.ToPlain(v);
			}
			throw new FormatException("Unknown SFSDataType " + (int)type);
		}

		private static JArray Items(object data, Func<object, JToken> one)
		{
			var ja = new JArray();
			foreach (var x in (IEnumerable)data) ja.Add(one(x));
			return ja;
		}
	}
}
