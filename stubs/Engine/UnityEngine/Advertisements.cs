// Stand-in for Unity's engine API: UnityEngine.Advertisements (Unity Ads): ready after an Initialize in test mode (test videos), never
// otherwise; a video shown while ready is watched to the end (Finished).
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        static bool ready;
        public static bool isInitialized { get; private set; }
        public static bool isSupported => true;
        public static bool isShowing => false;

        internal static void ResetState() { ready = false; isInitialized = false; }

        public static void Initialize(string gameId) => isInitialized = true;
        public static void Initialize(string gameId, bool testMode) { isInitialized = true; ready = testMode; }
        public static bool IsReady() => ready;
        public static bool IsReady(string placementId) => ready;
        public static void Show() => Show(null, null);
        public static void Show(string placementId) => Show(placementId, null);
        public static void Show(ShowOptions showOptions) => Show(null, showOptions);
        public static void Show(string placementId, ShowOptions showOptions) => showOptions?.resultCallback?.Invoke(ready ? ShowResult.Finished : ShowResult.Failed);
    }
}
