/*
 * Declares a model item whose attached behaviour is FurnitureBehaviour; deserialization and Unity
 * object changes are handled entirely by the base class.
 */
using System;
using System.IO;
using AlvoVel;
using UnityEngine;
using UnityObject = UnityEngine.Object;

namespace Seltevel
{
    public class FurnitureInstance : ModelItemInstance
    {
        private const string TAG = nameof(FurnitureInstance);

        public override Type[] BehaviourTypes => new[] { typeof(FurnitureBehaviour) };

        public override void OnDeserialize(BinaryReader s)
        {
            base.OnDeserialize(s);
        }

        protected override void OnChangedUnityObject(UnityObject obj)
        {
            base.OnChangedUnityObject(obj);
        }
    }
}
