/*
 * Lazily creates one BCFeatureClient SmartFox client on its own persistent GameObject, and every
 * later Api call returns that same shared instance.
 */
using UnityEngine;

namespace Studio.BC
{
    public class BCFeatureClient : SmartfoxServerClient
    {
        private static BCFeatureClient _api;
        public static BCFeatureClient Api
        {
            get
            {
                if (_api == null)
                {
                    GameObject obj = new GameObject("_BCFeatureClient");
                    _api = obj.AddComponent(typeof(BCFeatureClient)) as BCFeatureClient;
                    DontDestroyOnLoad(_api);
                }
                return _api;
            }
        }
    }
}
