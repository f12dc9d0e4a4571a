// Stand-in for Unity's engine API: Debug, Application, Screen, Input (driven by the console), SystemInfo, QualitySettings, inspector attributes and small enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Logging, application, screen, quality, device and input types return fixed or settable
    /// static values instead of querying a device. Errors, opened URLs and quit requests are
    /// collected in lists and flags, and Input turns pointer and key requests made between frames
    /// into per-frame states when NextFrame runs.
    /// </summary>
    public interface ILogger { bool logEnabled { get; set; } }
    sealed class DebugLogger : ILogger { public bool logEnabled { get; set; } = true; }

    public static class Debug
    {
        public static bool Verbose;
        public static readonly List<string> Errors = new List<string>();
        public static ILogger unityLogger { get; } = new DebugLogger();
        public static bool isDebugBuild => false;

        static void Write(string level, object message)
        {
            // Messages print to standard error only when Verbose is set, whereas Unity always
            // logs; errors are also kept in Errors.
            if (Verbose && unityLogger.logEnabled) Console.Error.WriteLine("[" + level + "] " + message);
        }
        internal static void RecordError(string text)
        {
            lock (Errors) Errors.Add(text);
            Write("error", text);
        }

        public static void Log(object message) => Write("log", message);
        public static void Log(object message, Object context) => Write("log", message);
        public static void LogFormat(string format, params object[] args) => Write("log", string.Format(format, args));
        public static void LogWarning(object message) => Write("warning", message);
        public static void LogWarning(object message, Object context) => Write("warning", message);
        public static void LogWarningFormat(string format, params object[] args) => Write("warning", string.Format(format, args));
        public static void LogError(object message) => RecordError(message?.ToString());
        public static void LogError(object message, Object context) => RecordError(message?.ToString());
        public static void LogErrorFormat(string format, params object[] args) => RecordError(string.Format(format, args));
        public static void LogException(Exception exception) => RecordError(exception.ToString());
        public static void LogException(Exception exception, Object context) => RecordError(exception.ToString());
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Russian = 30, Spanish = 34, Thai = 36, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public static class Application
    {
        static string Data(string sub)
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
            var p = Path.Combine(root, "BCGame", sub);
            Directory.CreateDirectory(p);
            return p;
        }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string version { get; set; } = "1.0.0";
        public static string identifier => "com.studio.bc";
        public static string productName => "BC";
        public static string unityVersion => "2018.4.0f1";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string persistentDataPath => Data("persistent");
        public static string temporaryCachePath => Data("cache");
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static readonly List<string> OpenedURLs = new List<string>();
        public static bool QuitRequested { get; private set; }

        /// <summary>
        /// Records the URL instead of opening it, and Quit only sets QuitRequested, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) => OpenedURLs.Add(url);
        public static void Quit() => QuitRequested = true;
        public static void CancelQuit() => QuitRequested = false;
        internal static void ResetState() { QuitRequested = false; OpenedURLs.Clear(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi => 160f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; } = true;
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class QualitySettings
    {
        static int level = 2;
        public static int vSyncCount { get; set; }
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                const string key = "__standin_deviceUniqueIdentifier";
                // Unity derives this identifier from the device; here a random value is made once
                // and kept in PlayerPrefs.
                if (!PlayerPrefs.HasKey(key)) { PlayerPrefs.SetString(key, Guid.NewGuid().ToString("N")); PlayerPrefs.Save(); }
                return PlayerPrefs.GetString(key);
            }
        }
        public static string deviceModel => "StandIn Device";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int systemMemorySize => 4096;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Mouse0 = 323, Mouse1, Mouse2
    }

    // Pointer and keys come from the console (EngineConsole tap/hold/key) through the stand-in-only SetPointer/PressKey.
    public static class Input
    {
        static Vector2 pos, lastPos;
        static bool requested, held, down, up;
        static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();

        public static void SetPointer(Vector2 position, bool pressed) { pos = position; requested = pressed; }
        public static void PressKey(KeyCode key) => nextKeys.Add(key);

        internal static void NextFrame()
        {
            // Keys pressed between frames count only for the next frame, and GetKeyUp reports only
            // Mouse0, whereas Unity tracks keyboard keys until release.
            down = requested && !held; up = !requested && held; held = requested;
            keys = nextKeys; nextKeys = new HashSet<KeyCode>();
            if (!down) lastPos = pos;
        }
        internal static void ResetState() { pos = lastPos = Vector2.zero; requested = held = down = up = false; nextKeys.Clear(); keys.Clear(); }

        public static Vector3 mousePosition => pos;
        /// <summary>
        /// Only button 0 is modelled; other buttons always return false.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) || key == KeyCode.Mouse0 && down;
        public static bool GetKey(KeyCode key) => keys.Contains(key) || key == KeyCode.Mouse0 && held;
        public static bool GetKeyUp(KeyCode key) => key == KeyCode.Mouse0 && up;
        public static bool anyKeyDown => keys.Count > 0 || down;
        public static bool touchSupported => false;
        public static int touchCount => held || up ? 1 : 0;
        public static Touch GetTouch(int index) => new Touch
        {
            fingerId = 0, position = pos, deltaPosition = pos - lastPos, tapCount = 1,
            phase = down ? TouchPhase.Began : up ? TouchPhase.Ended : pos == lastPos ? TouchPhase.Stationary : TouchPhase.Moved
        };
        public static Touch[] touches => touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) };
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These inspector attributes discard their arguments, while Unity's Header and Range keep them
    /// as fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
