/*
 * Serves what would be asset-bundle loads from Resources instead. Initialize joins the URL and
 * version into one key and reports a change when update checks are on and the key differs from the
 * one saved in PlayerPrefs. UpdateAssetBundle then clears the cache, saves the key and reports
 * full progress. LoadAssetBundle tries the bundle path without ".unity3d", then the asset name,
 * and can cache the result per bundle and asset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Studio
{
    // Asset-bundle loader; here every bundle asset is read from Resources under the bundle's path (or the asset name)
    public class BaseLoader2 : MonoBehaviour
    {
        const string VersionKey = "BaseLoader2.AssetBundleVersion";

        public static bool IsInternalResource;
        public static bool HasStreamingAsset;
        public static bool EncryptFileName;
        public static bool IsCheckUpdate;

        // keep loaded assets until ClearAssetBundleCache
        public bool IsCacheAsset;

        string _assetBundleUrl = string.Empty;
        string _version = string.Empty;
        readonly Dictionary<string, UnityEngine.Object> _assetCache = new Dictionary<string, UnityEngine.Object>();

        public IEnumerator Initialize(string assetBundleUrl, string version, Action<bool> onCompleteAction, Action<string, string> onErrorAction)
        {
            _assetBundleUrl = assetBundleUrl ?? string.Empty;
            // The URL is part of the key, so a new server URL counts as a change even at the same
            // version.
            _version = _assetBundleUrl + "|" + version;
            yield return null;
            // With IsCheckUpdate off there is never a change.
            bool hasChange = IsCheckUpdate && PlayerPrefs.GetString(VersionKey, string.Empty) != _version;
            if (onCompleteAction != null)
            {
                onCompleteAction(hasChange);
            }
        }

        public IEnumerator UpdateAssetBundle(bool hasChange, Action<string, float, float> onProgressAction, Action<string, string> onErrorAction)
        {
            if (hasChange)
            {
                ClearAssetBundleCache(true);
                // The key is saved only here, so Initialize keeps reporting a change until
                // UpdateAssetBundle runs with it.
                PlayerPrefs.SetString(VersionKey, _version);
            }
            yield return null;
            if (onProgressAction != null)
            {
                onProgressAction(_assetBundleUrl, 1f, 1f);
            }
        }

        public IEnumerator LoadAssetBundle<T>(string bundleName, string assetName, Action<T> onCompleteAction) where T : UnityEngine.Object
        {
            string key = bundleName + "|" + assetName;
            UnityEngine.Object asset;
            // A cached entry whose object Unity has destroyed compares equal to null and is loaded
            // again.
            if (!_assetCache.TryGetValue(key, out asset) || asset == null)
            {
                // Example: "ui/shop.unity3d" loads the Resources path "ui/shop".
                string path = bundleName.EndsWith(".unity3d") ? bundleName.Substring(0, bundleName.Length - ".unity3d".Length) : bundleName;
                ResourceRequest request = Resources.LoadAsync<T>(path);
                yield return request;
                asset = request.asset;
                if (asset == null)
                {
                    request = Resources.LoadAsync<T>(assetName);
                    yield return request;
                    asset = request.asset;
                }
                // Failed loads are never cached, so they are retried on the next call; in that
                // case the callback receives null.
                if (asset != null && IsCacheAsset)
                {
                    _assetCache[key] = asset;
                }
            }
            if (onCompleteAction != null)
            {
                onCompleteAction(asset as T);
            }
        }

        public void ClearAssetBundleCache(bool unloadAllLoadedObjects)
        {
            _assetCache.Clear();
            // Caching stays off after a clear until IsCacheAsset is set again.
            IsCacheAsset = false;
        }
    }
}
