/*
 * Editor-mode component storing a prefab source and path and a current IncludePrefab, with its own
 * IncludeParent marker matching the one in IncludePrefab.
 */
using AlvoVel;
using UnityEngine;

namespace Seltevel
{
    [ExecuteInEditMode]
    public class IncludePrefabComponentTemplate : SMonoBehaviour
    {
        private const string TAG = "IncludePrefabComponentTemplate";

        [SerializeField]
        [ToggleEnum]
        private IncludePrefabSource m_Source;
        [SerializeField]
        private string m_Path;

        private IncludePrefab currentPrefab;

        private class IncludeParent : SMonoBehaviour
        {
            public IncludePrefab parent;
        }
    }
}
