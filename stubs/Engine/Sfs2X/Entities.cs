// Stand-in for the SmartFoxServer 2X C# client API (Sfs2X.dll): Sfs2X.Entities (User, Room).
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
	/// <summary>
	/// The real client's User also offers privilege checks such as IsGuest and IsAdmin, a spectator
	/// flag and per-room player ids, none of which this stub has.
	/// </summary>
	public interface User
	{
		int Id { get; }
		string Name { get; }
		int PlayerId { get; }
		int PrivilegeId { get; }
		bool IsItMe { get; }
		bool IsPlayer { get; }
		List<UserVariable> GetVariables();
		UserVariable GetVariable(string varName);
		bool ContainsVariable(string name);
		void SetVariable(UserVariable userVariable);
	}

	/// <summary>
	/// The real client's Room also reports hidden, password-protected and full state and separate
	/// player and spectator counts and lists, none of which this stub has.
	/// </summary>
	public interface Room
	{
		int Id { get; }
		string Name { get; }
		string GroupId { get; }
		bool IsGame { get; }
		bool IsJoined { get; }
		int MaxUsers { get; }
		int UserCount { get; }
		List<User> UserList { get; }
		User GetUserById(int id);
		User GetUserByName(string name);
		bool ContainsUser(User user);
		List<RoomVariable> GetVariables();
		RoomVariable GetVariable(string name);
		bool ContainsVariable(string name);
	}

	public class SFSUser : User
	{
		private readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();
		public SFSUser(int id, string name, bool isItMe = false) { Id = id; Name = name; IsItMe = isItMe; PlayerId = 0; }
		public int Id { get; private set; }
		public string Name { get; internal set; }
		public int PlayerId { get; internal set; }
		public int PrivilegeId { get; internal set; }
		public bool IsItMe { get; internal set; }
		public bool IsPlayer { get { return PlayerId > 0; } }
		public List<UserVariable> GetVariables() { return new List<UserVariable>(variables.Values); }
		public UserVariable GetVariable(string varName) { UserVariable v; return variables.TryGetValue(varName, out v) ? v : null; }
		public bool ContainsVariable(string name) { return variables.ContainsKey(name); }
		public void SetVariable(UserVariable userVariable)
		{
			if (userVariable == null) return;
			if (userVariable.IsNull()) variables.Remove(userVariable.Name);
			else variables[userVariable.Name] = userVariable;
		}
		public override string ToString() { return "[User: " + Name + ", Id: " + Id + ", isMe: " + IsItMe + "]"; }
	}

	public class SFSRoom : Room
	{
		private readonly List<User> users = new List<User>();
		private readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();
		public SFSRoom(int id, string name, string groupId = "default") { Id = id; Name = name; GroupId = groupId; }
		public int Id { get; private set; }
		public string Name { get; internal set; }
		public string GroupId { get; internal set; }
		public bool IsGame { get; internal set; }
		public bool IsJoined { get; internal set; }
		public int MaxUsers { get; internal set; }
		public int UserCount { get { return users.Count; } }
		public List<User> UserList { get { return new List<User>(users); } }
		public User GetUserById(int id) { return users.Find(u => u.Id == id); }
		public User GetUserByName(string name) { return users.Find(u => u.Name == name); }
		public bool ContainsUser(User user) { return user != null && GetUserById(user.Id) != null; }
		public List<RoomVariable> GetVariables() { return new List<RoomVariable>(variables.Values); }
		public RoomVariable GetVariable(string name) { RoomVariable v; return variables.TryGetValue(name, out v) ? v : null; }
		public bool ContainsVariable(string name) { return variables.ContainsKey(name); }
		internal void SetVariable(RoomVariable v) { if (v.IsNull()) variables.Remove(v.Name); else variables[v.Name] = v; }
		internal void AddUser(User user) { if (!ContainsUser(user)) users.Add(user); }
		internal void RemoveUser(User user) { if (user != null) users.RemoveAll(u => u.Id == user.Id); }
		internal void ClearUsers() { users.Clear(); }
		public override string ToString() { return "[Room: " + Name + ", Id: " + Id + ", GroupId: " + GroupId + "]"; }
	}
}
