/*
 * Represents an inventory item with InventoryBehaviour attached; after the base fields,
 * deserialization reads one string into MapId, which nothing outside the class can set.
 */
using System;
using System.IO;
using AlvoVel;
using UniRx;
using UnityEngine;

namespace Seltevel
{
    public class InventoryInstance : ItemInstance
    {
        public string MapId { get; private set; }
        private const string TAG = nameof(InventoryInstance);

        public override Type[] BehaviourTypes => new[] { typeof(InventoryBehaviour) };

        public override void OnDeserialize(BinaryReader s)
        {
            base.OnDeserialize(s);
            s.SerializeString(out var mapid);
            MapId = mapid;
        }
    }
}
