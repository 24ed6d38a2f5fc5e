/*
 * Represents the map item: after base deserialization it falls back to a default asset path when
 * none was read, and it logs once loading completes.
 */
using System.IO;
using AlvoVel;
using UniRx;
using UnityEngine;

namespace Seltevel
{
    public class MapInstance : ItemInstance
    {
        private const string TAG = nameof(MapInstance);

        public override void OnDeserialize(BinaryReader s)
        {
            base.OnDeserialize(s);
            if (AssetPath.Value.IsNullOrWhiteSpace())
            {
                AssetPath.Value = "Items/Map/Map/DefaultMap"; // Resources 폴더내 저장
            }
        }

        protected override void OnLoadComplete()
        {
            base.OnLoadComplete();
            Debug.Log("OnLoadComplete");
        }
    }
}
