/*
 * Singleton service for the battle server. Init binds the shared BCBattleClient as SFConnection,
 * registers the response and disconnect handlers and starts the login. It then relays the client's
 * retry, resume and lag callbacks to this service's own actions. The SendRequest overloads go
 * through the base class, so the player's keys are appended to each request. ChangeSecretKeys
 * replaces those keys with values from a dictionary.
 */
using System;
using System.Collections.Generic;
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
    public class BCBattleService : BCBaseService
    {
        /// <summary>
        /// Created with new on first access; unlike the clients, it is a plain object and not a
        /// component.
        /// </summary>
        private static BCBattleService _api;

        public Action<int> OnConnectionRetryAction;
        public Action OnConnectionResumAction;
        public Action<int> OnPingPongAction;

        public static BCBattleService Api
        {
            get
            {
                if (_api == null)
                {
                    _api = new BCBattleService();
                }
                return _api;
            }
        }

        /// <summary>
        /// The handlers are registered before LoginBattleServer starts the connection. The relay
        /// delegates are attached after that call, and each one checks this service's action for
        /// null, so listeners can be set or cleared at any time.
        /// </summary>
        public override void Init(Action<string, Dictionary<string, object>, Action<Dictionary<string, object>>> onServerResponse, Action<string, string> onDisconnect, Action<string, Dictionary<string, object>> onWebResponse, Action<string, Dictionary<string, object>> onWebserviceError = null)
        {
            SFConnection = BCBattleClient.Api;
            BCBattleClient.Api.RegisterDispatchEvent(onServerResponse, onDisconnect);

            LoginBattleServer();
            SFConnection.OnConnectionRetryAction = delegate (int i)
            {
                if (OnConnectionRetryAction != null)
                {
                    OnConnectionRetryAction(i);
                }
            };
            SFConnection.OnConnectionResumAction = delegate ()
            {
                if (OnConnectionResumAction != null)
                {
                    OnConnectionResumAction();
                }
            };
            SFConnection.OnPingPongAction = delegate (int lagValue)
            {
                if (OnPingPongAction != null)
                {
                    OnPingPongAction(lagValue);
                }
            };
        }

        /// <summary>
        /// Reads the address, port, server id and zone from the current server's battle entry, the
        /// user name and token from the account, and the language and version code from config.
        /// </summary>
        public void LoginBattleServer()
        {
            LoginSmartFox(
                BCModel.Api.AccountInfo.CurrentServer.BattleServer.ip,
                BCModel.Api.AccountInfo.CurrentServer.BattleServer.port,
                BCModel.Api.AccountInfo.BaseUserName,
                BCModel.Api.AccountInfo.LoginToken,
                BCModel.Api.AccountInfo.CurrentServer.BattleServer.serverId,
                BCModel.Api.AccountInfo.CurrentServer.BattleServer.zone,
                BCConfig.Api.M_Language,
                BCConfig.Api.M_VersionCode);
        }

        /// <summary>
        /// Sending a battle command first resets the controller's AFK kick timer, when a battle
        /// controller exists; the callback overloads below do not reset it.
        /// </summary>
        public void SendRequest(string cmd)
        {
            if (BCBattleController.Api != null)
            {
                BCBattleController.Api.AFKKickTimer = 0;
            }
            SendServerRequest(cmd);
        }

        public void SendRequest(string cmd, params object[] inputParams)
        {
            if (BCBattleController.Api != null)
            {
                BCBattleController.Api.AFKKickTimer = 0;
            }
            SendServerRequest(cmd, inputParams);
        }

        /// <summary>
        /// onComplete must not be null, because the wrapper calls it without a check when the
        /// response arrives.
        /// </summary>
        public void SendRequest(Action<Dictionary<string, object>> onComplete, string cmd)
        {
            SendServerRequest(delegate (Dictionary<string, object> dataResponse)
                                { 
                                    onComplete(dataResponse);
                                }, cmd);
        }

        public void SendRequest(Action<Dictionary<string, object>> onComplete, string cmd, params object[] inputParams)
        {
            SendServerRequest(delegate (Dictionary<string, object> dataResponse)
                                {   
                                    onComplete(dataResponse);
                                }, cmd, inputParams);
        }

        /// <summary>
        /// Replaces all three cached keys with key1, key2 and key3 from the data. Because the cache
        /// is no longer empty, AddSecretKey keeps using these values instead of reloading them from
        /// player info.
        /// </summary>
        public void ChangeSecretKeys(Dictionary<string, object> data)
        {
            SecretKeys.Clear();
            SecretKeys.Add("key1", data.Get<string>("key1"));
            SecretKeys.Add("key2", data.Get<string>("key2"));
            SecretKeys.Add("key3", data.Get<string>("key3"));
        }

        /// <summary>
        /// Sends BROADCAST_READY with only the appended keys as arguments and passes the response
        /// to onCompleteAction.
        /// </summary>
        public void SendBroadcastReady(Action<Dictionary<string, object>> onCompleteAction)
        {
            SendServerRequest(onCompleteAction, "BROADCAST_READY");
        }
    }
}
