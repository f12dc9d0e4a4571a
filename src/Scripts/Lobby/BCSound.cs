/*
 * Keeps one sound manager alive across scene loads and copies its mute state and sound volume onto
 * listed audio sources when they are enabled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Studio.BC
{
    public class BCSound : Studio.Sound.SSoundManager
    {
        static BCSound _api;
        public static BCSound Api
        {
            get
            {
                // Unity's == also reports a destroyed manager as null, so a new one is built in
                // that case.
                if (_api == null)
                {
                    GameObject go = new GameObject("_SoundManager");
                    _api = go.AddComponent<BCSound>();
                    // Keeps the manager through scene changes, so later scenes reuse it instead of
                    // building another.
                    DontDestroyOnLoad(go);
                }
                return _api;
            }
        }
    }

    public class BCSoundVolumeController : MonoBehaviour
    {
        public List<AudioSource> AudioSourceList;
        void OnEnable()
        {
            BCSound SoundManager = BCSound.Api;
            if (SoundManager != null && AudioSourceList != null)
            {
                // Values are copied once per enable, so later volume changes reach these sources
                // only on their next enable.
                foreach (AudioSource au in AudioSourceList)
                {
                    au.mute = SoundManager.IsSoundMute;
                    au.volume = SoundManager.GetVolume(Studio.Sound.TypeSoundX.Sound);
                }
            }
        }
    }
}
