// Stand-in for the SmartFoxServer 2X C# client API (Sfs2X.dll): the data containers of Sfs2X.Entities.Data.
// Every value keeps its SFSDataType; SfsObjectUtils (game) reads SFSObject's private field `dataHolder` by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Sfs2X.Entities.Data
{
	public enum SFSDataType
	{
		NULL = 0, BOOL = 1, BYTE = 2, SHORT = 3, INT = 4, LONG = 5, FLOAT = 6, DOUBLE = 7, UTF_STRING = 8,
		BOOL_ARRAY = 9, BYTE_ARRAY = 10, SHORT_ARRAY = 11, INT_ARRAY = 12, LONG_ARRAY = 13, FLOAT_ARRAY = 14,
		DOUBLE_ARRAY = 15, UTF_STRING_ARRAY = 16, SFS_ARRAY = 17, SFS_OBJECT = 18, CLASS = 19, TEXT = 20
	}

	public class SFSDataWrapper
	{
		private readonly int type;
		private readonly object data;
		public SFSDataWrapper(int type, object data) { this.type = type; this.data = data; }
		public SFSDataWrapper(SFSDataType tp, object data) : this((int)tp, data) { }
		public int Type { get { return type; } }
		public object Data { get { return data; } }
	}

	internal static class SFSValue
	{
		// Typed read with the numeric leniency a caller expects (GetLong on an INT gives the long value).
		public static T As<T>(SFSDataWrapper w)
		{
			if (w == null || w.Data == null) return default(T);
			if (w.Data is T t) return t;
			if (w.Data is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T))) return (T)Convert.ChangeType(w.Data, typeof(T));
			throw new InvalidCastException("SFS value of type " + (SFSDataType)w.Type + " is not " + typeof(T).Name);
		}

		public static string Dump(SFSDataWrapper w, int indent, bool format)
		{
			var t = (SFSDataType)w.Type;
			if (t == SFSDataType.SFS_OBJECT && w.Data is SFSObject o) return o.Dump(indent + 1, format);
			if (t == SFSDataType.SFS_ARRAY && w.Data is SFSArray a) return a.Dump(indent + 1, format);
			if (w.Data == null) return "null";
			if (w.Data is byte[] bytes) return "[" + bytes.Length + " bytes]";
			if (w.Data is IEnumerable e && !(w.Data is string))
			{
				var parts = new List<string>();
				foreach (var x in e) parts.Add(Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture));
				return "[" + string.Join(", ", parts) + "]";
			}
			return Convert.ToString(w.Data, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string Line(int indent, bool format) { return format ? "\n" + new string('\t', indent) : " "; }
	}

	public interface ISFSObject
	{
		bool IsNull(string key);
		bool ContainsKey(string key);
		void RemoveElement(string key);
		string[] GetKeys();
		int Size();
		SFSDataWrapper GetData(string key);
		void Put(string key, SFSDataWrapper val);
		bool GetBool(string key);
		byte GetByte(string key);
		short GetShort(string key);
		int GetInt(string key);
		long GetLong(string key);
		float GetFloat(string key);
		double GetDouble(string key);
		string GetUtfString(string key);
		string GetText(string key);
		bool[] GetBoolArray(string key);
		byte[] GetByteArray(string key);
		short[] GetShortArray(string key);
		int[] GetIntArray(string key);
		long[] GetLongArray(string key);
		float[] GetFloatArray(string key);
		double[] GetDoubleArray(string key);
		string[] GetUtfStringArray(string key);
		ISFSArray GetSFSArray(string key);
		ISFSObject GetSFSObject(string key);
		object GetClass(string key);
		void PutNull(string key);
		void PutBool(string key, bool val);
		void PutByte(string key, byte val);
		void PutShort(string key, short val);
		void PutInt(string key, int val);
		void PutLong(string key, long val);
		void PutFloat(string key, float val);
		void PutDouble(string key, double val);
		void PutUtfString(string key, string val);
		void PutText(string key, string val);
		void PutBoolArray(string key, bool[] val);
		void PutByteArray(string key, byte[] val);
		void PutShortArray(string key, short[] val);
		void PutIntArray(string key, int[] val);
		void PutLongArray(string key, long[] val);
		void PutFloatArray(string key, float[] val);
		void PutDoubleArray(string key, double[] val);
		void PutUtfStringArray(string key, string[] val);
		void PutSFSArray(string key, ISFSArray val);
		void PutSFSObject(string key, ISFSObject val);
		void PutClass(string key, object val);
		string GetDump(bool format);
		string GetDump();
	}

	public class SFSObject : ISFSObject
	{
		private Dictionary<string, SFSDataWrapper> dataHolder = new Dictionary<string, SFSDataWrapper>();

		public static SFSObject NewInstance() { return new SFSObject(); }

		public bool IsNull(string key) { SFSDataWrapper w; return !dataHolder.TryGetValue(key, out w) || w.Type == (int)SFSDataType.NULL; }
		public bool ContainsKey(string key) { return dataHolder.ContainsKey(key); }
		public void RemoveElement(string key) { dataHolder.Remove(key); }
		public string[] GetKeys() { return new List<string>(dataHolder.Keys).ToArray(); }
		public int Size() { return dataHolder.Count; }
		public SFSDataWrapper GetData(string key) { SFSDataWrapper w; return dataHolder.TryGetValue(key, out w) ? w : null; }
		public void Put(string key, SFSDataWrapper val)
		{
			if (key == null) throw new ArgumentNullException("key");
			dataHolder[key] = val ?? new SFSDataWrapper(SFSDataType.NULL, null);
		}

		private T Get<T>(string key) { return SFSValue.As<T>(GetData(key)); }
		private void P(string key, SFSDataType t, object v) { Put(key, new SFSDataWrapper(v == null && t != SFSDataType.NULL ? SFSDataType.NULL : t, v)); }

		public bool GetBool(string key) { return Get<bool>(key); }
		public byte GetByte(string key) { return Get<byte>(key); }
		public short GetShort(string key) { return Get<short>(key); }
		public int GetInt(string key) { return Get<int>(key); }
		public long GetLong(string key) { return Get<long>(key); }
		public float GetFloat(string key) { return Get<float>(key); }
		public double GetDouble(string key) { return Get<double>(key); }
		public string GetUtfString(string key) { return Get<string>(key); }
		public string GetText(string key) { return Get<string>(key); }
		public bool[] GetBoolArray(string key) { return Get<bool[]>(key); }
		public byte[] GetByteArray(string key) { return Get<byte[]>(key); }
		public short[] GetShortArray(string key) { return Get<short[]>(key); }
		public int[] GetIntArray(string key) { return Get<int[]>(key); }
		public long[] GetLongArray(string key) { return Get<long[]>(key); }
		public float[] GetFloatArray(string key) { return Get<float[]>(key); }
		public double[] GetDoubleArray(string key) { return Get<double[]>(key); }
		public string[] GetUtfStringArray(string key) { return Get<string[]>(key); }
		public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }
		public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }
		public object GetClass(string key) { var w = GetData(key); return w == null ? null : w.Data; }

		public void PutNull(string key) { P(key, SFSDataType.NULL, null); }
		public void PutBool(string key, bool val) { P(key, SFSDataType.BOOL, val); }
		public void PutByte(string key, byte val) { P(key, SFSDataType.BYTE, val); }
		public void PutShort(string key, short val) { P(key, SFSDataType.SHORT, val); }
		public void PutInt(string key, int val) { P(key, SFSDataType.INT, val); }
		public void PutLong(string key, long val) { P(key, SFSDataType.LONG, val); }
		public void PutFloat(string key, float val) { P(key, SFSDataType.FLOAT, val); }
		public void PutDouble(string key, double val) { P(key, SFSDataType.DOUBLE, val); }
		public void PutUtfString(string key, string val) { P(key, SFSDataType.UTF_STRING, val); }
		public void PutText(string key, string val) { P(key, SFSDataType.TEXT, val); }
		public void PutBoolArray(string key, bool[] val) { P(key, SFSDataType.BOOL_ARRAY, val); }
		public void PutByteArray(string key, byte[] val) { P(key, SFSDataType.BYTE_ARRAY, val); }
		public void PutShortArray(string key, short[] val) { P(key, SFSDataType.SHORT_ARRAY, val); }
		public void PutIntArray(string key, int[] val) { P(key, SFSDataType.INT_ARRAY, val); }
		public void PutLongArray(string key, long[] val) { P(key, SFSDataType.LONG_ARRAY, val); }
		public void PutFloatArray(string key, float[] val) { P(key, SFSDataType.FLOAT_ARRAY, val); }
		public void PutDoubleArray(string key, double[] val) { P(key, SFSDataType.DOUBLE_ARRAY, val); }
		public void PutUtfStringArray(string key, string[] val) { P(key, SFSDataType.UTF_STRING_ARRAY, val); }
		public void PutSFSArray(string key, ISFSArray val) { P(key, SFSDataType.SFS_ARRAY, val); }
		public void PutSFSObject(string key, ISFSObject val) { P(key, SFSDataType.SFS_OBJECT, val); }
		public void PutClass(string key, object val) { P(key, SFSDataType.CLASS, val); }

		public string GetDump(bool format) { return Dump(0, format); }
		public string GetDump() { return GetDump(true); }
		public override string ToString() { return Sfs2X.Util.SFSJson.ToJson(this); }

		internal string Dump(int indent, bool format)
		{
			var sb = new StringBuilder("{");
			foreach (var kv in dataHolder)
				sb.Append(SFSValue.Line(indent + 1, format)).Append('(').Append(((SFSDataType)kv.Value.Type).ToString().ToLowerInvariant())
					.Append(") ").Append(kv.Key).Append(": ").Append(SFSValue.Dump(kv.Value, indent, format)).Append(format ? "" : ";");
			return sb.Append(SFSValue.Line(indent, format)).Append('}').ToString();
		}
	}

	public interface ISFSArray : IEnumerable
	{
		bool Contains(object obj);
		object GetElementAt(int index);
		SFSDataWrapper GetWrappedElementAt(int index);
		object RemoveElementAt(int index);
		int Size();
		bool IsNull(int index);
		void Add(SFSDataWrapper wrappedObject);
		void AddNull();
		void AddBool(bool val);
		void AddByte(byte val);
		void AddShort(short val);
		void AddInt(int val);
		void AddLong(long val);
		void AddFloat(float val);
		void AddDouble(double val);
		void AddUtfString(string val);
		void AddText(string val);
		void AddBoolArray(bool[] val);
		void AddByteArray(byte[] val);
		void AddShortArray(short[] val);
		void AddIntArray(int[] val);
		void AddLongArray(long[] val);
		void AddFloatArray(float[] val);
		void AddDoubleArray(double[] val);
		void AddUtfStringArray(string[] val);
		void AddSFSArray(ISFSArray val);
		void AddSFSObject(ISFSObject val);
		void AddClass(object val);
		bool GetBool(int index);
		byte GetByte(int index);
		short GetShort(int index);
		int GetInt(int index);
		long GetLong(int index);
		float GetFloat(int index);
		double GetDouble(int index);
		string GetUtfString(int index);
		string GetText(int index);
		bool[] GetBoolArray(int index);
		byte[] GetByteArray(int index);
		short[] GetShortArray(int index);
		int[] GetIntArray(int index);
		long[] GetLongArray(int index);
		float[] GetFloatArray(int index);
		double[] GetDoubleArray(int index);
		string[] GetUtfStringArray(int index);
		ISFSArray GetSFSArray(int index);
		ISFSObject GetSFSObject(int index);
		object GetClass(int index);
		string GetDump(bool format);
		string GetDump();
	}

	public class SFSArray : ISFSArray
	{
		private List<SFSDataWrapper> dataHolder = new List<SFSDataWrapper>();

		public static SFSArray NewInstance() { return new SFSArray(); }

		public bool Contains(object obj)
		{
			foreach (var w in dataHolder) if (Equals(w.Data, obj)) return true;
			return false;
		}
		public object GetElementAt(int index) { return dataHolder[index].Data; }
		public SFSDataWrapper GetWrappedElementAt(int index) { return dataHolder[index]; }
		public object RemoveElementAt(int index) { var d = dataHolder[index].Data; dataHolder.RemoveAt(index); return d; }
		public int Size() { return dataHolder.Count; }
		public bool IsNull(int index) { return index >= dataHolder.Count || dataHolder[index].Type == (int)SFSDataType.NULL; }
		public void Add(SFSDataWrapper wrappedObject) { dataHolder.Add(wrappedObject ?? new SFSDataWrapper(SFSDataType.NULL, null)); }
		public IEnumerator GetEnumerator() { foreach (var w in dataHolder) yield return w.Data; }

		private void A(SFSDataType t, object v) { Add(new SFSDataWrapper(v == null ? SFSDataType.NULL : t, v)); }
		private T Get<T>(int index) { return SFSValue.As<T>(dataHolder[index]); }

		public void AddNull() { A(SFSDataType.NULL, null); }
		public void AddBool(bool val) { A(SFSDataType.BOOL, val); }
		public void AddByte(byte val) { A(SFSDataType.BYTE, val); }
		public void AddShort(short val) { A(SFSDataType.SHORT, val); }
		public void AddInt(int val) { A(SFSDataType.INT, val); }
		public void AddLong(long val) { A(SFSDataType.LONG, val); }
		public void AddFloat(float val) { A(SFSDataType.FLOAT, val); }
		public void AddDouble(double val) { A(SFSDataType.DOUBLE, val); }
		public void AddUtfString(string val) { A(SFSDataType.UTF_STRING, val); }
		public void AddText(string val) { A(SFSDataType.TEXT, val); }
		public void AddBoolArray(bool[] val) { A(SFSDataType.BOOL_ARRAY, val); }
		public void AddByteArray(byte[] val) { A(SFSDataType.BYTE_ARRAY, val); }
		public void AddShortArray(short[] val) { A(SFSDataType.SHORT_ARRAY, val); }
		public void AddIntArray(int[] val) { A(SFSDataType.INT_ARRAY, val); }
		public void AddLongArray(long[] val) { A(SFSDataType.LONG_ARRAY, val); }
		public void AddFloatArray(float[] val) { A(SFSDataType.FLOAT_ARRAY, val); }
		public void AddDoubleArray(double[] val) { A(SFSDataType.DOUBLE_ARRAY, val); }
		public void AddUtfStringArray(string[] val) { A(SFSDataType.UTF_STRING_ARRAY, val); }
		public void AddSFSArray(ISFSArray val) { A(SFSDataType.SFS_ARRAY, val); }
		public void AddSFSObject(ISFSObject val) { A(SFSDataType.SFS_OBJECT, val); }
		public void AddClass(object val) { A(SFSDataType.CLASS, val); }

		public bool GetBool(int index) { return Get<bool>(index); }
		public byte GetByte(int index) { return Get<byte>(index); }
		public short GetShort(int index) { return Get<short>(index); }
		public int GetInt(int index) { return Get<int>(index); }
		public long GetLong(int index) { return Get<long>(index); }
		public float GetFloat(int index) { return Get<float>(index); }
		public double GetDouble(int index) { return Get<double>(index); }
		public string GetUtfString(int index) { return Get<string>(index); }
		public string GetText(int index) { return Get<string>(index); }
		public bool[] GetBoolArray(int index) { return Get<bool[]>(index); }
		public byte[] GetByteArray(int index) { return Get<byte[]>(index); }
		public short[] GetShortArray(int index) { return Get<short[]>(index); }
		public int[] GetIntArray(int index) { return Get<int[]>(index); }
		public long[] GetLongArray(int index) { return Get<long[]>(index); }
		public float[] GetFloatArray(int index) { return Get<float[]>(index); }
		public double[] GetDoubleArray(int index) { return Get<double[]>(index); }
		public string[] GetUtfStringArray(int index) { return Get<string[]>(index); }
		public ISFSArray GetSFSArray(int index) { return Get<ISFSArray>(index); }
		public ISFSObject GetSFSObject(int index) { return Get<ISFSObject>(index); }
		public object GetClass(int index) { return dataHolder[index].Data; }

		public string GetDump(bool format) { return Dump(0, format); }
		public string GetDump() { return GetDump(true); }
		public override string ToString() { return Sfs2X.Util.SFSJson.ArrayToJson(this); }

		internal string Dump(int indent, bool format)
		{
			var sb = new StringBuilder("[");
			foreach (var w in dataHolder)
				sb.Append(SFSValue.Line(indent + 1, format)).Append('(').Append(((SFSDataType)w.Type).ToString().ToLowerInvariant())
					.Append(") ").Append(SFSValue.Dump(w, indent, format)).Append(format ? "" : ";");
			return sb.Append(SFSValue.Line(indent, format)).Append(']').ToString();
		}
	}
}
