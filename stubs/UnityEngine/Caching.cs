// Stand-in for UnityEngine.Caching: the asset-bundle cache; the stand-in downloads nothing, so nothing is cached.
namespace UnityEngine
{
    public static class Caching
    {
        public static bool ClearAllCachedVersions(string assetBundleName) => true;
    }
}
