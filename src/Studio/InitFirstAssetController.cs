/*
 * A singleton that builds, once, a file URL for the "asset2d" folder inside the bundle cache,
 * creating that folder along the way.
 */
using System;
using System.IO;

namespace Studio
{
    public class InitFirstAssetController
    {
        static InitFirstAssetController _api;
        public static InitFirstAssetController Api
        {
            get
            {
                if (_api == null)
                {
                    _api = new InitFirstAssetController();
                }
                return _api;
            }
        }

        string _localUrlAsset2D;

        // file URL of the local 2D asset folder; empty when the device storage cannot be used
        public string LocalUrlAsset2D
        {
            get
            {
                // An empty value counts as unset, so the next read after a failure tries again.
                if (string.IsNullOrEmpty(_localUrlAsset2D))
                {
                    try
                    {
                        string dir = Path.Combine(BundleUtils.GetCachePath(), "asset2d");
                        Directory.CreateDirectory(dir);
                        // The trailing separator makes the URI denote a folder, so relative names
                        // resolve inside it.
                        _localUrlAsset2D = new Uri(dir + Path.DirectorySeparatorChar).AbsoluteUri;
                    }
                    catch (Exception e)
                    {
                        // Any error while creating the folder or the URI is logged, and the
                        // property returns an empty string instead of throwing.
                        DebugX.LogError("InitFirstAssetController: " + e.Message);
                        _localUrlAsset2D = string.Empty;
                    }
                }
                return _localUrlAsset2D;
            }
        }
    }
}
