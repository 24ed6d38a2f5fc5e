// Stand-in for UnityEngine.Video: a video clip asset with its length, and the player whose time runs with the frames while playing (no video is decoded).
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        [SerializeField] double m_Length;

        public double length => m_Length;
    }

    /// <summary>The player: its time runs with the engine's time from where it was started and stops at the clip's end.</summary>
    public class VideoPlayer : Behaviour
    {
        double m_Time;
        float m_StartedAt;
        bool m_Playing;

        public VideoClip clip { get; set; }
        public RenderTexture targetTexture { get; set; }
        public double length => clip != null ? clip.length : 0;
        public double time => m_Playing ? System.Math.Min(length, m_Time + (Time.time - m_StartedAt)) : m_Time;
        public bool isPlaying => m_Playing && time < length;

        public void Play()
        {
            if (m_Time >= length) m_Time = 0;
            if (!m_Playing) (m_StartedAt, m_Playing) = (Time.time, true);
        }

        public void Pause() => (m_Time, m_Playing) = (time, false);
    }
}
