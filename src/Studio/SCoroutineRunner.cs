/*
 * Creates the runner lazily on first access as a GameObject kept across scene loads, so coroutines
 * started on it are not stopped by a scene change.
 */
using UnityEngine;

namespace Studio
{
    // hidden object that runs the framework's coroutines (Loader, TimeCounter)
    internal class SCoroutineRunner : MonoBehaviour
    {
        static SCoroutineRunner _api;
        internal static SCoroutineRunner Api
        {
            get
            {
                // Unity's null check is also true once the object was destroyed, so a new runner
                // is made then.
                if (_api == null)
                {
                    GameObject go = new GameObject("_SCoroutineRunner");
                    _api = go.AddComponent<SCoroutineRunner>();
                    DontDestroyOnLoad(go);
                }
                return _api;
            }
        }
    }
}
