/*
 * Holds an avatar item's state in reactive containers so observers see updates: a radius, nested
 * part instances and a list of weights. OnDeserialize reads the base item fields, then the radius,
 * then the inner part instances, and last a byte count followed by that many half-precision
 * weights. The weight list is edited in place rather than replaced, and Weights emits only when
 * its length or a value actually changed, so identical reloads do not wake subscribers.
 * AvatarBehaviour and ItemMoveBehaviour are the behaviour types attached to the item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlvoVel;
using UniRx;
using UnityEngine;
using UnityObject = UnityEngine.Object;

namespace Seltevel
{
    public class AvatarInstance : ModelItemInstance
    {
        private const string TAG = nameof(AvatarInstance);
        
        public readonly ReactiveProperty<float> Radius = new ReactiveProperty<float>();
        public readonly ReactiveList<AvatarPartsInstance> Parts = new ReactiveList<AvatarPartsInstance>();
        public readonly BehaviorSubject<List<float>> Weights = new BehaviorSubject<List<float>>(new List<float>());

        public override Type[] BehaviourTypes => new[] {typeof(AvatarBehaviour), typeof(ItemMoveBehaviour)};

        public override void OnDeserialize(BinaryReader s)
        {
            base.OnDeserialize(s);
            // The read order is fixed (base fields, radius, parts, weights), and reordering these
            // reads would misalign every later value.
            s.SerializeFloat(Radius);
        
            // parts items
            this.SerializeInnerInstance(s, Parts, false, false);
            // The count is a single byte, so at most 255 weights can arrive.
            var bcount = s.ReadByte();
            var weights = Weights.Value;
            var changed = bcount != weights.Count;
            if (bcount < weights.Count)
            {
                // Trailing weights past the new count are dropped; for example, 5 stored and 3
                // read removes indices 3 and 4.
                weights.RemoveRange(bcount, weights.Count - bcount);
                changed = true;
            }
            for (var i = 0; i < bcount; i++)
            {
                var w = s.ReadHalf();
                if (i < weights.Count)
                {
                    if (weights[i] != w)
                    {
                        weights[i] = w;
                        changed = true;
                    }
                }
                else
                {
                    weights.Add(w);
                    changed = true;
                }
            }
            if (changed)
            {
                // The same list instance is emitted again, so subscribers receive the mutated list
                // itself.
                Weights.OnNext(weights);
            }
        }

        private AvatarPartsInstance FindPartsById(int id)
        {
            if (Children != null)
            {
                foreach (var c in Children)
                {
                    // Compares after casting the child's Id to int and returns the first matching
                    // part, or null when Children is null or nothing matches.
                    if (c is AvatarPartsInstance t && (int)c.Id == id) return t;
                }
            }

            return null;
        }

        public override string ToString()
        {
            // Drops the base string's last character and appends the radius followed by a closing
            // parenthesis.
            return $"{base.ToString().RemoveEnd(1)}, Radius:{Radius})";
        }

        public override List<KeyValuePair<string, object>> GetInfos()
        {
            var r = new List<KeyValuePair<string, object>>(base.GetInfos())
            {
                new KeyValuePair<string, object>(nameof(Radius), Convert.ToString(Radius)),
                new KeyValuePair<string, object>(nameof(Parts), Convert.ToString(Parts)),
            };
            return r;
        }
    }
}
