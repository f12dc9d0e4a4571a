/*
 * Runs the chat connection on its own SmartFox instance, hosted on a GameObject that survives
 * scene loads. Init creates the instance, registers the event handlers and calls Connect. After
 * that, the handlers chain connect, login and room join, with each success starting the next step.
 * Update pumps the queued SmartFox events each frame, so every handler runs inside Update. While
 * the client is in the room, the users map tracks the other occupants by name so that
 * sendPrivateChat can find a user id. Incoming private messages go to OnReceiveChatMessage and are
 * queued in UnReadMessages unless the friend popup is the current state.
 */
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using Sfs2X.Logging;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using System.Collections.Generic;

namespace Studio.BC
{
    public class BCChatClient : MonoBehaviour
    {
        public System.Action<string, string, float[]> OnPublicChat;
        public System.Action<Dictionary<string, object>> OnPrivateChat;
        /// <summary>
        /// Raised from onConnectionLost after Disconnect has cleared the user map and removed the
        /// listeners.
        /// </summary>
        public System.Action OnDisconnect;
        public System.Action OnJoinRoom;
        /// <summary>
        /// Raised when the server confirms a logout through the LOGOUT event.
        /// </summary>
        public System.Action OnLogout;
        /// <summary>
        /// Null until Init runs; LogOut, Disconnect, ExitRoom and Update check for null, so they
        /// can be called before Init.
        /// </summary>
        private SmartFox sm;
        private static BCChatClient _api;
        /// <summary>
        /// The first access creates the persistent "smartfoxChat" GameObject. Reset destroys it,
        /// after which Unity's null comparison is true and the next access builds a new one.
        /// </summary>
        public static BCChatClient Api
        {
            get
            {
                if (_api == null)
                {
                    GameObject go = new GameObject();
                    go.name = "smartfoxChat";
                    _api = go.AddComponent<BCChatClient>();
                    DontDestroyOnLoad(go);
                }
                return _api;
            }
        }
        /// <summary>
        /// Other users in the chat room, keyed by SmartFox user name; onJoinRoom leaves out the
        /// local user. It is created on first access, so Disconnect can clear it even before Init.
        /// </summary>
        private Dictionary<string, User> _users;
        public Dictionary<string, User> users
        {
            get
            {
                if (_users == null)
                {
                    _users = new Dictionary<string, User>();
                }
                return _users;
            }
        }

        public System.Action<PrivateChatData> OnReceiveChatMessage;

        /// <summary>
        /// Messages received while the friend popup is not showing, grouped by sender nick; this
        /// class only adds to it.
        /// </summary>
        private Dictionary<string, List<PrivateChatData>> _unReadMessages;
        public Dictionary<string, List<PrivateChatData>> UnReadMessages
        {
            get
            {
                if (_unReadMessages == null)
                {
                    _unReadMessages = new Dictionary<string, List<PrivateChatData>>();
                }
                return _unReadMessages;
            }
        }

        /// <summary>
        /// Logs in with the account's base user name, an empty password and the chat zone, and
        /// passes the current server id as a login parameter. The LOGIN or LOGIN_ERROR event
        /// reports the result.
        /// </summary>
        void Login()
        {
            DebugX.Log("=====================>Zonechat::");
            AccountInfo info = BCModel.Api.AccountInfo;
            SFSObject dataObj = new SFSObject();
            dataObj.PutInt("serverId", info.CurrentServer.Id);
            sm.Send(new LoginRequest(info.BaseUserName, string.Empty, info.CurrentServer.ChatServer.zone, dataObj));
        }

        /// <summary>
        /// Opens the socket when it is not connected. When it already is connected, CONNECTION will
        /// not fire again, so it goes straight to Login.
        /// </summary>
        void Connect()
        {
            if (!sm.IsConnected)
            {
                DebugX.Log("Connect");
                DebugX.Log("chat ServerIP: " + BCModel.Api.AccountInfo.CurrentServer.ChatServer.ip);
                DebugX.Log("chat server port: " + BCModel.Api.AccountInfo.CurrentServer.ChatServer.port);
                sm.Connect(BCModel.Api.AccountInfo.CurrentServer.ChatServer.ip, BCModel.Api.AccountInfo.CurrentServer.ChatServer.port);
            }
            else
            {
                DebugX.Log("Login");
                Login();
            }
        }

        /// <summary>
        /// Only sends the request; the session ends when the LOGOUT event reaches onLogout.
        /// </summary>
        public void LogOut()
        {
            if (sm == null)
            {
                return;
            }
            sm.Send(new LogoutRequest());
        }

        /// <summary>
        /// Clears the user map first, then removes every listener before closing the socket, so
        /// onConnectionLost does not run for this disconnect. Calling Init again builds a new
        /// instance and registers the listeners again.
        /// </summary>
        public void Disconnect()
        {
            users.Clear();
            if (sm == null)
            {
                return;
            }
            sm.RemoveAllEventListeners();
            if (sm.IsConnected)
            {
                sm.Disconnect();
            }
        }

        /// <summary>
        /// Destroying the host GameObject also stops Update from pumping events; the Api getter
        /// then creates a fresh instance.
        /// </summary>
        public void Reset()
        {
            Destroy(this.gameObject);
        }

        public void ExitRoom()
        {
            if (sm != null)
                sm.Send(new LeaveRoomRequest());
        }

        /// <summary>
        /// Joins the configured room. If a room was joined before, its id is passed as the room to
        /// leave, so the client moves rooms in one request.
        /// </summary>
        void JoinRoom()
        {
            string roomName = BCModel.Api.AccountInfo.CurrentServer.ChatServer.Room;
            sm.Send(sm.LastJoinedRoom == null ? new JoinRoomRequest(roomName) : new JoinRoomRequest(roomName, string.Empty, sm.LastJoinedRoom.Id));
        }

        /// <summary>
        /// Must run before any chat traffic: it creates the SmartFox instance, registers every
        /// handler, and then starts the connect, login and join chain.
        /// </summary>
        public void Init()
        {
            DebugX.Log("6-1");
            sm = SmartfoxServerClient.CreateSmartFoxInstance();
            DebugX.Log("6-7");
            sm.AddEventListener(SFSEvent.CONNECTION, onConnection);
            DebugX.Log("6-8");
            sm.AddEventListener(SFSEvent.CONNECTION_LOST, onConnectionLost);
            DebugX.Log("6-9");
            sm.AddEventListener(SFSEvent.LOGIN, onLogin);
            DebugX.Log("6-10");
            sm.AddEventListener(SFSEvent.LOGIN_ERROR, onLoginError);
            DebugX.Log("6-11");
            sm.AddEventListener(SFSEvent.LOGOUT, onLogout);
            DebugX.Log("6-12");
            sm.AddEventListener(SFSEvent.ROOM_JOIN, onJoinRoom);
            DebugX.Log("6-13");
            sm.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, onJoinRoomError);
            DebugX.Log("6-14");
            sm.AddEventListener(SFSEvent.USER_EXIT_ROOM, onExitRoom);
            DebugX.Log("6-15");
            sm.AddEventListener(SFSEvent.USER_ENTER_ROOM, onEnterRoom);
            DebugX.Log("6-17");
            sm.AddEventListener(SFSEvent.PRIVATE_MESSAGE, onPrivateChat);
            DebugX.Log("6-18");
            Connect();
        }

        private void onUdpInt(BaseEvent evt)
        {
            bool success = (bool)evt.Params["success"];
            if (!success)
                Debug.Log("UDP init failed!");
        }

        /// <summary>
        /// Retries the join at once after every error, with no limit on attempts.
        /// </summary>
        void onJoinRoomError(BaseEvent evt)
        {
            DebugX.Log("===================>Join Room Chat Error");
            JoinRoom();
        }

        void onLogout(BaseEvent evt)
        {
            DebugX.Log("===================>Logout Chat Success");
            if (OnLogout != null)
            {
                OnLogout();
            }
        }

        /// <summary>
        /// Builds a log line from the server's errorMessage; a failure while reading the parameters
        /// is swallowed, so the error is still logged.
        /// </summary>
        void onLoginError(BaseEvent evt)
        {
            string data = string.Empty;
            try
            {
                string val = evt.Params["errorMessage"].ToString();
                foreach (var pair in evt.Params)
                {
                    data += "==>" + val;
                }
            }
            catch { }
            DebugX.LogError("===================>Login Chat Error " + data);
        }

        /// <summary>
        /// SmartFox queues network events until ProcessEvents dispatches them, so all handlers in
        /// this class run here, on the main thread, once per frame.
        /// </summary>
        void Update()
        {
            if (sm == null)
            {
                return;
            }
            sm.ProcessEvents();
        }

        void OnApplicationQuit()
        {
            Disconnect();
        }

        /// <summary>
        /// Tears the connection down before notifying OnDisconnect, so listeners already see an
        /// empty user map.
        /// </summary>
        void onConnectionLost(BaseEvent evt)
        {
            DebugX.Log("===================>Connect Chat Failed");
            Disconnect();
            if (OnDisconnect != null)
            {
                OnDisconnect();
            }
        }

        void onConnection(BaseEvent evt)
        {
            DebugX.Log("===================>Connect Chat Success");
            Login();
        }

        void onLogin(BaseEvent evt)
        {
            DebugX.Log("===================>Login Chat Success");
            JoinRoom();
        }

        /// <summary>
        /// Rebuilds the user map from the joined room's user list and skips the local user. If two
        /// users share a name, the ContainsKey check keeps the first one.
        /// </summary>
        void onJoinRoom(BaseEvent evt)
        {
            DebugX.Log("===================>Join Room Chat Success");
            users.Clear();
            Room room = evt.Params["room"] as Room;
            foreach (User user in room.UserList)
            {
                if (!user.IsItMe)
                {
                    if (!users.ContainsKey(user.Name))
                    {
                        users.Add(user.Name, user);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the arriving user, or replaces the stored User object when that name is already
        /// present.
        /// </summary>
        void onEnterRoom(BaseEvent evt)
        {
            DebugX.Log("Enter Room");
            User user = evt.Params["user"] as User;
            if (!users.ContainsKey(user.Name))
            {
                users.Add(user.Name, user);
            }
            else
            {
                users[user.Name] = user;
            }
        }

        /// <summary>
        /// Drops the leaving user by name; names that are not in the map are ignored.
        /// </summary>
        void onExitRoom(BaseEvent evt)
        {
            DebugX.Log("Exit Room");
            User user = evt.Params["user"] as User;
            if (users.ContainsKey(user.Name))
            {
                users.Remove(user.Name);
            }
        }

        /// <summary>
        /// Sends nothing when the text is null or empty or when sfsName is not in the users map, so
        /// only users currently in the room can be messaged. The text goes out as the message body
        /// and again, together with the nick, in the params object that onPrivateChat reads on the
        /// receiving side.
        /// </summary>
        public void sendPrivateChat(string sfsName, string nick, string mText)
        {
            if (string.IsNullOrEmpty(mText))
            {
                return;
            }
            var data = new SFSObject();
            if (!users.ContainsKey(sfsName))
                return;
            int userId = users[sfsName].Id;
            data.PutUtfString("nick", nick);
            data.PutUtfString("message", mText);
            PrivateMessageRequest request = new PrivateMessageRequest(mText, userId, data);
            sm.Send(request);
        }

        /// <summary>
        /// Builds PrivateChatData from the sender's user name and from the nick and message inside
        /// the params object, not from the top-level message. Listeners are notified and the friend
        /// notification is enabled for every message. The message is queued as unread only when the
        /// popup's current state is not FriendView.
        /// </summary>
        void onPrivateChat(BaseEvent evt)
        {
            DebugX.Log("Private Chat");
            User sender = evt.Params["sender"] as User;
            object message = evt.Params["message"];
            var data = evt.Params["data"] as ISFSObject;
            PrivateChatData chatData = new PrivateChatData();
            chatData.SfsName = sender.Name;
            chatData.Nick = data.GetUtfString("nick");
            chatData.Message = data.GetUtfString("message");

            if (OnReceiveChatMessage != null)
            {
                OnReceiveChatMessage(chatData);
            }
            BCNotifyController.Api.EnableNotify(EnumNotifyType.Friend);
            if (BCViewHelper.Api.Popup.CurrentState != typeof(FriendView).Name)
            {
                if (!UnReadMessages.ContainsKey(chatData.Nick))
                {
                    UnReadMessages.Add(chatData.Nick, new List<PrivateChatData>());
                }
                UnReadMessages[chatData.Nick].Add(chatData);
            }
        }
    }
}
