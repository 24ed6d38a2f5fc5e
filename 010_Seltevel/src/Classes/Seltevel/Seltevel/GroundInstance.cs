/*
 * Holds a ground item's tiles plus two byte arrays, Indices and TileRots, each published through a
 * reactive property. OnDeserialize reads the base fields, supplies a default asset path when none
 * was given, and then reads the tile instances, the index array and the rotation array, in that
 * order.
 */
using System;
using System.IO;
using AlvoVel;
using UnityEngine;
using UniRx;
using Object = UnityEngine.Object;

namespace Seltevel
{
    public class GroundInstance : ItemInstance
    {
        public readonly ReactiveList<TileInstance> Tiles = new ReactiveList<TileInstance>();
        
        public readonly ReactiveProperty<byte[]> Indices = new ReactiveProperty<byte[]>();
        public readonly ReactiveProperty<byte[]> TileRots = new ReactiveProperty<byte[]>();
        
        private const string TAG = nameof(GroundInstance);

        public override Type[] BehaviourTypes => new[] { typeof(GroundBehaviour) };

        public override void OnDeserialize(BinaryReader s)
        {
            base.OnDeserialize(s);
            if (AssetPath.Value.IsNullOrWhiteSpace())
            {
                AssetPath.Value = "Items/Map/Ground/DefaultGround"; // Resources 폴더내 저장
            }
            
            this.SerializeInnerInstance(s, Tiles, true, true);
            s.SerializeBytesUInt8(out var indices);
            // Each property receives a freshly read array, so observers get a new reference rather
            // than an edited one.
            Indices.Value = indices;
            s.SerializeBytesUInt8(out var tileRots);
            TileRots.Value = tileRots;
        }
    }
}
