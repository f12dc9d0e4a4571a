/*
 * Wraps a SmartFox client in a Unity component that lives across scenes. It connects, logs in to a
 * zone, optionally joins a room, and exchanges extension commands. Callers queue commands through
 * the Send overloads, registering success and error callbacks keyed by command name. LateUpdate
 * sends at most one queued request and handles at most one queued response per frame. Responses
 * arrive in onExtensionResponse while ProcessEvents runs in FixedUpdate, and LateUpdate passes
 * each one to the dispatch callback and then to its listener. Failed connects, logins, room joins
 * and lost connections go to the disconnect callback and the one-shot reconnect callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Util;
using Studio;
using Studio.BC;

public class SmartfoxServerClient : MonoBehaviour
{
    /// <summary>
    /// Backing field for Api; it stays null until Api is first read.
    /// </summary>
    private static SmartfoxServerClient _api;

    /// <summary>
    /// Keys of the login parameter object that Login builds.
    /// </summary>
    private const string KeyLanguage = "language";
    private const string KeyVersion = "version";
    private const string KeyToken = "token";
    private const string KeyServerId = "serverId";
    private const string KeyGM = "gm";
    private const string KeyPassword = "pass";

    

    public static SmartfoxServerClient Api
    {
        get
        {
            // Unity's overloaded equality also treats a destroyed component as null, so a fresh
            // "smartfox" object is built after Reset.
            if (_api == null)
            {
                var api = new GameObject();
                api.name = "smartfox";
                _api = api.AddComponent<SmartfoxServerClient>();
                DontDestroyOnLoad(api);
                // Created here so the callback Send overloads work before Init; Init then replaces
                // the map, discarding callbacks registered earlier.
                _api._listener = new Dictionary<string, Action<Dictionary<string, object>>>();
            }
            return _api;
        }
    }

    #region Connect

    private string _userName;
    private string _password;
    private string _zoneName;
    private string _roomName;
    private string _serverIp;
    private int _serverPort;
    private string _language;
    private string _versionCode;
    private string _token;
    private int _serverId;

    private SmartFox sm;
    private Action _onReconnectCompleteAction;
    /// <summary>
    /// Single dispatch callback that sees every queued response; set by RegisterDispatchEvent.
    /// </summary>
    private Action<string , Dictionary<string , object> , Action<Dictionary<string, object>>> _onServerCommand;
    private Action<string, string> _onDisconect;
    /// <summary>
    /// Outgoing extension requests, drained one per frame by LateUpdate.
    /// </summary>
    private Queue<RequestData> _queue;
    private Queue<ResponseData> _dataResponseQueue;
    /// <summary>
    /// Holds one pending success callback per command name, so a second Send of the same command is
    /// ignored until the first response is handled.
    /// </summary>
    private Dictionary<string, Action<Dictionary<string, object>>> _listener;
    private Dictionary<string, Action> _listenerError;

    public Action<int> OnConnectionRetryAction;
    public Action OnConnectionResumAction;
    public Action<int> OnPingPongAction;
    /// <summary>
    /// Set during quit handling; onConnectionLost clears it and returns without reporting a
    /// disconnect.
    /// </summary>
    private bool _disconnecting;
    private bool _allowQuitting;
    /// <summary>
    /// Seconds reported by GetReconnectionSeconds at login; passed to OnConnectionRetryAction on
    /// each retry.
    /// </summary>
    private int _reconnectTime;
    private bool _isReconnecting;
    private bool _isGM;

    /*
     * Fixed Update 
     */
    private void FixedUpdate()
    {
        // With ThreadSafeMode on, SmartFox holds its events until ProcessEvents, so the handlers
        // below run on Unity's main thread here.
        if (sm != null)
        {
            sm.ProcessEvents();
        }
    }

    private void LateUpdate()
    {
        // Sending pauses while quitting or while SmartFox retries the connection; queued requests
        // wait rather than being dropped.
        if(!_disconnecting && !_isReconnecting)
        {
            if (_queue != null && _queue.Count > 0)
            {
                Send();
            }
        }
        // Only one response is handled per frame, so a burst of responses spreads over several
        // frames.
        if (_dataResponseQueue != null && _dataResponseQueue.Count > 0)
        {
            var responseData = _dataResponseQueue.Dequeue();
            var responseParams = SfsObjectUtils.FromSFSObject(responseData.Data);
            
            DebugX.Log("=====> extensiondata:: cmd:                  " + responseData.Cmd + "=>\n\n" + Utils.DeepTrace(responseParams));

            // No-op default so the dispatch callback always receives a callable completion, even
            // for commands nobody registered.
            Action<Dictionary<string, object>> onComplete = a => { };
            if (_listener.ContainsKey(responseData.Cmd)
                && _listener[responseData.Cmd] != null)
            {
                onComplete = _listener[responseData.Cmd];
            }
            // The dispatch callback runs for every response, before the listener entries are
            // removed.
            if(_onServerCommand != null)
            {
                _onServerCommand(responseData.Cmd , responseParams ,  onComplete);
            }
            // A zero "ec" is treated as success; any other value routes to the error callback.
            var ec = Utils.Get<int>(responseParams, "ec", true);
            var listened = _listener.ContainsKey(responseData.Cmd);
            Action onError = _listenerError.ContainsKey(responseData.Cmd) ? _listenerError[responseData.Cmd] : null;
            // Entries are removed before either callback runs, so a callback can call Send again
            // for the same command without being ignored as a duplicate.
            if(_listener.ContainsKey(responseData.Cmd))
                _listener.Remove(responseData.Cmd);

            if (_listenerError.ContainsKey(responseData.Cmd))
                _listenerError.Remove(responseData.Cmd);
            
            // Responses with no registered listener reach only the dispatch callback.
            if (listened)
            {
                if (ec == 0)
                {
                    onComplete(responseParams);
                }
                else
                {
                    if (onError != null)
                        onError();
                }
            }
        }
    }

    void OnApplicationQuit()
    {
        if (_disconnecting)
            return;

        DebugX.Log("SmartFoxManager OnApplicationQuit");

        // When connected, the quit is cancelled until DelayedQuit sets _allowQuitting and quits
        // again; that second call returns early through the _disconnecting check.
        if (sm != null && sm.IsConnected)
        {
            _disconnecting = true; // Mark that we're already in the process of disconnecting in case this function gets to the second pass
            Disconnect();
            StartCoroutine("DelayedQuit");
            if (!_allowQuitting) // Game Client has not yet received confirmation that it can quit, cancel quitting
            {
                DebugX.Log("Cancelled Quit");
                Application.CancelQuit();
            }
        }
        else
            return;

        DebugX.Log("End of SmartFoxManager OnAppQuit");
    }
    
    /// <summary>
    /// Waits for onConnectionLost to clear _disconnecting, polling once a second, then forces the
    /// quit.
    /// </summary>
    private IEnumerator DelayedQuit()
    {
        DebugX.Log("Delayed Quit");
        Screen.fullScreen = false;  // Exit fullscreen because you can't quit right away when you're fullscreen

        int maxTries = 3;  // Wait maximum 3 seconds
        int tries = 0;
        // The pre-increment lets tries 1, 2 and 3 wait, so the loop ends after at most three
        // one-second waits.
        while (_disconnecting && ++tries <= maxTries)
        {
            DebugX.Log("Hanlding Disconnect");
            yield return new WaitForSeconds(1.0f);
        }

        _allowQuitting = true;
        DebugX.Log("Allowing Quitting");
        Application.Quit();
    }



    public bool IsConnected
    {
        get { return sm != null && sm.IsConnected; }
    }

    public void Reset()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Replaces any earlier callbacks; passing null for onDisconect turns off disconnect reporting.
    /// </summary>
    public void RegisterDispatchEvent(Action<string, Dictionary<string, object>, Action<Dictionary<string, object>>> onCommand, Action<string , string> onDisconect = null)
    {
        _onServerCommand = onCommand;
        _onDisconect = onDisconect;
    }

    public void ProcessEvents()
    {
        if (sm == null)
            return;
        sm.ProcessEvents();
    }

    /// <summary>
    /// A GM login sends only the GM flag and password; other logins send the lower-cased language,
    /// version and token when they are non-empty, plus the server id every time.
    /// </summary>
    private void Login()
    {
        DebugX.Log("Login...Zone::" + _zoneName + "/User::" + _userName +
                   "/Language::" + _language + "/Version::" + _versionCode);

        var sfsObject = new SFSObject();
        if (_isGM)
        {
            sfsObject.PutBool(KeyGM, _isGM);
            sfsObject.PutUtfString(KeyPassword, _password);
        }
        else
        {
            if (!string.IsNullOrEmpty(_language)) sfsObject.PutUtfString(KeyLanguage, _language.ToLower());
            if (!string.IsNullOrEmpty(_versionCode)) sfsObject.PutUtfString(KeyVersion, _versionCode);
            if (!string.IsNullOrEmpty(_token)) sfsObject.PutUtfString(KeyToken, _token);
            //check gm
            if (_isGM)
                sfsObject.PutBool(KeyGM, _isGM);
            //can be key default
            sfsObject.PutInt(KeyServerId, _serverId);
        }
       
        sm.Send(new LoginRequest(_userName, _password, _zoneName, sfsObject));
    }

    /// <summary>
    /// If the socket is already open it logs in directly; otherwise onConnection calls Login once
    /// the connect succeeds.
    /// </summary>
    private void Connect()
    {
        if (!sm.IsConnected)
        {
            DebugX.Log("Connect...Ip::" + _serverIp + "/Port::" + _serverPort);
            sm.Connect(_serverIp, _serverPort);
        }
        else
            Login();
    }

    public void LogOut()
    {
        if (sm == null)
            return;
        sm.Send(new LogoutRequest());
    }

    /// <summary>
    /// Removes every event listener, including those added by InitMmo, before disconnecting; Init
    /// registers the core handlers again.
    /// </summary>
    public void Disconnect()
    {
        if (sm == null)
            return;

        sm.RemoveAllEventListeners();
        sm.Disconnect();
    }

    private void JoinRoom()
    {
        DebugX.Log("Joining room: " + _roomName);
        // When a room was joined before, its id is passed as the room to leave so the client
        // switches rooms.
        sm.Send(sm.LastJoinedRoom == null ? new JoinRoomRequest(_roomName) : new JoinRoomRequest(_roomName, string.Empty, sm.LastJoinedRoom.Id));
    }

    /// <summary>
    /// Token-based login: the token is kept for the login parameters and also passed on as the
    /// password, with GM mode off.
    /// </summary>
    public void Init(string serverIp, int serverPort , string userName, int serverId, string token, string zoneName, string roomName, string language, string version)
    {
        _language = language;
        _versionCode = version;
        _token = token;
        Init(serverIp, serverPort, userName, serverId, token, zoneName, roomName, false);
    }

    /// <summary>
    /// Clears the request queue, response queue and both listener maps, so any pending requests and
    /// callbacks are lost. A still-connected instance is reused and only logs in again.
    /// </summary>
    public void Init(string serverIp, int serverPort, string userName, int serverId, string password, string zoneName, string roomName, bool isGM = false)
    {
        _isGM = isGM;
        _userName = userName;
        _password = password;
        _zoneName = zoneName;
        _roomName = roomName;
        _serverIp = serverIp;
        _serverPort = serverPort;

        _serverId = serverId;

        _dataResponseQueue = new Queue<ResponseData>();
        _queue = new Queue<RequestData>();
        _listener = new Dictionary<string, Action<Dictionary<string, object>>>();
        _listenerError = new Dictionary<string, Action>();
        _isReconnecting = false;

        if (sm != null)
        {
            if (sm.IsConnected)
            {
                Login();
                return;
            }
            sm.RemoveAllEventListeners();
        }
        // Lets the client keep processing network events while the application is unfocused.
        Application.runInBackground = true;
        sm = CreateSmartFoxInstance();
        DebugX.Log("smarfox version:: " + sm.Version);
        sm.AddEventListener(SFSEvent.CONNECTION, onConnection);
        sm.AddEventListener(SFSEvent.CONNECTION_LOST, onConnectionLost);
        sm.AddEventListener(SFSEvent.CONNECTION_RETRY, onConnectionRetry);
        sm.AddEventListener(SFSEvent.CONNECTION_RESUME, onConnectionResume);

        sm.AddEventListener(SFSEvent.LOGIN, onLogin);
        sm.AddEventListener(SFSEvent.LOGIN_ERROR, onLoginError);
        sm.AddEventListener(SFSEvent.LOGOUT, onLogout);

        sm.AddEventListener(SFSEvent.ROOM_JOIN, onJoinRoom);
        sm.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, onJoinRoomError);

        sm.AddEventListener(SFSEvent.EXTENSION_RESPONSE, onExtensionResponse);

        sm.AddEventListener(SFSEvent.PING_PONG, onPingPong);

        Connect();
    }

    /// <summary>
    /// Reuses the stored connection settings with GM mode off; language, version and token stay as
    /// the last Init left them.
    /// </summary>
    public void Reconnect(Action onReconnectCompleteAction)
    {
        Disconnect();
        _onReconnectCompleteAction = onReconnectCompleteAction;
        Init(_serverIp, _serverPort, _userName, _serverId, _password, _zoneName, _roomName, false);
    }

    /// <summary>
    /// ThreadSafeMode queues events for ProcessEvents instead of firing them on the socket thread.
    /// </summary>
    public static SmartFox CreateSmartFoxInstance()
    {
        var sm = new SmartFox();
        sm.ThreadSafeMode = true;
        sm.Debug = BCConfig.Api.IsDebug;
        return sm;
    }

    /// <summary>
    /// Listeners attach to the current instance only; Disconnect and Reconnect remove them, so
    /// callers must register them again afterwards.
    /// </summary>
    public void InitMmo(EventListenerDelegate onUserVariablesUpdate, EventListenerDelegate onProximityUpdate)
    {
        if (sm == null)
            return;
        if (onUserVariablesUpdate != null)
            sm.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, onUserVariablesUpdate);

        if (onProximityUpdate != null)
            sm.AddEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, onProximityUpdate);
    }

    public void ClearSettingMmo(EventListenerDelegate onUserVariablesUpdate, EventListenerDelegate onProximityUpdate)
    {
        if (sm == null)
            return;
        if (onUserVariablesUpdate != null)
            sm.RemoveEventListener(SFSEvent.USER_VARIABLES_UPDATE, onUserVariablesUpdate);
        if (onProximityUpdate != null)
            sm.RemoveEventListener(SFSEvent.PROXIMITY_LIST_UPDATE, onProximityUpdate);
    }

    /// <summary>
    /// Removes only the success callback; an error callback registered for the same command stays
    /// in _listenerError.
    /// </summary>
    public void RemoveListenerCommand(string cmd)
    {
        if (_listener.ContainsKey(cmd))
            _listener.Remove(cmd);
    }

    #endregion

    #region Handlers

    protected virtual void OnJoinRoomSuccess(string roomName)
    {
        
    }

    private void RateDisconnect(string type, string reason)
    {
        if (_onDisconect != null)
            _onDisconect(type, reason);
    }

    /// <summary>
    /// Runs the reconnect callback at most once per Reconnect call, then clears it.
    /// </summary>
    private void RateReconnect()
    {
        if (_onReconnectCompleteAction != null)
        {
            _onReconnectCompleteAction();
            _onReconnectCompleteAction = null;
        }
    }

    private void onJoinRoomError(BaseEvent evt)
    {
        DebugX.Log("Join Room ErrorString");
        Disconnect();
        RateDisconnect(ConnectionLostType.JoinRoomError.ToString(), ClientDisconnectionReason.UNKNOWN);
    }

    private void onLogout(BaseEvent evt)
    {
        DebugX.Log("Logout Success");
    }

    private void onLoginError(BaseEvent evt)
    {
        DebugX.Log("Login ErrorString:" + evt.Type);
        Disconnect();

        RateDisconnect(ConnectionLostType.LoginError.ToString(), ClientDisconnectionReason.UNKNOWN);
        RateReconnect();
    }

    /// <summary>
    /// A loss that follows the quit path only clears the flag; any other loss is reported with the
    /// server's reason and completes a pending Reconnect.
    /// </summary>
    private void onConnectionLost(BaseEvent evt)
    {
        DebugX.LogError("onConnectionLost");
        _isReconnecting = false;
        if (_disconnecting)
        {
            _disconnecting = false;
            return;
        }

        DebugX.LogError("reason:: " + Utils.DeepTrace(evt.Params));
        Disconnect();

        RateDisconnect(ConnectionLostType.DisconnectServer.ToString(), evt.Params["reason"].ToString());
        RateReconnect();
    }

    /// <summary>
    /// Marks the client as reconnecting, which pauses LateUpdate's sending until resume or loss.
    /// </summary>
    private void onConnectionRetry(BaseEvent evt)
    {
        DebugX.LogError("onConnectionRetry");
        _isReconnecting = true;
        if (OnConnectionRetryAction != null)
        {
            OnConnectionRetryAction(_reconnectTime);
        }
    }

    private void onConnectionResume(BaseEvent evt)
    {
        DebugX.LogError("onConnectionResume");
        _isReconnecting = false;
        if (OnConnectionResumAction != null)
        {
            OnConnectionResumAction();
        }
    }

    private void onConnection(BaseEvent evt)
    {
        bool success = (bool)evt.Params["success"];
        DebugX.Log("On connecting...");
        if (success)
        {
            DebugX.Log("Connect Success");
            // Switches the shared request timeout to the in-game value once the socket is open.
            BCConfig.Api.RequestTimeOut = BCConfig.Api.RequestTimeOutGame;
            Login();
        }
        else
        {
            DebugX.Log("Connect Failed");
            RateDisconnect(ConnectionLostType.ConnectFail.ToString(), ClientDisconnectionReason.UNKNOWN);
            RateReconnect();
        }
    }

    /// <summary>
    /// Turns on the lag monitor, which produces the PING_PONG events, and joins a room only when a
    /// room name was given.
    /// </summary>
    private void onLogin(BaseEvent evt)
    {
        DebugX.Log("Login Success");
        _reconnectTime = sm.GetReconnectionSeconds();
        DebugX.Log("reconnect second:: " + _reconnectTime);
        sm.EnableLagMonitor(true);
        RateReconnect();
        if (String.IsNullOrEmpty(_roomName))
            return;
        JoinRoom();
    }

    private void onJoinRoom(BaseEvent evt)
    {
        DebugX.Log("Join Room Success");
        Room room = evt.Params["room"] as Room;
        if (room != null)
            OnJoinRoomSuccess(room.Name);
    }

    private void onEnterRoom(BaseEvent evt)
    {
        
    }

    private void onExitRoom(BaseEvent evt)
    {
    }

    /// <summary>
    /// Responses with an "errorMessage" key are handled at once: both listeners are removed and the
    /// error callback runs without waiting for LateUpdate. Successful responses are queued.
    /// </summary>
    private void onExtensionResponse(BaseEvent evt)
    {
        var result = (SFSObject)evt.Params["params"];
        var cmd = (string)evt.Params["cmd"];
        var isSuccess = !result.ContainsKey("errorMessage");
        //register don't need login
        if (cmd == "$SignUp.Submit")
        {
            if (isSuccess)
            {
                DebugX.Log("Register complete successfully ... will disconnect now");
            }
            Disconnect();
            sm = null;
        }
        else
        {
            if (isSuccess)
            {
                _dataResponseQueue.Enqueue(new ResponseData(cmd, result));
            }
            else
            {
                Action onError = _listenerError.ContainsKey(cmd) ? _listenerError[cmd] : null;
                _listener.Remove(cmd);
                _listenerError.Remove(cmd);
                if (onError != null)
                    onError();
            }
        }
    }
    #endregion

    #region Message

    /// <summary>
    /// Arguments alternate key and value: ("hp", 10, "x", 2.5) sets two user variables. A room must
    /// have been joined first.
    /// </summary>
    public void SendMmoVariable(params object[] keyValueHash)
    {
        if (sm == null)
        {
            DebugX.Log("Some error occurs, Smartfox server has not yet inited !");
            return;
        }
        if (!sm.IsConnected)
        {
            DebugX.Log("The game is not connected, please call Connect() before Send() !");
            return;
        }
        if (sm.LastJoinedRoom == null)
        {
            DebugX.Log("Not yet login, please call Login() before Send() !");
            return;
        }
        var userVariables = new List<UserVariable>();
        for (var idx = 0; idx < keyValueHash.Length; idx += 2)
        {
            userVariables.Add(new SFSUserVariable((string)keyValueHash[idx], keyValueHash[idx + 1]));
        }
        sm.Send(new SetUserVariablesRequest(userVariables));
    }

    /// <summary>
    /// A command already awaiting a response is logged and skipped, and its parameters are not
    /// queued.
    /// </summary>
    public void Send(Action<Dictionary<string, object>> onComplete , string command, params object[] keyValueHash)
    {
        if (_listener.ContainsKey(command))
        {
            DebugX.Log("GameService has command:: " + command);
            return;
        }
        _listener.Add(command , onComplete);
        if(_queue == null)
            _queue = new Queue<RequestData>();
        _queue.Enqueue(new RequestData(command, keyValueHash));
    }

    /// <summary>
    /// The error callback runs when the response has "errorMessage" or a non-zero "ec".
    /// </summary>
    public void Send(Action<Dictionary<string, object>> onComplete, Action onError, string command, params object[] keyValueHash)
    {
        if (_listener.ContainsKey(command))
            return;
        _listener.Add(command, onComplete);
        if (!_listenerError.ContainsKey(command))
            _listenerError.Add(command, onError);
        if (_queue == null)
            _queue = new Queue<RequestData>();
        _queue.Enqueue(new RequestData(command, keyValueHash));
    }

    /// <summary>
    /// No listener is registered, so the response reaches only the dispatch callback.
    /// </summary>
    public void Send(string command, params object[] keyValueHash)
    {
        if (_queue == null)
            _queue = new Queue<RequestData>();
        _queue.Enqueue(new RequestData(command, keyValueHash));
    }

    #endregion

    /// <summary>
    /// When the socket is closed, the oldest request is taken off the queue and logged without
    /// being sent.
    /// </summary>
    private void Send()
    {
        if (sm == null)
        {
            DebugX.Log("Some error occurs, Smartfox server has not yet inited !");
            return;
        }
        if (!sm.IsConnected)
        {
            DebugX.Log(_queue.Dequeue().Cmd);
            DebugX.Log("The game is not connected, please call Connect() before Send() !");
            return;
        }

        var requestData = _queue.Dequeue();

        var parameters = new Dictionary<string, object>();
        // Parameters come as key/value pairs: ("id", 5, "name", "a") becomes {id: 5, name: "a"}.
        for (var idx = 0; idx < requestData.RequestParam.Length; idx += 2)
        {
            parameters.Add((string)requestData.RequestParam[idx], requestData.RequestParam[idx + 1]);
        }
        var sfsObject = SfsObjectUtils.FromHash(parameters);

        DebugX.Log("=====> Send cmd:                                  " + requestData.Cmd + "\n" + sfsObject.GetDump(true) );

        sm.Send(new ExtensionRequest(requestData.Cmd, sfsObject));
    }

    /// <summary>
    /// Empty messages are skipped; the sender's name goes along in the message parameters under
    /// "username".
    /// </summary>
    public void sendPublicChat(string mText , string namePlayer)
    {
        if (string.IsNullOrEmpty(mText))
            return;
        SFSObject objOut = new SFSObject();
        // set name of player
        objOut.PutUtfString("username", namePlayer);
        var request = new PublicMessageRequest(mText, objOut);
        sm.Send(request);
    }

    public void sendPrivateChat(int userId, string mText, string userName)
    {
        DebugX.Log("Send Chat...userId::" + userId + "/mText::" + mText + "/userName::" + userName);
        if (string.IsNullOrEmpty(mText))
            return;
        var objOut = new SFSObject();
        // set name of player
        objOut.PutUtfString("username", userName);
        var request = new PrivateMessageRequest(mText, userId, objOut);
        sm.Send(request);
    }

    /// <summary>
    /// Forwards the lag value from the lag monitor that onLogin enables.
    /// </summary>
    public void onPingPong(BaseEvent evt)
    {
        if (OnPingPongAction != null)
        {
            OnPingPongAction((int)evt.Params["lagValue"]);
        }
    }
}
