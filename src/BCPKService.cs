/*
 * Manages the game server connection through two singletons. BCPKClient is created lazily as a
 * component on its own GameObject, which is kept across scene loads. BCPKService is a plain
 * object, not a component. Its Init takes that client as its SFConnection, registers the response
 * and disconnect handlers on it, and forwards the client's retry, resume and ping callbacks to the
 * service's public actions. The remaining methods pass requests, login and key changes to the base
 * service, with login values read from BCModel and BCConfig.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Studio.BC;

public class BCPKClient : SmartfoxServerClient
{
    static BCPKClient _api;
    public static BCPKClient Api
    {
        get
        {
            // The component is created on first access only, and DontDestroyOnLoad keeps it alive
            // across scene changes.
            if (_api == null)
            {
                GameObject gameObject = new GameObject("_BCPKClient");
                _api = gameObject.AddComponent<BCPKClient>();

                DontDestroyOnLoad(gameObject);
            }

            return _api;
        }
    }
}

public class BCPKService : Studio.BC.BCBaseService
{
    static BCPKService _api;
    public System.Action<int> OnConnectionRetryAction;
    public System.Action OnConnectionResumeAction;
    public System.Action<int> OnPingPongAction;

    public static BCPKService Api
    {
        get
        {
            if (_api == null)
            {
                // Unlike the client, the service is a plain object with no GameObject.
                _api = new BCPKService();
            }

            return _api;
        }
    }

    public override void Init(System.Action<string, Dictionary<string, object>, System.Action<Dictionary<string, object>>> onServerResponse, System.Action<string, string> onDisconnect, System.Action<string, Dictionary<string, object>> onWebResponse = null, System.Action<string, Dictionary<string, object>> onWebserviceError = null)
    {
        BCPKClient.Api.RegisterDispatchEvent(onServerResponse, onDisconnect);

        SFConnection = BCPKClient.Api;

        // Each lambda reads the service's action field when it fires, so a handler assigned after
        // Init is still called. A null field makes the callback do nothing.
        SFConnection.OnConnectionRetryAction = (i) =>
        {
            if (OnConnectionRetryAction != null)
            {
                OnConnectionRetryAction(i);
            }
        };

        SFConnection.OnConnectionResumAction = () =>
        {
            if (OnConnectionResumeAction != null)
            {
                OnConnectionResumeAction();
            }
        };

        SFConnection.OnPingPongAction = (lagvalue) =>
        {
            if (OnPingPongAction != null)
                OnPingPongAction(lagvalue);
        };
    }

    public void SendRequest(System.Action<Dictionary<string, object>> OnCompleteAction, string cmd, params object[] _params)
    {
        SendServerRequest(OnCompleteAction, cmd, _params);
    }

    public void SendRequest(string cmd, params object[] _params)
    {
        SendServerRequest(cmd, _params);
    }

    public void LoginRaw(string ip, int port, string zone, int serverId)
    {
        // The user name and login token come from the current account in BCModel. Language and
        // version come from BCConfig.
        LoginSmartFox(ip, port, BCModel.Api.AccountInfo.BaseUserName, BCModel.Api.AccountInfo.LoginToken,
            serverId,
            zoneName: zone,
            language: BCConfig.Api.M_Language,
            version: BCConfig.Api.M_VersionCode);
    }

    public void ChangeSecretkeys(Dictionary<string, object> data)
    {
        // Clearing first leaves only key1, key2 and key3 from data in SecretKeys.
        SecretKeys.Clear();
        SecretKeys.Add("key1", Studio.Utils.Get<string>(data, "key1"));
        SecretKeys.Add("key2", Studio.Utils.Get<string>(data, "key2"));
        SecretKeys.Add("key3", Studio.Utils.Get<string>(data, "key3"));
    }
}
