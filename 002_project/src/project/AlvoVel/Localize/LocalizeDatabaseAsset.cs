/*
 * ScriptableObject holding one database; Localize.Initialize loads it from Resources.
 */
using System;
using UnityEngine;

namespace Seltevel
{
    [Serializable]
    public class LocalizeDatabaseAsset : ScriptableObject
    {
        public LocalizeDatabase database;
    }
}
