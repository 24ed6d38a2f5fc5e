// Stand-in for UnityEngine.AudioSource and AudioClip: the settings are kept and the time runs with the frames while playing; no sound is played.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        PlayClock m_Clock;

        public float volume { get; set; } = 1f;
        public AudioClip clip { get; set; }
        public float time => (float)m_Clock.Time(Length);
        public bool isPlaying => m_Clock.IsPlaying(Length);

        double Length => clip != null ? clip.length : 0;

        public void Play() => m_Clock.Play(Length);
        public void Stop() => m_Clock.Stop();
    }

    public class AudioClip : Object
    {
        [SerializeField] float m_Length;

        public float length => m_Length;
    }
}
