// Stand-in for UnityEngine.Animator, its Avatar and controller: parameters and settings kept, states timed by their length and their state machine behaviours called; no pose is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public int shortNameHash { get; internal set; }
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public class Avatar : Object
    {
    }

    /// <summary>One state of a controller: what the Animator window holds (name, clip length, behaviours, transitions).</summary>
    public class AnimatorState
    {
        public string name;
        public float length = 1f;
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        public readonly List<AnimatorTransition> transitions = new List<AnimatorTransition>();
    }

    /// <summary>A way out of a state: taken once its bool parameter is true (no condition: when the state's clip ends).</summary>
    public class AnimatorTransition
    {
        public string destination;
        public string condition;
    }

    /// <summary>The controller asset: its states, the first one the default.</summary>
    public class RuntimeAnimatorController : Object
    {
        public readonly List<AnimatorState> states = new List<AnimatorState>();
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        [NonSerialized] AnimatorState m_State;
        [NonSerialized] float m_Time;
        RuntimeAnimatorController m_Controller;

        public Animator() { AnimatorDriver.Add(this); }

        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        /// <summary>The humanoid bone: the transform under the animator named after it ("Head"…), or null.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
                if (t.name == humanBoneId.ToString()) return t;
            return null;
        }

        /// <summary>Binds the animated properties to the hierarchy again and starts over from the default state (no pose is animated, so there is nothing to bind).</summary>
        public void Rebind() { m_State = null; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; m_State = null; }
        }

        public void SetFloat(string name, float value) => m_Parameters[name] = value;
        public void SetInteger(string name, int value) => m_Parameters[name] = value;
        public void SetBool(string name, bool value) => m_Parameters[name] = value ? 1f : 0f;
        public void SetTrigger(string name) => m_Parameters[name] = 1f;
        public float GetFloat(string name) => m_Parameters.TryGetValue(name, out var v) ? v : 0f;
        public int GetInteger(string name) => (int)GetFloat(name);
        public bool GetBool(string name) => GetFloat(name) != 0f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { normalizedTime = m_State != null ? m_Time / m_State.length : 0f, length = m_State?.length ?? 0f, shortNameHash = m_State?.name.GetHashCode() ?? 0 };

        /// <summary>Evaluates the animator by the seconds given, as a frame would.</summary>
        public void Update(float deltaTime) => Step(deltaTime);

        /// <summary>Leaves the current state (OnStateExit) and enters the named one from its start.</summary>
        public void Play(string stateName)
        {
            var next = m_Controller?.states.Find(s => s.name == stateName);
            if (next == null) { Debug.LogWarning($"Animator.Play: State could not be found: {stateName}"); return; }
            Enter(next);
        }

        /// <summary>Plays the named state (no blend is evaluated).</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);

        void Enter(AnimatorState next)
        {
            if (m_State != null)
            {
                var info = GetCurrentAnimatorStateInfo(0);
                foreach (var b in m_State.behaviours.ToArray()) b.OnStateExit(this, info, 0);
            }
            m_State = next;
            m_Time = 0f;
            foreach (var b in next.behaviours.ToArray()) b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
        }

        /// <summary>One frame of the animator: the default state is entered first, then the state's time runs and its behaviours update.</summary>
        internal void Step(float deltaTime)
        {
            if (m_Controller == null || m_Controller.states.Count == 0) return;
            if (m_State == null) { Enter(m_Controller.states[0]); return; }
            m_Time += deltaTime;
            foreach (var b in m_State.behaviours.ToArray())
                if (isActiveAndEnabled) b.OnStateUpdate(this, GetCurrentAnimatorStateInfo(0), 0);
            var way = m_State.transitions.Find(t => t.condition != null ? GetBool(t.condition) : m_Time >= m_State.length);
            if (way != null) Play(way.destination);
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    /// <summary>The player's animation step: a hidden object that advances every enabled Animator with a controller once a frame.</summary>
    internal sealed class AnimatorDriver : MonoBehaviour
    {
        static readonly List<Animator> s_Animators = new List<Animator>();
        static AnimatorDriver s_Driver;

        internal static void Add(Animator animator)
        {
            s_Animators.Add(animator);
            if (s_Driver) return;
            var go = new GameObject(nameof(AnimatorDriver)) { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(go);
            s_Driver = go.AddComponent<AnimatorDriver>();
        }

        void Update()
        {
            s_Animators.RemoveAll(a => !a);
            foreach (var animator in s_Animators.ToArray())
                if (animator.isActiveAndEnabled) animator.Step(Time.deltaTime);
        }
    }
}
