/*
 * Plays looping music on one AudioSource and short sounds on a growing pool of AudioSources on
 * this GameObject. Clips are loaded from Resources under SoundPath on first use and cached by
 * name. Volume and mute for music and sound live in PlayerPrefs, under keys made of the SetKey
 * prefix, the TypeSoundX value and "Volume" or "Mute". Each setter writes PlayerPrefs and then
 * ApplySettings pushes the values onto every existing source. PlaySound and PlayMusic call Init
 * themselves, so the music source exists before use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Sound
{
    public class SSoundManager : MonoBehaviour
    {
        public string SoundPath = "Sound/";

        /// <summary>
        /// Empty by default, so until SetKey runs the keys are only the type followed by "Volume"
        /// or "Mute".
        /// </summary>
        string _key = string.Empty;
        AudioSource _musicSource;
        readonly List<AudioSource> _soundSources = new List<AudioSource>();
        readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();

        public string CurrentMusic { get; private set; }
        public string LastSound { get; private set; }

        // PlayerPrefs keys of volume and mute start with this key
        public void SetKey(string key)
        {
            _key = key ?? string.Empty;
            ApplySettings();
        }

        public SSoundManager Init()
        {
            // The guard keeps repeated calls from adding a second music source.
            if (_musicSource == null)
            {
                _musicSource = gameObject.AddComponent<AudioSource>();
                _musicSource.playOnAwake = false;
                _musicSource.loop = true;
                ApplySettings();
            }
            return this;
        }

        public void AddAudioClip(AudioClip clip)
        {
            if (clip != null)
            {
                // Keyed by the clip's own name, so a later clip with the same name replaces it,
                // and GetClip then finds it without going to Resources.
                _clips[clip.name] = clip;
            }
        }

        public void PlaySound(string soundName)
        {
            Init();
            // Recorded even when sound is muted or the clip is missing.
            LastSound = soundName;
            if (IsSoundMute)
            {
                return;
            }
            AudioClip clip = GetClip(soundName);
            if (clip == null)
            {
                return;
            }
            // Reuses the first source that has finished. The pool grows only when all sources are
            // busy, and this class never removes them.
            AudioSource source = _soundSources.Find(s => !s.isPlaying);
            if (source == null)
            {
                source = gameObject.AddComponent<AudioSource>();
                source.playOnAwake = false;
                _soundSources.Add(source);
            }
            source.clip = clip;
            // Volume is set on every play, but mute is only set by ApplySettings. A new source
            // therefore starts unmuted, which is fine because this line is reached only when sound
            // is not muted.
            source.volume = GetVolume(TypeSoundX.Sound);
            source.Play();
        }

        public void PlayMusic(string musicName)
        {
            Init();
            // The same name that is still playing is not restarted, but a stopped track with that
            // name is played again.
            if (CurrentMusic == musicName && _musicSource.isPlaying)
            {
                return;
            }
            AudioClip clip = GetClip(musicName);
            if (clip == null)
            {
                return;
            }
            // CurrentMusic changes only after the clip loads, so a bad name leaves the old track
            // playing.
            CurrentMusic = musicName;
            _musicSource.clip = clip;
            _musicSource.Play();
        }

        public float GetVolume(TypeSoundX type)
        {
            // Returns full volume 1 when nothing is stored.
            return PlayerPrefs.GetFloat(_key + type + "Volume", 1f);
        }

        public void SetVolume(TypeSoundX type, float volume)
        {
            // Clamped to 0..1, so 1.5 is stored as 1 and -0.2 as 0.
            PlayerPrefs.SetFloat(_key + type + "Volume", Mathf.Clamp01(volume));
            ApplySettings();
        }

        public bool IsMusicMute
        {
            get { return PlayerPrefs.GetInt(_key + TypeSoundX.Music + "Mute", 0) == 1; }
        }

        public bool IsSoundMute
        {
            get { return PlayerPrefs.GetInt(_key + TypeSoundX.Sound + "Mute", 0) == 1; }
        }

        public void SetMute(TypeSoundX type, bool isMute)
        {
            PlayerPrefs.SetInt(_key + type + "Mute", isMute ? 1 : 0);
            ApplySettings();
        }

        AudioClip GetClip(string clipName)
        {
            if (string.IsNullOrEmpty(clipName))
            {
                return null;
            }
            AudioClip clip;
            // A cached clip that was destroyed compares equal to null in Unity, so it is loaded
            // again.
            if (!_clips.TryGetValue(clipName, out clip) || clip == null)
            {
                clip = Resources.Load<AudioClip>(SoundPath + clipName);
                if (clip != null)
                {
                    // Failed loads are not cached, so each request for a missing clip tries
                    // Resources again.
                    _clips[clipName] = clip;
                }
            }
            return clip;
        }

        void ApplySettings()
        {
            if (_musicSource != null)
            {
                _musicSource.volume = GetVolume(TypeSoundX.Music);
                _musicSource.mute = IsMusicMute;
            }
            foreach (AudioSource source in _soundSources)
            {
                source.volume = GetVolume(TypeSoundX.Sound);
                source.mute = IsSoundMute;
            }
        }
    }
}
