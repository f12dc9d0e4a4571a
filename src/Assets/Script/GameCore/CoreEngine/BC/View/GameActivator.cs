/*
 * Boots the game from a Unity scene: one frame after Start it copies the inspector settings into
 * the shared BCConfig, BCResource and BaseLoader2 singletons, then posts a request for the service
 * config. The response is decrypted when marked encrypted, checked for an error code or a redirect
 * URL, parsed into BCConfig.Api.ServiceConfigData, and screened for maintenance or forced update.
 * Only then does InitResource check and update asset bundles, load the UI atlas, run BCLoading,
 * unload unused assets and hand control to BCGameController. Most failures show a message box
 * whose button retries, quits or opens the update link.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Beebyte.Obfuscator;
using UnityEngine.SceneManagement;
using Studio.BC;
using UnityEngine.UI;
using Studio;

namespace Studio.BC
{
    public class GameActivator : MonoBehaviour
    {
        /// <summary>
        /// Sent as the gameVersion query value, stored as BCConfig.Api.M_VersionCode, and appended
        /// to the version label and config error messages.
        /// </summary>
        public string ServiceConfigVersion = "1.0.0";
        public string VersionName = "1.0.0";
        /// <summary>
        /// GetServiceConfigRootLink picks this or the release link by ConfigUrlType;
        /// SetServiceConfigURL overwrites both when the server redirects.
        /// </summary>
        public string ServiceConfigLink = "http://192.168.5.178:8010/mobile/api";
        public string ServiceConfigLink_Release = "http://api.game-service.example/mobile/api";

        public DownloadStatusView DownloadStatus;
        public RefPrefabManageUI AtlasPrefferrence;
        //	Download Progress Status
        public Slider ProgressSlider;
        public Text ProgressText;
        public Text ProgressStatus;
        public Text VersionText;

        public Transform CanvasTranform;
        /// <summary>
        /// Online selects the release link and the plain "v." label; any other value uses
        /// ServiceConfigLink and a "Beta v." label.
        /// </summary>
        public EnumConfigType ConfigUrlType = EnumConfigType.Local;

        /// <summary>
        /// Local skips bundle download and uses BCResource.Api.InitLocal; Internal also sets
        /// BaseLoader2.IsInternalResource; any other value downloads bundles without that flag.
        /// </summary>
        public EnumResourceType Resource = EnumResourceType.Internal;
        public bool IsSocketDebug = false;
        public bool IsUnityLog;
        public bool HasStreamingAsset = true;

        [Header("Server Settings")]
        public bool IsBuildServerQC;

        [Space(5)][Header("Login Local Settings")]
        public bool IsShowSignUp;
        public bool IsShowIap;
        public bool IsShowLoginFacebook;
        public bool IsShowQuickPlay;
        public bool IsReview;
        public bool IsPreloadPrefabs;

        public bool IsFixScreenSize;
        [Space(5)][Header("AssetBundle Settings")]
        public bool EncryptAssetBundleName;
        [Space(5)]
        bool _isInitResourceCompleted = false;
        /// <summary>
        /// Counts consecutive config failures for the status text and resets to 0 when a response
        /// arrives.
        /// </summary>
        int _retry;
        #region Start

        void Start()
        {
            StartCoroutine(StartShowRalnonoPlashScreen());
        }
        #endregion
        #region Game Logic
        [SkipRename]
        IEnumerator StartShowRalnonoPlashScreen()
        {
            // Defers InitGame to the frame after Start.
            yield return null;
			InitGame ();
        }

        void InitGame()
        {
            Debug.unityLogger.logEnabled = IsUnityLog;
            Application.runInBackground = true;
            Application.targetFrameRate = 60;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Debug.unityLogger.logEnabled = IsUnityLog;

            BCConfig.Api.Clear();
            BCConfig.Api.ServiceConfig = ConfigUrlType;
            BCCache.Api.Init();
            BCConfig.Api.IsBuildServerQC = IsBuildServerQC;
            BCConfig.Api.ServiceConfigURL = ServiceConfigLink;
            BCConfig.Api.ServiceConfigURL_Release = ServiceConfigLink_Release;

            BCConfig.Api.IsShowLoginFacebook = IsShowLoginFacebook;
            BCConfig.Api.IsShowSignUp = IsShowSignUp;
            BCConfig.Api.IsShowIap = IsShowIap;
            BCConfig.Api.IsShowQuickPlay = IsShowQuickPlay;

            BCConfig.Api.IsReview = IsReview;
            BCConfig.Api.IsPreloadPrefabs = IsPreloadPrefabs;
            BCConfig.Api.isFixScreenSize = IsFixScreenSize;

            // In review mode only the gem store is hidden; gold purchases stay visible in both
            // branches.
            if (BCConfig.Api.IsReview)
            {
                BCConfig.Api.IsShowGemIAP = false;
                BCConfig.Api.IsShowGoldIAP = true;
            }
            else
            {
                BCConfig.Api.IsShowGemIAP = true;
                BCConfig.Api.IsShowGoldIAP = true;
            }

            // AtlasPrefferrence must be assigned in the inspector, since its gameObject is read
            // here before any config request.
            BCResource.Api.RefManageUI = AtlasPrefferrence.gameObject;
            BCResource.Api.IsLocalResource = (Resource == EnumResourceType.Local);

            BaseLoader2.IsInternalResource = (Resource == EnumResourceType.Internal);
            BaseLoader2.HasStreamingAsset = HasStreamingAsset;
            BaseLoader2.EncryptFileName = EncryptAssetBundleName;

            // With VersionName "1.0.0" and ServiceConfigVersion "1.0.0" the label reads
            // "v.1.0.0.1.0.0" when Online, otherwise "Beta v.1.0.0.1.0.0".
            if (ConfigUrlType == EnumConfigType.Online)
            {
                VersionText.text = "v." + VersionName + "." + ServiceConfigVersion;
            }
            else
            {
                VersionText.text = "Beta v." + VersionName + "." + ServiceConfigVersion;
            }

            // An empty local asset path stops startup here: the message box button quits, and the
            // return keeps the config request from ever being sent.
            if (string.IsNullOrEmpty(InitFirstAssetController.Api.LocalUrlAsset2D))
            {
                BCViewHelper.ShowMessageBoxStatic("Thiết bị gặp sự cố lưu trữ dữ liệu. Vui lòng restart lại thiết bị.", this.transform, delegate ()
                {
                    Application.Quit();
                });
                return;
            }

            LoadServiceConfig();
        }

        void LoadServiceConfig()
        {
            // The first attempt adds nothing; with _retry at 2 the status ends in "retry[2]".
            DownloadStatus.SetDownloadStatus("Tải config từ máy chủ " + (_retry > 0 ? "retry[" + _retry + "]" : string.Empty));
            _isInitResourceCompleted = false;
            string gameOS = Utils.GetGameOS();
            string url = GetServiceConfigRootLink();
            bool isEmulator = false;

            BCConfig.Api.M_VersionCode = ServiceConfigVersion;

            // Builds the query, e.g. root?gameVersion=1.0.0&gameOS=...&emulator=0&language=...,
            // with the GenerateFakeVersionForWeb segment appended after a final "&".
            url = url
                + "?gameVersion=" + ServiceConfigVersion
                + "&gameOS=" + gameOS
                + "&emulator=" + (isEmulator ? 1 : 0)
                + "&language=" + LanguageManager.api.GetLocale()
                + "&" + Utils.GenerateFakeVersionForWeb();

            DebugX.Log("url:" + url);

            // On error the request is re-sent at once through the same method; the counter only
            // changes the status text.
            Studio.Resource2D.Loader.Post(url)
                .OnComplete(delegate (string content, Studio.Resource2D.LoaderItem li)
                {
                    _retry = 0;
                    ParseServiceConfig(content);
                })
                .OnError(delegate (object error, Studio.Resource2D.LoaderItem li)
                {

                    _retry++;
                    LoadServiceConfig();
                });

        }

        void ParseServiceConfig(string content)
        {
            // Whether the response was encrypted is kept and later stored as isEncryptWebMessage,
            // so later web messages follow the same mode.
            bool decryptMessage = content.HasEncrypt();
            if (decryptMessage)
            {
                content = content.Decrypt();
            }
            DebugX.Log("ServiceContent:: " + content);

            string strMsgBox = "Lỗi config";
            // An empty body shows the message with suffix " 1" and the version; its button
            // re-requests the config.
            if (string.IsNullOrEmpty(content))
            {
                DebugX.LogError(this + ":ParseServiceConfig content is null !");

                string strMessage = strMsgBox + " 1";
                strMessage += " (version:" + ServiceConfigVersion + ")";

                BCViewHelper.ShowMessageBoxStatic(strMessage, this.transform, delegate ()
                {

                    _retry++;
                    LoadServiceConfig();

                });
                return;
            }

            Dictionary<string, object> json = Utils.JsonToDictionary(content);

            // Only code 1 is treated as a server error (suffix " 2"); other codes or a missing key
            // fall through to parsing.
            if (json.ContainsKey("code"))
            {
                int code = Utils.Get<int>(json, "code");
                if (code == 1)
                {
                    string strMessage = strMsgBox + " 2";
                    strMessage += " (version:" + ServiceConfigVersion + ")";

                    BCViewHelper.ShowMessageBoxStatic(strMessage, this.transform, delegate ()
                    {
                        _retry++;
                        LoadServiceConfig();

                    });
                    return;
                }
            }

            // A redirect is followed only when it differs from the current root link, so a server
            // echoing the same URL continues to parsing instead of looping.
            if (json.ContainsKey("service_config_url"))
            {
                string service_config_url = Utils.Get<string>(json, "service_config_url");
                if (service_config_url != GetServiceConfigRootLink())
                {
                    SetServiceConfigURL(service_config_url);
                    LoadServiceConfig();
                    return;
                }
            }

            // Must be set before CanPlayGame, which reads maintenance and update flags from it.
            BCConfig.Api.ServiceConfigData = new ServiceConfigData().Parse(json);
 
            BCConfig.Api.isEncryptWebMessage = decryptMessage;

            // When play is blocked, the message box is already showing and no resource loading
            // starts.
            if (!CanPlayGame())
            {
                return;
            }

            StartCoroutine(InitResource());

        }
        #endregion
        #region Coroutine

        [SkipRename]
        IEnumerator InitResource()
        {
            DebugX.LogError("Init assetbundle resource..........");
            // The completion flag stays false when the atlas fails to load, so this stops here and
            // ShowDownloadFail's button restarts the whole coroutine.
            yield return StartCoroutine(InitAssetBundle(false));
            if (!_isInitResourceCompleted)
            {
                yield break;
            }
            DebugX.LogError("enter game..........");

            //After Init resource completed enter game
            BCLoading loadingController = this.gameObject.AddComponent<BCLoading>();
            DownloadStatus.SetDownloadStatus(BCConfig.Api.GetFirstLocalize("ID_GUI_EXCUTING_DATA"));
            DownloadStatus.SetDownloadProgress(0f);
            yield return StartCoroutine(loadingController.LoadResources(delegate (float process)
            {
                DownloadStatus.SetDownloadProgress(process);
            }));

            // Unused assets are unloaded and garbage collected after loading, before the game
            // controller takes over.
            AsyncOperation unloadResource = Resources.UnloadUnusedAssets();
            yield return unloadResource;
            System.GC.Collect();

            BCGameController.Api.Init();
        }

        [SkipRename]
        IEnumerator InitAssetBundle(bool hasInitFirstAssetBundle)
        {
            // Runs on every pass, including retries from ShowDownloadFail.
            FirebaseDynamicLinks.Api.Init();
            if (Resource != EnumResourceType.Local)
            {
                float ts0 = Time.realtimeSinceStartup;
                ServiceConfigData _serviceConfig = BCConfig.Api.ServiceConfigData;

                bool _hasChange = false;
                // checked new assetbundle in server
                yield return StartCoroutine(
                    BCResource.Api.Init(
                        _serviceConfig.AssetBundleUrl
                    , delegate (bool change)
                    {
                        _hasChange = change;

                    }, delegate (string error, string errorStr)
                    {

                        DownloadStatus.SetErrorStatus(errorStr);
                    }));

                // InitResource passes false, so the update step always runs there; progress is
                // childLoaded / child, e.g. 3 of 12 gives 0.25.
                if (!hasInitFirstAssetBundle)
                {
                    // update assetbundle resource
                    DownloadStatus.SetDownloadStatus(BCConfig.Api.GetFirstLocalize("ID_GUI_UPDATING_DATA"));
                    yield return StartCoroutine(BCResource.Api.UpdateAssetBundle(_hasChange, delegate (string assetName, float childLoaded, float child)
                    {
                        DownloadStatus.SetDownloadProgress(childLoaded / child);
                    }, delegate (string assetName, string errorStr)
                    {
                        DownloadStatus.SetErrorStatus(assetName + " :: " + errorStr);
                    }));
                }

                DownloadStatus.SetDownloadStatus(BCConfig.Api.GetFirstLocalize("ID_GUI_INITING_DATA"));
                GameObject atlasPrefab = null;
                yield return StartCoroutine(BCResource.Api.LoadAtlas("AtlasUI", delegate (GameObject prefab)
                {
                    atlasPrefab = prefab;
                }));

                // Without an atlas the completion flag is never set, so InitResource stops after
                // this returns.
                if (atlasPrefab == null)
                {
                    ShowDownloadFail();
                    yield break;
                }

                // The instance is named "_AtlasUI", shared through BCResource and
                // AtlasPrefferrence, and kept across scene loads.
                GameObject atlasGo = GameObject.Instantiate(atlasPrefab);
                atlasGo.name = "_AtlasUI";
                atlasGo.transform.localPosition = Vector3.zero;
                atlasGo.transform.localScale = Vector3.one;
                BCResource.Api.AtlasUI = atlasGo;
                AtlasPrefferrence.objectReference = atlasGo;
                DontDestroyOnLoad(atlasGo);
            }
            else
            {
                // Local mode reuses the atlas already referenced in the inspector instead of
                // loading one.
                BCResource.Api.InitLocal();
                BCResource.Api.AtlasUI = AtlasPrefferrence.objectReference;
            }
            DownloadStatus.SetDownloadProgress(1f);
            _isInitResourceCompleted = true;
        }
        #endregion
        #region delegate
        void OnSpeedDownload(float speed)
        {
            DownloadStatus.SetSpeedDownload(speed);
        }

        public void SetServiceConfigURL(string url)
        {
            // Both links are overwritten so GetServiceConfigRootLink returns the new URL whichever
            // ConfigUrlType is set.
            ServiceConfigLink_Release = url;
            BCConfig.Api.ServiceConfigURL_Release = url;

            ServiceConfigLink = url;
            BCConfig.Api.ServiceConfigURL = url;

        }

        string GetServiceConfigRootLink()
        {
            string url = ServiceConfigLink;
            if (ConfigUrlType == EnumConfigType.Online)
            {
                url = ServiceConfigLink_Release;
            }
            return url;
        }

        /// <summary>
        /// checkx if we can play game.
        /// if in maintenance or forceUpdate then don't allow play game
        /// </summary>
        /// <returns><c>true</c>, if play game was caned, <c>false</c> otherwise.</returns>
        bool CanPlayGame()
        {
            // Maintenance is checked first; if both flags are set only the maintenance box
            // appears.
            if (ProcessServerMaintenance())
            {
                return false;
            }
            if (ProcessUpdateGame())
            {
                return false;
            }
            return true;

        }
        /// <summary>
        /// Processes the server maintenance.
        /// </summary>
        /// <returns><c>true</c>, if server maintenance was processed, <c>false</c> otherwise.</returns>
        bool ProcessServerMaintenance()
        {
            if (!BCConfig.Api.ServiceConfigData.IsMaintainServer)
            {
                return false;
            }

            string title = BCConfig.Api.ServiceConfigData.TitleMaintain;
            string content = BCConfig.Api.ServiceConfigData.MessageMaintain;
            string close = BCConfig.Api.ServiceConfigData.CloseText;

            // The maintenance box's button quits the application.
            BCViewHelper.ShowMessageBoxStatic(content, CanvasTranform, delegate ()
            {
                Application.Quit(); ;
            });

            return true;
        }

        /// <summary>
        /// Processes the update game.
        /// </summary>
        /// <returns><c>true</c>, if update game was processed, <c>false</c> otherwise.</returns>
        bool ProcessUpdateGame()
        {
            if (!BCConfig.Api.ServiceConfigData.forceUpdateGame)
            {
                return false;
            }

            string title = BCConfig.Api.ServiceConfigData.MessageBoxTitle;
            string content = BCConfig.Api.ServiceConfigData.forceUpdateGameMessage;
            string close = BCConfig.Api.ServiceConfigData.CloseText;

            // The update box's button opens the store link but does not quit, and loading never
            // starts.
            BCViewHelper.ShowMessageBoxStatic(content, CanvasTranform, delegate ()
            {
                Application.OpenURL(BCConfig.Api.ServiceConfigData.forceUpdateGameUrl);
            });

            return true;
        }

        void SetDownloadStatus(float sizeLoaded, float totalSize)
        {
            // Values are divided by 1024 twice, e.g. 5242880 and 10485760 show "5.00/10.00M".
            DownloadStatus.SetDownloadStatus("Tải dữ liệu từ máy chủ: " + (sizeLoaded / 1024f / 1024f).ToString("0.00") + "/" + (totalSize / 1024f / 1024f).ToString("0.00") + "M");
        }

        void SetExtractFileStatus(float fileExtracted, float files)
        {
            // Counts are truncated to whole numbers, e.g. 2.9 of 10 shows "2/10".
            DownloadStatus.SetExtractStatus("Giải nén: " + (int)fileExtracted + "/" + (int)files);
        }
        void ShowDownloadFail()
        {
            // The button clears the error status and restarts InitResource, which re-runs the
            // bundle check, update and atlas load.
            BCViewHelper.ShowMessageBoxStatic("Khởi tạo dữ liệu thất bại. Vui lòng tải lại dữ liệu!", this.transform, delegate ()
            {
                DownloadStatus.SetErrorStatus(String.Empty, true);
                StartCoroutine(InitResource());
            });
            return;

        }
        #endregion
    }
}
