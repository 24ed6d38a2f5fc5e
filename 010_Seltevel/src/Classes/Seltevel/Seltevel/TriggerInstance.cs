/*
 * Represents a trigger item that creates no Unity object of its own and exposes a reactive Radius;
 * deserialization reads only the base fields and leaves Radius unchanged.
 */
using System;
using System.IO;
using AlvoVel;
using UnityEngine;
using UnityObject = UnityEngine.Object;
using UniRx;

namespace Seltevel
{
    public class TriggerInstance : ItemInstance
    {
        private const string TAG = nameof(TriggerInstance);
        
        public override bool IsInstantiateUnityObject => false;
        
        public readonly ReactiveProperty<float> Radius = new ReactiveProperty<float>();

        public override void OnDeserialize(BinaryReader s)
        {
            base.OnDeserialize(s);
        }
    }
}
