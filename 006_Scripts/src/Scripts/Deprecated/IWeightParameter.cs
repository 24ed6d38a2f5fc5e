/*
 * Declares two contracts: IPartsEntity, implemented by AvatarParts, and IWeightParameter, which
 * ModelWeighter reads to place bones.
 */
using System;
using UnityEngine;

namespace MIDERIX
{    
    public interface IPartsEntity
    {
        bool        CanRoot { get; set; }

        string      ClassId { get; set; }
        bool        IsSkin { get; set; }

        ECategoryType Category { get; set; }

        EPartsFlag  PartsFlags { get; set; }
        EBodyFlag   BodyFlags { get; set; }

        int         HairId { get; set; }

        GameObject  Model { get; set; }
        /// <summary>
        /// Loads the model and reports progress through the given completion callbacks.
        /// </summary>
        System.Threading.Tasks.Task<GameObject> Load(AlvoVel.RequestCompletion comp);
    }

#region old character weight object
    public interface IWeightParameter
    {
        string              TargetBonePath{ get; }
        int                 ChainId { get; }
        EWeightParameterType Type { get; }
        Vector3             TypeValueMin { get; }
        Vector3             TypeValueMax { get; }

        /// <summary>
        /// Writable because ModelWeighter.Prepare clamps Value and stores the resolved bone in
        /// TargetBone.
        /// </summary>
        float               Value { get; set; }

        Transform           TargetBone{ get; set; }
    }
#endregion
}
