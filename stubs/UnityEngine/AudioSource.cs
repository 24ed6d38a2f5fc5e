// Stand-in for UnityEngine.AudioSource: its settings are kept; no sound is played.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
    }
}
