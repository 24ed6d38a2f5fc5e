/*
 * Serializable pairing of a lookup name with an AudioClip.
 */
using System;
using UnityEngine;

namespace Seltevel
{
    [Serializable]
    public class SoundClip
    {
        public string name;
        public AudioClip clip;
    }
}
