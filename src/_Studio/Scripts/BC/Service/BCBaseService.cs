/*
 * Base for services that talk to the game server through a SmartfoxServerClient and to the web
 * service. Subclasses assign SFConnection in Init. SendServerRequest then sends each command
 * through AddSecretKey, which appends the player's three keys to the flat key-value argument list
 * once the player is initialised. Web calls go straight to BCWebService. The key cache is filled
 * lazily from the player's info and can be replaced by a subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Studio.Socket;

namespace Studio.BC
{
    public class BCBaseService
    {
        #region Properties

        /// <summary>
        /// Cache of the three key entries. It is filled on first use after the player is
        /// initialised, so changing the keys means clearing or replacing this dictionary.
        /// </summary>
        private Dictionary<string, string> _secretKeys;
        public Action<bool> OnConnectionStatusAction;
        public Action<string> OnConnectionLostStatusAction;
        public Action<short, SBaseResponse> OnExtensionResponseAction;
        /// <summary>
        /// Null until a subclass's Init assigns it; IsConnected, Disconnect and the callback-less
        /// SendServerRequest check for null.
        /// </summary>
        protected SmartfoxServerClient SFConnection;
        public Dictionary<string, string> SecretKeys
        {
            get
            {
                if (_secretKeys == null)
                {
                    _secretKeys = new Dictionary<string, string>();
                }
                return _secretKeys;
            }
        }

        #endregion

        #region Methods and Functions

        void OnApplicationQuit()
        {
            Disconnect();
        }

        /// <summary>
        /// Empty here; subclasses override it to pick the connection and register the response and
        /// disconnect handlers.
        /// </summary>
        public virtual void Init(Action<string, Dictionary<string, object>, Action<Dictionary<string, object>>> onServerResponse, Action<string, string> onDisconnect, Action<string, Dictionary<string, object>> onWebResponse, Action<string, Dictionary<string, object>> onWebserviceError = null)
        {

        }

        /// <summary>
        /// The arguments alternate between keys and values. For example, ("id", 5) becomes ("id",
        /// 5, "key1", k1, "key2", k2, "key3", k3) once the player is initialised. Before that, the
        /// list is returned unchanged, and a null argument array yields an empty array.
        /// </summary>
        protected object[] AddSecretKey(params object[] keyValueHash)
        {
            List<object> listSecret = keyValueHash == null ? new List<object>() : keyValueHash.ToList();
            if (BCModel.Api.Player.IsInited)
            {
                // Only an empty cache is filled from player info, so keys set by a subclass
                // survive later calls.
                if (SecretKeys.Count == 0)
                {
                    SecretKeys.Add("key1", BCModel.Api.Player.InfoBase.Key1);
                    SecretKeys.Add("key2", BCModel.Api.Player.InfoBase.Key2);
                    SecretKeys.Add("key3", BCModel.Api.Player.InfoBase.Key3);
                }
                listSecret.Add("key1");
                listSecret.Add(SecretKeys["key1"]);
                listSecret.Add("key2");
                listSecret.Add(SecretKeys["key2"]);
                listSecret.Add("key3");
                listSecret.Add(SecretKeys["key3"]);
            }
            return listSecret.ToArray();
        }

        /// <summary>
        /// Wraps onComplete so a null callback is tolerated; the response dictionary is passed
        /// through unchanged.
        /// </summary>
        protected void SendServerRequest(Action<Dictionary<string, object>> onComplete, string cmd, params object[] keyValueHash)
        {
            DateTime requestTime = DateTime.Now;

            Action<Dictionary<string, object>> callback = delegate (Dictionary<string, object> dataResponse)
            {
                DateTime responseTime = DateTime.Now;

                if (onComplete != null)
                {
                    onComplete(dataResponse);
                }
            };
            SFConnection.Send(callback, cmd, AddSecretKey(keyValueHash));
        }

        protected void SendServerRequest(string cmd, params object[] keyValueHash)
        {
            if (SFConnection != null)
            {
                SFConnection.Send(cmd, AddSecretKey(keyValueHash));
            }
        }

        /// <summary>
        /// Public overload that accepts an error callback; the protected overload below passes null
        /// for onError.
        /// </summary>
        public void SendWebRequest(Action<Dictionary<string, object>> onComplete, Action<Dictionary<string, object>> onError, string command, params object[] wParame)
        {
            BCWebService.Api.CallWebService(onComplete, onError, command, wParame);
        }

        protected void SendWebRequest(Action<Dictionary<string, object>> onComplete, string command, params object[] wParame)
        {
            BCWebService.Api.CallWebService(onComplete, null, command, wParame);
        }
        
        /// <summary>
        /// Forwards the details to SFConnection.Init in a different order, with serverId placed
        /// before token and an empty string in the seventh position.
        /// </summary>
        protected void LoginSmartFox(string serverIp, int serverPort, string userName, string token, int serverId, string zoneName, string language, string version)
        {
            SFConnection.Init(serverIp, serverPort, userName, serverId, token, zoneName, string.Empty, language, version);
        }

        public bool IsConnected()
        {
            return SFConnection != null && SFConnection.IsConnected;
        }

        public void Disconnect()
        {
            if (SFConnection != null)
            {
                SFConnection.Disconnect();
            }
        }

        private void OnConnection(bool isSuccess)
        {
            if (OnConnectionStatusAction != null)
            {
                OnConnectionStatusAction(isSuccess);
            }
        }

        private void OnConnectionLost(string reason)
        {
            if (OnConnectionLostStatusAction != null)
            {
                OnConnectionLostStatusAction(reason);
            }
        }

        /// <summary>
        /// Hands the response on together with its Command as the first argument.
        /// </summary>
        private void OnExtensionResponse(SBaseResponse evt)
        {
            if (OnExtensionResponseAction != null)
            {
                OnExtensionResponseAction(evt.Command, evt);
            }
        }

        #endregion
    }
}
