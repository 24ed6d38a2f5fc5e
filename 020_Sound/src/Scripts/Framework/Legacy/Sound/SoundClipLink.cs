/*
 * Serializable clip reference that stores only a name. The AudioClip is resolved through
 * SoundManager.main each time it is read. Both Play overloads do nothing when the name is null or
 * empty.
 */
using System;
using UnityEngine;

namespace Seltevel
{
    [Serializable]
    public struct SoundClipLink
    {
        public string name;
        public SoundClipLink(string name)
        {
            this.name = name;
        }
        public bool IsValid
        {
            get
            {
                return name != null && name.Length > 0;
            }
        }
        /// <summary>
        /// IsEmpty is the exact complement of IsValid.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return name == null || name.Length == 0;
            }
        }
        /// <summary>
        /// No caching: each read repeats the lookup, so SoundManager.main must exist and already
        /// hold its clip dictionary.
        /// </summary>
        public AudioClip clip
        {
            get
            {
                return SoundManager.main.GetAudioClip(name);
            }
        }
        public void Play(float volume = 1, SoundType type = SoundType.SFX)
        {
            if (IsValid)
            {
                SoundManager.main.Play(name, volume, type);
            }
        }

        public void Play(AudioSource audioSource, float volume = 1)
        {
            if (IsValid)
            {
                SoundManager.main.Play(audioSource, name, volume);
            }
        }
    }
}
