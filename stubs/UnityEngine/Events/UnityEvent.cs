// Stand-in for UnityEngine.Events.UnityEvent: the serialized (persistent) calls by target and method name, then the listeners added at run time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        /// <summary>The string the call passes when its method takes one (Unity's static argument).</summary>
        public string m_StringArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Calls each persistent method on its live target, with the event's argument when the method takes one.</summary>
        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (!call.m_Target || string.IsNullOrEmpty(call.m_MethodName)) continue;
                foreach (var method in call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var parameters = method.GetParameters();
                    bool text = call.m_StringArgument != null && parameters.Length == 1 && parameters[0].ParameterType == typeof(string);
                    if (method.Name != call.m_MethodName || (parameters.Length > args.Length && !text)) continue;
                    method.Invoke(call.m_Target, text ? new object[] { call.m_StringArgument } : parameters.Length == 0 ? null : args);
                    break;
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction call) => m_Calls.Remove(call);
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var call in m_Calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var call in m_Calls.ToArray()) call(arg0);
        }
    }
}
