// Stand-in for the SmartFoxServer 2X C# client API (Sfs2X.dll): Sfs2X.Entities.Variables.
// On the wire a variable set travels as an SFSObject in SFSJson form ({"name":[typeCode,value]}); a NULL value deletes.
using System;
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
	public enum VariableType { NULL = 0, BOOL = 1, INT = 2, DOUBLE = 3, STRING = 4, OBJECT = 5, ARRAY = 6 }

	public interface Variable
	{
		string Name { get; }
		VariableType Type { get; }
		object Value { get; }
		bool GetBoolValue();
		int GetIntValue();
		double GetDoubleValue();
		string GetStringValue();
		ISFSObject GetSFSObjectValue();
		ISFSArray GetSFSArrayValue();
		bool IsNull();
	}

	public interface UserVariable : Variable { }
	public interface RoomVariable : Variable { }

	public abstract class BaseVariable : Variable
	{
		protected string name;
		protected VariableType type;
		protected object val;

		protected BaseVariable(string name, object val)
		{
			this.name = name;
			if (val == null) { type = VariableType.NULL; return; }
			switch (val)
			{
				case bool b: type = VariableType.BOOL; this.val = b; break;
				case int _: case short _: case byte _: type = VariableType.INT; this.val = Convert.ToInt32(val); break;
				case double _: case float _: case long _: type = VariableType.DOUBLE; this.val = Convert.ToDouble(val); break;
				case string s: type = VariableType.STRING; this.val = s; break;
				case ISFSObject o: type = VariableType.OBJECT; this.val = o; break;
				case ISFSArray a: type = VariableType.ARRAY; this.val = a; break;
				default: throw new ArgumentException("Unsupported variable type for '" + name + "': " + val.GetType().Name);
			}
		}

		public string Name { get { return name; } }
		public VariableType Type { get { return type; } }
		public object Value { get { return val; } }
		public bool GetBoolValue() { return val is bool b && b; }
		public int GetIntValue() { return val == null ? 0 : Convert.ToInt32(val); }
		public double GetDoubleValue() { return val == null ? 0 : Convert.ToDouble(val); }
		public string GetStringValue() { return val as string; }
		public ISFSObject GetSFSObjectValue() { return val as ISFSObject; }
		public ISFSArray GetSFSArrayValue() { return val as ISFSArray; }
		public bool IsNull() { return type == VariableType.NULL; }
		public override string ToString() { return "[Var: " + name + ", type: " + type + ", value: " + val + "]"; }

		internal SFSDataWrapper ToWrapper()
		{
			switch (type)
			{
				case VariableType.BOOL: return new SFSDataWrapper(SFSDataType.BOOL, val);
				case VariableType.INT: return new SFSDataWrapper(SFSDataType.INT, val);
				case VariableType.DOUBLE: return new SFSDataWrapper(SFSDataType.DOUBLE, val);
				case VariableType.STRING: return new SFSDataWrapper(SFSDataType.UTF_STRING, val);
				case VariableType.OBJECT: return new SFSDataWrapper(SFSDataType.SFS_OBJECT, val);
				case VariableType.ARRAY: return new SFSDataWrapper(SFSDataType.SFS_ARRAY, val);
				default: return new SFSDataWrapper(SFSDataType.NULL, null);
			}
		}
	}

	public class SFSUserVariable : BaseVariable, UserVariable
	{
		public SFSUserVariable(string name, object val) : base(name, val) { }
		public static SFSUserVariable NewFromWrapper(string name, SFSDataWrapper w) { return new SFSUserVariable(name, w == null ? null : w.Data); }
	}

	public class SFSRoomVariable : BaseVariable, RoomVariable
	{
		public SFSRoomVariable(string name, object val) : base(name, val) { }
		public static SFSRoomVariable NewFromWrapper(string name, SFSDataWrapper w) { return new SFSRoomVariable(name, w == null ? null : w.Data); }
	}
}
