// Stand-in for UnityEngine.SceneManagement: the scene events scripts listen to.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal bool isValid;
        public string name { get; internal set; }
        public bool IsValid() => isValid;
    }

    public static class SceneManager
    {
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
    }
}
