/*
 * Provides a second server client: a lazily created singleton component on its own GameObject that
 * DontDestroyOnLoad keeps across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Studio.BC
{
    public class BCMasterService : SmartfoxServerClient
    {
        static BCMasterService _api;

        public static BCMasterService Api
        {
            get
            {
                if (_api == null)
                {
                    GameObject gameObject = new GameObject("_BCMasterService");
                    _api = gameObject.AddComponent<BCMasterService>();
                    DontDestroyOnLoad(gameObject);
                }

                return _api;
            }
        }
    }
}
