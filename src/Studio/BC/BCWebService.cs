/*
 * Sends commands to an HTTP web service. BCWebService holds session values set by SetEnterGame. On
 * each CallWebService it puts them ahead of the caller's parameters as key/value pairs. It wraps
 * the result in a ServiceInputData and gives it to a new BCWebServiceHelper GameObject, which
 * performs the request. ServiceInputData turns the command and the flat pair array into the JSON
 * payload. Results go to the per-call callbacks, or to the default handlers given to Init when a
 * per-call callback is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Studio.BC
{
    /// <summary>
    /// Describes one request. WebParam is a flat array that alternates key, value, key, value.
    /// </summary>
    public class ServiceInputData
    {
        public string Cmd;
        public System.Action<Dictionary<string, object>> OnComplete;
        public object[] WebParam;

        public ServiceInputData(string cmd, params object[] webParam)
        {
            this.WebParam = webParam;
            this.Cmd = cmd;
        }

        public ServiceInputData(System.Action<Dictionary<string, object>> onComplete, string cmd, params object[] webParam)
        {
            // A null callback is skipped, so OnComplete stays null.
            if (onComplete != null)
                this.OnComplete += onComplete;
            this.WebParam = webParam;
            this.Cmd = cmd;
        }

        /// <summary>
        /// The command goes in under "CMD" first, then each pair in order. For example, Cmd "buy"
        /// with WebParam {"uid",7,"item",3} gives {"CMD":"buy","uid":7,"item":3}. Keys must be
        /// strings. An odd-length array reads past its end. A repeated key, or a key equal to
        /// "CMD", makes Dictionary.Add throw.
        /// </summary>
        public string GetDataJson()
        {
            Dictionary<string, object> dataToJson = new Dictionary<string, object> { { BCWebService.KeyCmd, this.Cmd } };
            for (int i = 0; i < this.WebParam.Length; i += 2)
            {
                var key = this.WebParam[i];
                var value = this.WebParam[i + 1];
                dataToJson.Add((string)key, value);
            }

            return Utils.DictionaryToJson(dataToJson);
        }
    }

    /// <summary>
    /// A singleton component on a persistent GameObject. It keeps the endpoint, session values and
    /// default result handlers.
    /// </summary>
    public class BCWebService : MonoBehaviour
    {
        static BCWebService _api;

        /// <summary>
        /// These constants name the JSON fields used in requests and responses.
        /// </summary>
        public const string KeyCmd = "CMD";
        public const string KeyMethod = "param";
        public const string KeyErrorCode = "code";
        public const string KeyErrorMessage = "message";
        public const string KeyUserId = "uid";
        public const string KeyServerId = "gameServerId";
        public const string KeyWebServiceToken = "webServiceToken";
        public string WebUrl = "http://game.example:8531/Service/Services.aspx";
        public string HostUrl = string.Empty;
        /// <summary>
        /// These are nullable so an unset id is left out of requests instead of being sent as 0.
        /// </summary>
        public int? UserId = null;
        public int? ServerId = null;
        public string Token;
        public int PlatformId;
        public int ChannelId;
        public string AppVersion = string.Empty;
        public string HardwareId = string.Empty;
        public string PackageName = string.Empty;
        public string VersionDevice = string.Empty;
        public string DeviceModel = string.Empty;
        public string IpAddress = string.Empty;

        public static BCWebService Api
        {
            get
            {
                if (_api == null)
                {
                    GameObject gameObject = new GameObject("_BCWebService");
                    _api = gameObject.AddComponent<BCWebService>();

                    DontDestroyOnLoad(gameObject);
                }

                return _api;
            }
        }

        public event Action OnConnectionLost;
        System.Action<string, Dictionary<string, object>> _onError;
        System.Action<string, Dictionary<string, object>> _onComplete;


        public void Init(string url)
        {
            WebUrl = url;
        }

        /// <summary>
        /// The handlers are combined with +=, so each call to Init adds to the ones registered
        /// earlier.
        /// </summary>
        public void Init(string webUrl, System.Action<string, Dictionary<string, object>> onComplete, System.Action<string, Dictionary<string, object>> onError = null)
        {
            WebUrl = webUrl;
            if (onComplete != null)
                _onComplete += onComplete;
            if (onError != null)
                _onError += onError;
        }

        /// <summary>
        /// These values are added to every later CallWebService.
        /// </summary>
        public void SetEnterGame(int userId, int serverId, string token)
        {
            UserId = userId;
            ServerId = serverId;
            Token = token;
        }

        public void Reset()
        {
            // Only the static reference is cleared. The next Api access creates a new GameObject
            // and component.
            _api = null;
        }

        public void CallWebService(System.Action<Dictionary<string, object>> onComplete, System.Action<Dictionary<string, object>> onError, string cmd, params object[] parms)
        {
            // Session pairs go first. For example, UserId 7, ServerId 2, Token "t" and parms
            // ("item",3) give {"uid",7,"gameServerId",2,"webServiceToken","t","item",3}. The
            // caller's parms must be whole pairs and must not reuse these keys.
            List<object> lstObject = new List<object>();
            if (UserId != null)
            {
                lstObject.Add(BCWebService.KeyUserId);
                lstObject.Add(UserId.Value);
            }

            if (ServerId != null)
            {
                lstObject.Add(BCWebService.KeyServerId);
                lstObject.Add(ServerId.Value);
            }

            if (!string.IsNullOrEmpty(Token))
            {
                lstObject.Add(BCWebService.KeyWebServiceToken);
                lstObject.Add(Token);
            }

            if (parms != null && parms.Length > 0)
            {
                foreach (var item in parms)
                {
                    lstObject.Add(item);
                }
            }

            ServiceInputData serverInputData = new ServiceInputData(onComplete, cmd, lstObject.ToArray());
            // Each call gets its own helper object, which destroys itself when finished, so
            // concurrent calls share no request state.
            GameObject gameObject = new GameObject("_BCWebServiceHelper");
            DontDestroyOnLoad(gameObject);

            BCWebServiceHelper helper = gameObject.AddComponent<BCWebServiceHelper>();
            // The helper reports both command and data. Per-call callbacks receive only the data,
            // while the Init handlers also get the command.
            helper.StartRequest(WebUrl, serverInputData, (command, dataResponse) =>
            {
                if (onComplete != null)
                    onComplete.Invoke(dataResponse);
                else
                    _onComplete.Invoke(command, dataResponse);

            }, (command, dataResponse) =>
            {
                if (onError != null)
                    onError.Invoke(dataResponse);
                else
                {
                    _onError.Invoke(command, dataResponse);
                }
            });
        }
    }
}
