// Stand-in for UnityEngine.AudioSource and AudioClip: settings and play state are kept and timed by Time; no sound is played.
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [NonSerialized] float m_StartTime = -1f;

        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Playing from Play until the clip's length has passed (for ever when looping), or until Stop.</summary>
        public bool isPlaying => m_StartTime >= 0f && clip != null && (loop || Time.time - m_StartTime < clip.length);
        /// <summary>The playback position in seconds.</summary>
        public float time => isPlaying ? (clip.length > 0f ? (Time.time - m_StartTime) % clip.length : 0f) : 0f;

        public void Play()
        {
            m_StartTime = Time.time;
            EngineHost.RaiseAudioPlayed(this, clip);
        }

        public void Stop() => m_StartTime = -1f;

        /// <summary>Plays the clip over whatever plays; the source's own clip and state are untouched.</summary>
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => EngineHost.RaiseAudioPlayed(this, clip);
    }

    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length;

        public float length { get => m_Length; private set => m_Length = value; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public static partial class EngineHost
    {
        /// <summary>Raised as a source starts a clip (Play or PlayOneShot), for the host to show.</summary>
        public static event Action<AudioSource, AudioClip> audioPlayed;
        internal static void RaiseAudioPlayed(AudioSource source, AudioClip clip) => audioPlayed?.Invoke(source, clip);
    }
}

namespace UnityEngine.Audio
{
    /// <summary>The mixer keeps the snapshot weights it was last sent; nothing is mixed.</summary>
    public class AudioMixer : Object
    {
        public AudioMixerSnapshot[] snapshots { get; private set; }
        public float[] weights { get; private set; }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            this.snapshots = snapshots;
            this.weights = (float[])weights.Clone();
        }
    }

    public class AudioMixerSnapshot : Object { }

    public class AudioMixerGroup : Object { }
}
