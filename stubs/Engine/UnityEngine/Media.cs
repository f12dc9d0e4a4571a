// Stand-in for Unity's engine API: rendering, audio and animation as inert state (Camera, Canvas*, Animator, Animation, AudioSource, Sprite, Texture2D, Material, Font, ParticleSystem, TextGenerator).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Rendering, audio and animation types here keep their settings as plain values and do no
    /// drawing, sound or animation. Playing states are only compared against Time.time, and Camera
    /// maps screen to world with one fixed orthographic formula.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Camera : Behaviour
    {
        internal static Camera cached;
        float? aspectOverride;

        // The enabled camera tagged MainCamera; one is made on demand (at z = -10) when the scene has none.
        public static Camera main
        {
            get
            {
                if (cached != null && cached.isActiveAndEnabled && cached.CompareTag("MainCamera")) return cached;
                cached = Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.CompareTag("MainCamera"));
                // Unity returns null when no enabled camera is tagged MainCamera; this stub
                // creates one instead, so later lookups find it.
                if (cached == null)
                {
                    var go = new GameObject("Main Camera") { tag = "MainCamera" };
                    go.transform.position = new Vector3(0, 0, -10);
                    cached = go.AddComponent<Camera>();
                }
                return cached;
            }
        }

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = Color.black;
        public float aspect { get => aspectOverride ?? (float)Screen.width / Screen.height; set => aspectOverride = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public void ResetAspect() => aspectOverride = null;

        // Orthographic mapping: the screen centre is the camera position, the screen height spans 2 * orthographicSize.
        float UnitsPerPixel => 2f * orthographicSize / Screen.height;
        /// <summary>
        /// The mapping always uses the orthographic formula and ignores camera rotation, even when
        /// orthographic is false, whereas Unity projects through the perspective frustum for a
        /// perspective camera; with the default 1280x720 screen and size 5, k is 10/720, so pixel
        /// (640, 360) maps to the camera's own x and y.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position; var k = UnitsPerPixel;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * k, c.y + (p.y - Screen.height / 2f) * k, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var c = transform.position; var k = UnitsPerPixel;
            return new Vector3((w.x - c.x) / k + Screen.width / 2f, (w.y - c.y) / k + Screen.height / 2f, w.z - c.z);
        }
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), transform.forward);
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class CanvasRenderer : Component
    {
        float alpha = 1f;
        public void SetAlpha(float a) => alpha = a;
        public float GetAlpha() => alpha;
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public string playingState { get; private set; }
        /// <summary>
        /// Only records the state name; layer and normalizedTime are ignored and no state machine
        /// runs, so unlike Unity nothing changes state or consumes triggers.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => playingState = stateName;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters.Remove(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        internal override void OnCloned() => parameters = new Dictionary<string, object>(parameters);
    }

    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
    }

    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        public float length { get; set; } = 1f;
        public bool legacy { get; set; } = true;
        public AnimationEvent[] events => eventList.ToArray();
        public void AddEvent(AnimationEvent evt) => eventList.Add(evt);
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length => clip.length;
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
    }

    // Inert playback: a state "plays" for (length - time) / |speed| seconds of game time; clip events are not fired.
    public class Animation : Behaviour, IEnumerable
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;
        float playEnd;
        public float defaultLength = 1f;
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;

        public AnimationState this[string name]
        {
            get
            {
                // Unity's indexer returns null for an unknown name; here any name gets a state,
                // backed by the component's clip when the names match or else by a new clip of
                // defaultLength seconds.
                if (!states.TryGetValue(name, out var s))
                    states[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : new AnimationClip { name = name, length = defaultLength } };
                return s;
            }
        }
        public bool isPlaying => playing != null && IsPlaying(playing);
        public bool IsPlaying(string name) => playing == name && Time.time < playEnd;
        public bool Play() => Play(clip != null ? clip.name : states.Count > 0 ? new List<string>(states.Keys)[0] : "Default");
        public bool Play(string name)
        {
            var s = this[name];
            playing = name;
            s.enabled = true;
            playEnd = Time.time + Mathf.Max(0f, s.length - s.time) / Mathf.Max(Mathf.Abs(s.speed), 1e-4f);
            // Always returns true, whereas Unity returns false when no clip of that name exists.
            return true;
        }
        public void Stop() { playing = null; foreach (var s in states.Values) s.enabled = false; }
        public void Stop(string name) { if (playing == name) playing = null; }
        public IEnumerator GetEnumerator() => new List<AnimationState>(states.Values).GetEnumerator();
        internal override void OnCloned()
        {
            var old = states;
            states = new Dictionary<string, AnimationState>();
            foreach (var kv in old) states[kv.Key] = new AnimationState { name = kv.Value.name, clip = kv.Value.clip, speed = kv.Value.speed, time = kv.Value.time };
        }
    }

    public class AudioClip : Object { public float length { get; set; } = 1f; }

    public class AudioSource : Behaviour
    {
        bool playing;
        float playEnd;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioClip lastOneShot { get; private set; }
        public bool isPlaying => playing && (loop || Time.time < playEnd);
        /// <summary>
        /// The end time ignores pitch, unlike Unity where pitch changes playback speed, and
        /// Pause/UnPause do not shift it.
        /// </summary>
        public void Play() { playing = true; playEnd = Time.time + (clip != null ? clip.length : 0f); }
        public void Stop() => playing = false;
        public void Pause() => playing = false;
        public void UnPause() => playing = true;
        /// <summary>
        /// Only remembers the clip; volumeScale is ignored and no sound plays.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
        public void PlayOneShot(AudioClip clip, float volumeScale) => lastOneShot = clip;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }

    public class Texture2D : Texture
    {
        byte[] data;
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        // Keeps the bytes; a PNG's size is read from its header.
        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            // Non-empty bytes that are not a PNG still return true and keep the old size, whereas
            // Unity returns false for data it cannot decode.
            if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return bytes != null && bytes.Length > 0;
            width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
            height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
            return true;
        }
        /// <summary>
        /// Returns the bytes last given to LoadImage rather than encoding pixels as Unity does;
        /// ReadPixels and Apply below change nothing.
        /// </summary>
        public byte[] EncodeToPNG() => data ?? new byte[0];
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        Texture2D tex;
        public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);
        public Vector2 pivot { get; private set; } = new Vector2(50, 50);
        public Texture2D texture => tex ??= new Texture2D((int)rect.width, (int)rect.height);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { tex = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), name = texture != null ? texture.name : "" };
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Font : Object { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Play(bool withChildren) => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Stop(bool withChildren) => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void Clear() { }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float lineSpacing, scaleFactor;
        public Vector2 generationExtents;
    }

    // Rough metrics: a character is half the font size wide, a line 1.2 font sizes high, wrapped at the extents' width.
    public class TextGenerator
    {
        public float GetPreferredWidth(string str, TextGenerationSettings s) => (str ?? "").Length * s.fontSize * 0.5f;
        public float GetPreferredHeight(string str, TextGenerationSettings s)
        {
            float perLine = s.generationExtents.x > 0 ? Mathf.Max(1f, Mathf.Floor(s.generationExtents.x / (s.fontSize * 0.5f))) : float.MaxValue;
            int lines = 0;
            foreach (var l in (str ?? "").Split('\n')) lines += Math.Max(1, (int)Math.Ceiling(l.Length / perLine));
            return lines * s.fontSize * 1.2f * (s.lineSpacing > 0 ? s.lineSpacing : 1f);
        }
    }
}
