// Stand-in for UnityEngine.Animator: no clip is played; the current state is a one-second clip whose time runs while enabled.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        float m_Time;
        float m_EnabledAt;

        float StateTime => m_Time + (m_EnableCalled ? Time.time - m_EnabledAt : 0f);

        public void Update(float deltaTime) => m_Time += deltaTime;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = StateTime };

        void OnEnable() => m_EnabledAt = Time.time;
        void OnDisable() => m_Time += Time.time - m_EnabledAt;
    }
}
