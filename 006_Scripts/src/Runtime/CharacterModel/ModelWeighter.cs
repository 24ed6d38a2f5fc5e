/*
 * Drives bones under a target transform from normalized weights: each IWeightParameter names a
 * bone path, a transform channel and a min/max pair, and its Value picks a point between them.
 * Prepare must run before Process, because it resolves each bone and caches it on the parameter
 * itself as TargetBone, clamping Value on the way. Process then writes local position, rotation or
 * scale to every resolved bone and skips the rest, so the shared state is the parameter objects,
 * not the weighter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using LitJson;

namespace MIDERIX
{
    public class ModelWeighter
    {
        private Transform                mTarget;
        public Transform Target {
            get => mTarget;
            set => mTarget = value;
        }

        /// <summary>
        /// Returned as the live list, so parameters added after construction stay unresolved until
        /// Prepare runs again.
        /// </summary>
        private List<IWeightParameter> parameters = new List<IWeightParameter>();
        public List<IWeightParameter> Parameters => parameters;

        public ModelWeighter()
        {            
        }

        public ModelWeighter(Transform target)   : this()
        {
            mTarget = target;            
        }
        
        public ModelWeighter(Transform target, IList<IWeightParameter> parameters) : this(target)
        {
            if (parameters != null)
            {
                this.parameters.AddRangeIfHaveNot(parameters);
            }
        }

        public bool Prepare()
        {
            // Unity's bool test is false for a missing or destroyed target; every cached bone is
            // cleared so a following Process changes nothing.
            if (!mTarget)
            {
                for (int i = 0, t = parameters.Count; i < t; i++) 
                {
                    IWeightParameter param = parameters[i];
                    param.TargetBone = null;
                }
                return false;
            }

            bool bRet = true;
            for (int i = 0, t = parameters.Count; i < t; i++)
            {
                IWeightParameter param = parameters[i];
                // Parameters that already hold a bone are skipped, so repeated calls only retry
                // missing paths and leave those Values unclamped.
                if (param.TargetBone)
                    continue;

                param.Value = Mathf.Clamp01(param.Value);
                // Find returns null when the path does not exist under the target; that makes the
                // call return false while the other bones still resolve.
                param.TargetBone = mTarget.Find(param.TargetBonePath);
                if (!param.TargetBone)
                    bRet = false;
            }

            return bRet;
        }

        public void Process()
        {
            for (int i = 0, t = parameters.Count; i < t; i++)
            {
                IWeightParameter param = parameters[i];
                if (!param.TargetBone)
                    continue;

                switch (param.Type)
                {                
                case EWeightParameterType.Position:
                    // Example: min (0,0,0), max (0,2,0), Value 0.25 gives localPosition (0,0.5,0);
                    // Lerp clamps the factor to 0..1 anyway.
                    param.TargetBone.localPosition = Vector3.Lerp(param.TypeValueMin, param.TypeValueMax, param.Value);
                    break;
                case EWeightParameterType.Rotation:
                    // Min and max are Euler angles in degrees, and Slerp follows the shorter arc,
                    // so 0 to 270 degrees about Y passes through 315 at Value 0.5, not 135.
                    param.TargetBone.localRotation = Quaternion.Slerp(Quaternion.Euler(param.TypeValueMin), Quaternion.Euler(param.TypeValueMax), param.Value);
                    break;
                case EWeightParameterType.Scale:
                    param.TargetBone.localScale = Vector3.Lerp(param.TypeValueMin, param.TypeValueMax, param.Value); 
                    break;
                }
            }
        }
    }
}
