// Stand-in for UnityEngine.Video: a video clip asset with its length, and the player whose time runs with the frames while playing (no video is decoded).
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        [SerializeField] double m_Length;

        public double length => m_Length;
    }

    public class VideoPlayer : Behaviour
    {
        PlayClock m_Clock;

        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public double length => clip != null ? clip.length : 0;
        public double time => m_Clock.Time(length);
        public bool isPlaying => m_Clock.IsPlaying(length);

        public void Play() => m_Clock.Play(length);
        public void Pause() => m_Clock.Pause(length);
    }
}

namespace UnityEngine
{
    /// <summary>The time of a playing clip: it runs with the engine's time from where it was started and stops at the clip's end.</summary>
    internal struct PlayClock
    {
        double m_Time;
        float m_StartedAt;
        bool m_Playing;

        public double Time(double length) => m_Playing ? System.Math.Min(length, m_Time + (UnityEngine.Time.time - m_StartedAt)) : m_Time;
        public bool IsPlaying(double length) => m_Playing && Time(length) < length;

        public void Play(double length)
        {
            if (m_Time >= length) m_Time = 0;
            if (!m_Playing) (m_StartedAt, m_Playing) = (UnityEngine.Time.time, true);
        }

        public void Pause(double length) => (m_Time, m_Playing) = (Time(length), false);
        public void Stop() => (m_Time, m_Playing) = (0, false);
    }
}
