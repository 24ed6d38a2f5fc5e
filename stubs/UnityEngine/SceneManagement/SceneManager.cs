// Stand-in for UnityEngine.SceneManagement: the scene events scripts listen to.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal bool isValid;
        public string name { get; internal set; }
        public bool IsValid() => isValid;
        /// <summary>The one scene's asset path; empty for an object in no scene (a prefab).</summary>
        public string path => isValid ? "Assets/Scene.unity" : "";
    }

    public static class SceneManager
    {
        /// <summary>
        /// This stub never raises the event, unlike Unity.
        /// </summary>
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
    }
}
