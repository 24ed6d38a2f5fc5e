/*
 * Base for instances identified by an InstanceId, with a reactive parent link and a
 * deserialization hook that subclasses extend.
 */
using System.IO;
using Seltevel.NetPack;

using UniRx;
using UnityEngine.ResourceManagement.AsyncOperations;
using MINEZA;
using UnityEngine.AddressableAssets;
using AlvoVel;
using UnityEngine;
using UnityEngine.Networking;

namespace Seltevel
{
    public class ObjectInstance : IListExCondition<InstanceId>
    {
        private const string TAG = "ObjectInstance";
        public InstanceId Id { get; set; }

        // Default members
        public readonly ReactiveProperty<ObjectInstance> Parent = new ReactiveProperty<ObjectInstance>();

        public virtual void OnDeserialize(BinaryReader s)
        {
        }
        protected virtual void OnLoadComplete()
        {

        }
        /// <summary>
        /// Lets lookups keyed by InstanceId match an instance by comparing the ids' Value.
        /// </summary>
        public bool IsMatch(InstanceId key) => Id.Value == key.Value;
    }
}
