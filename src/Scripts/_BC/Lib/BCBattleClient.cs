/*
 * Exposes one lazily created battle client: the first read of Api builds a GameObject, attaches
 * this SmartfoxServerClient subclass and keeps it across scene loads.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using Sfs2X.Entities.Data;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Studio.Socket;

public class BCBattleClient : SmartfoxServerClient
{
    private static BCBattleClient _api;

    public static BCBattleClient Api
    {
        get
        {
            if (_api == null)
            {
                GameObject go = new GameObject("_BCBattleClient");
                _api = go.AddComponent<BCBattleClient>();
                
                DontDestroyOnLoad(_api);
            }
            return _api;
        }
    }

}
