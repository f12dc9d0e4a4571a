// Stand-in for the SmartFoxServer 2X C# client API (Sfs2X.dll): Sfs2X.Requests.
// Each request turns itself into one client->server JSON message (shapes documented in SmartFox.cs).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;

namespace Sfs2X.Requests
{
	public interface IRequest
	{
		JObject ToMessage(SmartFox sfs);
	}

	public class LoginRequest : IRequest
	{
		private readonly string userName, password, zoneName;
		private readonly ISFSObject parameters;
		public LoginRequest(string userName, string password = "", string zoneName = null, ISFSObject parameters = null)
		{ this.userName = userName ?? ""; this.password = password ?? ""; this.zoneName = zoneName; this.parameters = parameters; }
		public JObject ToMessage(SmartFox sfs)
		{
			return new JObject { ["t"] = "login", ["zone"] = zoneName, ["user"] = userName, ["pass"] = password, ["params"] = SFSJson.ToJToken(parameters ?? new SFSObject()) };
		}
	}

	public class LogoutRequest : IRequest
	{
		public JObject ToMessage(SmartFox sfs) { return new JObject { ["t"] = "logout" }; }
	}

	public class JoinRoomRequest : IRequest
	{
		private readonly object id;
		private readonly string pass;
		private readonly int? roomIdToLeave;
		private readonly bool asSpectator;
		public JoinRoomRequest(object id, string pass = null, int? roomIdToLeave = null, bool asSpectator = false)
		{
			if (!(id is string) && !(id is int) && !(id is Room)) throw new ArgumentException("JoinRoomRequest needs a room name, id or Room");
			this.id = id is Room r ? r.Id : id; this.pass = pass; this.roomIdToLeave = roomIdToLeave; this.asSpectator = asSpectator;
		}
		public JObject ToMessage(SmartFox sfs)
		{
			var m = new JObject { ["t"] = "join", ["room"] = JToken.FromObject(id) };
			if (!string.IsNullOrEmpty(pass)) m["pass"] = pass;
			if (roomIdToLeave.HasValue) m["leave"] = roomIdToLeave.Value;
			if (asSpectator) m["spectator"] = true;
			return m;
		}
	}

	public class LeaveRoomRequest : IRequest
	{
		private readonly Room room;
		public LeaveRoomRequest(Room room = null) { this.room = room; }
		public JObject ToMessage(SmartFox sfs)
		{
			var r = room ?? sfs.LastJoinedRoom;
			if (r == null) throw new InvalidOperationException("LeaveRoomRequest: you are not joined in any room");
			return new JObject { ["t"] = "leave", ["room"] = r.Id };
		}
	}

	public class ExtensionRequest : IRequest
	{
		private readonly string extCmd;
		private readonly ISFSObject parameters;
		private readonly Room room;
		/// <summary>
		/// The useUDP argument is ignored in this stub, so the request always goes out as the same
		/// message. In the SmartFox client, passing true sends the extension request over UDP
		/// instead of TCP.
		/// </summary>
		public ExtensionRequest(string extCmd, ISFSObject parameters = null, Room room = null, bool useUDP = false)
		{
			if (string.IsNullOrEmpty(extCmd)) throw new ArgumentException("ExtensionRequest needs a command");
			this.extCmd = extCmd; this.parameters = parameters ?? new SFSObject(); this.room = room;
		}
		public JObject ToMessage(SmartFox sfs)
		{
			var m = new JObject { ["t"] = "ext", ["cmd"] = extCmd, ["params"] = SFSJson.ToJToken(parameters) };
			if (room != null) m["room"] = room.Id;
			return m;
		}
	}

	public class PublicMessageRequest : IRequest
	{
		private readonly string message;
		private readonly ISFSObject parameters;
		private readonly Room room;
		public PublicMessageRequest(string message, ISFSObject parameters = null, Room targetRoom = null) { this.message = message; this.parameters = parameters; room = targetRoom; }
		public JObject ToMessage(SmartFox sfs)
		{
			var r = room ?? sfs.LastJoinedRoom;
			if (r == null) throw new InvalidOperationException("PublicMessageRequest: you are not joined in any room");
			return new JObject { ["t"] = "pubmsg", ["msg"] = message, ["room"] = r.Id, ["params"] = SFSJson.ToJToken(parameters ?? new SFSObject()) };
		}
	}

	public class PrivateMessageRequest : IRequest
	{
		private readonly string message;
		private readonly int recipientId;
		private readonly ISFSObject parameters;
		public PrivateMessageRequest(string message, int recipientId, ISFSObject parameters = null) { this.message = message; this.recipientId = recipientId; this.parameters = parameters; }
		public JObject ToMessage(SmartFox sfs)
		{
			return new JObject { ["t"] = "privmsg", ["msg"] = message, ["to"] = recipientId, ["params"] = SFSJson.ToJToken(parameters ?? new SFSObject()) };
		}
	}

	public class SetUserVariablesRequest : IRequest
	{
		private readonly ICollection<UserVariable> userVariables;
		private readonly Room room;
		public SetUserVariablesRequest(ICollection<UserVariable> userVariables, Room room = null) { this.userVariables = userVariables ?? new List<UserVariable>(); this.room = room; }
		public JObject ToMessage(SmartFox sfs)
		{
			var vars = new SFSObject();
			foreach (var v in userVariables)
				vars.Put(v.Name, (v as BaseVariable ?? new SFSUserVariable(v.Name, v.Value)).ToWrapper());
			var m = new JObject { ["t"] = "uvars", ["vars"] = SFSJson.ToJToken(vars) };
			if (room != null) m["room"] = room.Id;
			return m;
		}
	}
}
