/*
 * Marker component with no members other than its log tag, added through the IncludePrefab
 * component menu.
 */
using AlvoVel;
using UnityEngine;

namespace Seltevel
{
    /// <summary>
    /// 忽略外部导入
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("IncludePrefab/Prefab Ignore", 10)]
    public class IncludePrefabIgnore : SMonoBehaviour
    {
        private const string TAG = "IncludePrefabIgnore";
    }
}
