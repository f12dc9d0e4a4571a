// Stand-in for the SmartFoxServer 2X C# client API (Sfs2X.dll): Sfs2X.Core events.
using System.Collections;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		protected string type;
		protected IDictionary arguments;
		public BaseEvent(string type, IDictionary args) { this.type = type; arguments = args ?? new Hashtable(); }
		public BaseEvent(string type) : this(type, null) { }
		public string Type { get { return type; } set { type = value; } }
		public IDictionary Params { get { return arguments; } set { arguments = value; } }
		public object Target { get; set; }
		public override string ToString() { return type + " " + Params.Count + " params"; }
	}

	public class SFSEvent : BaseEvent
	{
		public const string CONNECTION = "connection";
		public const string CONNECTION_LOST = "connectionLost";
		public const string CONNECTION_RETRY = "connectionRetry";
		public const string CONNECTION_RESUME = "connectionResume";
		public const string LOGIN = "login";
		public const string LOGIN_ERROR = "loginError";
		public const string LOGOUT = "logout";
		public const string ROOM_JOIN = "roomJoin";
		public const string ROOM_JOIN_ERROR = "roomJoinError";
		public const string USER_ENTER_ROOM = "userEnterRoom";
		public const string USER_EXIT_ROOM = "userExitRoom";
		public const string EXTENSION_RESPONSE = "extensionResponse";
		public const string PUBLIC_MESSAGE = "publicMessage";
		public const string PRIVATE_MESSAGE = "privateMessage";
		public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
		public const string PROXIMITY_LIST_UPDATE = "proximityListUpdate";
		public const string PING_PONG = "pingPong";

		public SFSEvent(string type, Hashtable data) : base(type, data) { }
		public SFSEvent(string type) : base(type, null) { }
	}
}
