// Stand-in for UnityEngine.ScriptableObject: data objects made with CreateInstance.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            // Only the constructor and the serialized defaults run here, while Unity's
            // CreateInstance also calls the new instance's Awake and OnEnable.
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedDefaults.Fill(instance);
            instance.name = "";
            return instance;
        }
    }
}
