/*
 * Declares where an included prefab comes from: a Resources path or an Addressables key.
 */
using AlvoVel;
using UnityEngine;

namespace Seltevel
{
    public enum IncludePrefabSource
    {
        Resources, // resourcesPath
        Addressables // key
    }

    public class PrefabExtension
    {
    }
}
