/*
 * Represents a tile type whose Unity object is a template that is never instantiated as the item
 * itself. TakePool hands out TileBehaviour copies of it, and ReleasePool takes them back by
 * deactivating them, moving them under StageManager.main's transform and queueing them. TakePool
 * reuses queued tiles before creating new ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlvoVel;
using UnityObject = UnityEngine.Object;

namespace Seltevel
{
    public class TileInstance : ModelItemInstance
    {
        private const string TAG = nameof(TileInstance);
        
        public override bool IsInstantiateUnityObject => false;
        public override System.Type[] BehaviourTypes => new[] {typeof(TileBehaviour)};

        public override void OnDeserialize(BinaryReader s)
        {
            base.OnDeserialize(s);
        }
        
        private Queue<TileBehaviour> cached = new Queue<TileBehaviour>();

        public TileBehaviour TakePool()
        {
            // With no template loaded there is nothing to copy, so callers get null.
            if (UnityObject.Value == null) return null;
            
            TileBehaviour r = null;
            while (cached.Count > 0)
            {
                r = cached.Dequeue();
                // Queued tiles whose Unity objects were destroyed test false and are discarded
                // from the queue.
                if (r)
                {
                    r.gameObject.SetActive(true);
                    break;
                }
            }
            if (r == null)
            {
                // A new copy gets this item assigned before AwakeAfter runs.
                r = UnityEngine.Object.Instantiate((UnityEngine.GameObject)UnityObject.Value).GetComponentOrAdd<TileBehaviour>();
                r.item = this;
                r.AwakeAfter();
            }

            return r;
        }

        public void ReleasePool(TileBehaviour tile)
        {
            tile.gameObject.SetActive(false);
            tile.transform.SetParent(StageManager.main.transform, false);
            cached.Enqueue(tile);
        }
        
    }
}
