/*
 * Connects the game to an external SmartFox server and to Facebook. BCExternalService lazily
 * builds one BCExternalClient component on a persistent GameObject and registers the server
 * response and disconnect handlers on it. It also relays the client's retry, resume and ping
 * events through its own public actions, and sends requests and logins through the base service.
 * BCFacebook is a lazily created persistent component whose Awake starts the Facebook SDK, after
 * which it handles login, token checks, sharing and avatar loading. Avatars are looked up first in
 * an in-memory sprite cache, then in an encrypted on-disk cache kept for about a day, and are
 * otherwise downloaded from the Graph API.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Firebase;
using Firebase.DynamicLinks;

using Newtonsoft.Json;

using Studio;
using Studio.BC;

public class BCExternalClient : SmartfoxServerClient
{
    private static BCExternalClient _api;

    /// <summary>
    /// Lazily creates the single client on first access as a new GameObject carrying this
    /// component, kept across scene loads; later accesses return the same instance.
    /// </summary>
    public static BCExternalClient Api
    {
        get
        {
            if (_api == null)
            {
                GameObject obj = new GameObject("_BCExternalClient");
                _api = obj.AddComponent(typeof(BCExternalClient)) as BCExternalClient;
                DontDestroyOnLoad(_api);
            }
            return _api;
        }
    }
}

public class BCExternalService : BCBaseService
{
    private static BCExternalService _api;
    public static BCExternalService Api
    {
        get
        {
            if (_api == null)
            {
                _api = new BCExternalService();
            }
            return _api;
        }
    }

    /// <summary>
    /// Must run before requests or logins, since it assigns SFConnection to the shared client. The
    /// relays below read the public actions only when each event fires, so handlers assigned after
    /// Init still receive events, and unset ones are skipped.
    /// </summary>
    public override void Init(Action<string, Dictionary<string, object>, Action<Dictionary<string, object>>> onServerResponse,
        Action<string, string> onDisconnect,
        Action<string, Dictionary<string, object>> onWebResponse = null, Action<string, Dictionary<string, object>> onWebserviceError = null)
    {
        BCExternalClient.Api.RegisterDispatchEvent(onServerResponse, onDisconnect);

        SFConnection = BCExternalClient.Api;

        SFConnection.OnConnectionRetryAction = (i) =>
        {
            OnConnectionRetryAction?.Invoke(i);
        };

        SFConnection.OnConnectionResumAction = () =>
        {
            OnConnectionResumAction?.Invoke();
        };

        SFConnection.OnPingPongAction = (int lagValue) =>
        {
            OnPingPongAction?.Invoke(lagValue);
        };
    }

    /// <summary>
    /// Receives the value the client passes on each connection retry; callers set it, and it may
    /// stay null.
    /// </summary>
    public Action<int> OnConnectionRetryAction;
    public Action OnConnectionResumAction;
    /// <summary>
    /// Receives the lag value reported by the client's ping-pong check.
    /// </summary>
    public Action<int> OnPingPongAction;


    /// <summary>
    /// Passes the server's reply dictionary to onCompleteAction; the overload below sends the
    /// command without a completion callback.
    /// </summary>
    public void SendRequest(Action<Dictionary<string, object>> onCompleteAction, string cmd, params object[] _params)
    {
        SendServerRequest(onCompleteAction, cmd, _params);
    }

    public void SendRequest(string cmd, params object[] _params)
    {
        SendServerRequest(cmd, _params);
    }


    /// <summary>
    /// Uses the stored account name and login token plus the configured language and version code,
    /// so BCModel account info must be filled before calling.
    /// </summary>
    public void LoginRaw(string ip, int port, string zone, int serverId)
    {
        LoginSmartFox(ip, port, BCModel.Api.AccountInfo.BaseUserName, BCModel.Api.AccountInfo.LoginToken, serverId, zone, BCConfig.Api.M_Language, BCConfig.Api.M_VersionCode);
    }


    /// <summary>
    /// Replaces all three secret keys with the values from data; clearing first means no key from
    /// an earlier set survives.
    /// </summary>
    public void ChangeSecretKeys(Dictionary<string, object> data)
    {
        SecretKeys.Clear();
        SecretKeys.Add("key1", Utils.Get<string>(data, "key1", true));
        SecretKeys.Add("key2", Utils.Get<string>(data, "key2", true));
        SecretKeys.Add("key3", Utils.Get<string>(data, "key3", true));
    }

}

public class BCFacebook : MonoBehaviour
{
    private static BCFacebook _api;
    /// <summary>
    /// First access creates the "_fb" GameObject, and adding the component runs Awake at once,
    /// which starts Facebook SDK initialization.
    /// </summary>
    public static BCFacebook Api
    {
        get
        {
            if (_api == null)
            {
                GameObject obj = new GameObject("_fb");
                _api = obj.AddComponent(typeof(BCFacebook)) as BCFacebook;
                DontDestroyOnLoad(obj);
            }
            return _api;
        }
    }

    private Dictionary<string, Sprite> _avatar;
    /// <summary>
    /// Sprites already built in this session, keyed by Facebook id; the dictionary is created on
    /// first use.
    /// </summary>
    private Dictionary<string, Sprite> Avatar
    {
        get
        {
            if (_avatar == null)
            {
                _avatar = new Dictionary<string, Sprite>();
            }
            return _avatar;
        }
    }

    public bool IsLoggedIn { get { return Facebook.Unity.FB.IsLoggedIn; } }

    public void Init()
    {
    }

    private void Awake()
    {
        if (!Facebook.Unity.FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            Facebook.Unity.FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            Facebook.Unity.FB.ActivateApp();
        }
    }
    /// <summary>
    /// Called by the SDK when initialization ends; activation is signaled only if it succeeded,
    /// otherwise the failure is just logged.
    /// </summary>
    private void InitCallback()
    {
        if (Facebook.Unity.FB.IsInitialized)
        {
            // Signal an app activation App Event
            Facebook.Unity.FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }
    /// <summary>
    /// The SDK calls this when it shows or hides its own UI over the game; a timeScale of 0 stops
    /// time-based updates until the game is shown again.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }


    /// <summary>
    /// Holds only the latest Login callback: a second Login before the first answer replaces it,
    /// and AuthCallback clears it after one invocation.
    /// </summary>
    private Action<string, DateTime> OnLoginComplete;

    /// <summary>
    /// Copies the requested read permissions into a list and asks the SDK to log in; the result
    /// arrives in AuthCallback.
    /// </summary>
    public void Login(Action<string, DateTime> onCompleteAction, params string[] permission)
    {
        OnLoginComplete = onCompleteAction;
        List<string> list = new List<string>();
        foreach (string item in permission)
        {
            list.Add(item.ToString());
        }

        Facebook.Unity.FB.LogInWithReadPermissions(list, AuthCallback);
    }

    private void AuthCallback(Facebook.Unity.ILoginResult result)
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;

            OnLoginComplete?.Invoke(aToken.TokenString, aToken.ExpirationTime);
        }
        else
        {
            // A failed or cancelled login reports an empty token with the current local time as
            // expiry, so callers should test the token for emptiness.
            OnLoginComplete?.Invoke(string.Empty, DateTime.Now);
        }
        OnLoginComplete = null;
    }

    public void CheckValidToken(string token, Action<bool> result)
    {
        // With a null result no request is made.
        if (result == null) return;
        StartCoroutine(CheckValidTokenWWW(token, result));
    }

    public void ShareOnFacebook(string title, string desc, string contentLink, Action callBack = null)
    {
        string titleText = title;

        // contentLink must be an absolute URI, or the Uri constructor throws before anything is
        // shared. The reply shows a success or error message box, then callBack runs in either
        // case.
        Facebook.Unity.FB.ShareLink(new Uri(contentLink), titleText, desc, null, (Facebook.Unity.IShareResult result) =>
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_FISH_SHARE_SUCCESS"));
            }
            else
            {
                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_GUI_FISH_SHARE_ERROR"));
            }

            callBack?.Invoke();
        });
    }

    IEnumerator TakeScreenshot(string textToPost)
    {
        // Waiting for the end of the frame lets rendering finish, so ReadPixels captures the
        // complete screen.
        yield return new WaitForEndOfFrame();

        // Create a texture the size of the screen, RGB24 format
        int width = Screen.width;
        int height = Screen.height;
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        byte[] screenshot = tex.EncodeToPNG();

        var wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", screenshot, "InteractiveConsole.png");
        wwwForm.AddField("message", textToPost);

        // Posts the PNG and message as a photo on the user's account; only errors are reported, by
        // showing the raw response.
        Facebook.Unity.FB.API("me/photos", Facebook.Unity.HttpMethod.POST,
            delegate (Facebook.Unity.IGraphResult response)
            {
                if (!string.IsNullOrEmpty(response.Error))
                {
                    BCViewHelper.Api.ShowMessageBox(response.RawResult);
                }
            }, wwwForm);
    }


    #region Avatar Handle

    /// <summary>
    /// Get Avatar By id
    /// </summary>
    public void GetAvatar(string fbId, Action<Sprite> result)
    {
        // result is invoked directly and so must not be null; an empty id answers null at once.
        if (string.IsNullOrEmpty(fbId))
        {
            result.Invoke(null);
            return;
        }
        if (Avatar.ContainsKey(fbId))
        {
            result.Invoke(Avatar[fbId]);
        }
        else
        {
            string dir = BundleUtils.GetCachePath() + "/avatar/";
            string localPath = dir + fbId + ".jpg";

            long fileTime = GetTimeFile(fbId);
            long currTime = GetCurrentTime();
            // Stored times are whole days since the Unix epoch, so a file saved on day 19000 is
            // reused on days 19000 and 19001 and downloaded again from day 19002. With no stored
            // time, the default "0" is parsed, which forces a download.
            if (System.IO.File.Exists(localPath) && currTime - fileTime <= 1) //one day
            {
                Texture2D localTexture = LoadTextureFromPath(localPath);
                if (localTexture != null)
                {
                    Sprite sp = Sprite.Create(localTexture, new Rect(0, 0, localTexture.width, localTexture.height), new Vector2(0.5f, 0.5f));
                    result.Invoke(sp);
                    Avatar.Add(fbId, sp);
                    return;
                }
            }

            string url = "https://graph.facebook.com/" + fbId + "/picture?type=large";
            StartCoroutine(GetAvatarFromUrl(fbId, url, result));
        }
    }

    public Texture2D LoadTextureFromPath(string filePath)
    {
        Texture2D texture = null;
        if (System.IO.File.Exists(filePath))
        {
            // Files are stored encrypted, so their bytes are decrypted before LoadImage decodes
            // them into the placeholder 2x2 texture.
            byte[] fileData = BundleUtils.DecryptFile(System.IO.File.ReadAllBytes(filePath));
            texture = new Texture2D(2, 2);
            texture.LoadImage(fileData); //..this will auto-resize the texture dimensions.
        }
        return texture;
    }
    private IEnumerator GetAvatarFromUrl(string fbId, string url, Action<Sprite> callBack)
    {
        WWW www = new WWW(url);
        yield return www;

        // A network error or a missing texture answers null and caches nothing.
        if (www.error != null || www.texture == null)
        {
            callBack?.Invoke(null);
            yield break;
        }

        Sprite sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = fbId;
        callBack?.Invoke(sprite);

        // Two overlapping downloads for the same id can both arrive here, so this check keeps Add
        // from failing on a duplicate key.
        if (!Avatar.ContainsKey(fbId))
        {
            Avatar.Add(fbId, sprite);
        }

        string dir = BundleUtils.GetCachePath() + "/avatar/";
        if (!System.IO.File.Exists(dir))
            System.IO.Directory.CreateDirectory(dir);

        // The day stamp is saved before the file is written. The file holds PNG bytes passed
        // through EncryptFile, which matches the decryption in LoadTextureFromPath, even though
        // the file is named .jpg.
        SaveTimeFile(fbId);
        string localPath = dir + fbId + ".jpg";
        BundleUtils.WriteFile(BundleUtils.EncryptFile(sprite.texture.EncodeToPNG()), localPath, true);
    }

    private IEnumerator CheckValidTokenWWW(string token, Action<bool> result)
    {
        // The token counts as valid exactly when the Graph API's JSON reply has no "error" key.
        string url = "https://graph.facebook.com/app?access_token=" + token;
        WWW www = new WWW(url);
        yield return www;

        string data = www.text;
        Dictionary<string, object> dict = Utils.JsonToDictionary(data);
        if (dict.ContainsKey("error"))
        {
            result(false);
        }
        else
        {
            result(true);
        }
    }


    /// <summary>
    /// Session copy of the per-id save days that are also stored in PlayerPrefs under "fb_avatar_"
    /// plus the id.
    /// </summary>
    private Dictionary<string, long> _fileTimeManager = new Dictionary<string, long>();
    private long GetTimeFile(string fbId)
    {
        if (_fileTimeManager.ContainsKey(fbId))
        {
            return _fileTimeManager[fbId];
        }
        else
        {
            return Utils.ToLong(PlayerPrefs.GetString($"fb_avatar_{fbId}", "0"), 0);
        }
    }
    private void SaveTimeFile(string fbId)
    {
        // Only the first save of an id in a session records a day; later saves keep that value
        // both in memory and in PlayerPrefs.
        if (_fileTimeManager.ContainsKey(fbId))
        {
            return;
        }

        long curTime = GetCurrentTime();
        _fileTimeManager.Add(fbId, curTime);
        PlayerPrefs.SetString($"fb_avatar_{fbId}", $"{curTime}");
        PlayerPrefs.Save();
    }

    private long GetCurrentTime()
    {
        // Truncates the time elapsed since the Unix epoch to whole days, so all times within one
        // UTC day compare equal.
        return (long)(DateTime.UtcNow - (new DateTime(1970, 1, 1))).TotalDays;
    }
    #endregion
}
