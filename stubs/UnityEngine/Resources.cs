// Stand-in for UnityEngine.Resources: loads assets from the host's content folders.
namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => EngineHost.LoadAsset(path, typeof(T)) as T;
    }
}
