/*
 * Describes one weight parameter as a flat IWeightParameter: target bone path, channel type and
 * min/max vectors are serialized, while default, random range, current Value and resolved bone
 * exist only at runtime. Properties wrap private fields, and Clone gives a separate copy whose
 * Value can change on its own.
 */
using System;
using UnityEngine;

using LitJson;

namespace MIDERIX
{
#region old character weight, do not use
    [Obsolete("err")]
    [System.Serializable]
    public class CharacterWeight : IWeightParameter
    {
        [SerializeField]
        private string                      mId;
        [JsonIgnore]
        public string                       ID { get => mId; set => mId = value; }

        [SerializeField]
        private string                      mClassId;
        /// <summary>
        /// Each property reads its own field regardless of declaration order: Name uses mName,
        /// Description mDescr and ClassId mClassId.
        /// </summary>
        [JsonIgnore]
        public string                       Name { get => mName; set => mName = value; }

        [SerializeField]
        private string                      mName;
        [JsonIgnore]
        public string                       Description { get => mDescr; set => mDescr = value; }

        [SerializeField]
        private string                      mDescr;
        [JsonIgnore]
        public string                       ClassId { get => mClassId; set => mClassId = value; }

        [SerializeField]
        private bool                        mbEditable;
        [JsonIgnore]
        public bool                         CanEdit { get => mbEditable; set => mbEditable = value; }

        [SerializeField]
        int                                 mChainId;
        [JsonIgnore]
        public int                          ChainId { get => mChainId; set => mChainId = value; }

        [SerializeField]
        private string                      mPath;
        [JsonIgnore]
        public string                       TargetBonePath { get => mPath; set => mPath = value; }

        /// <summary>
        /// Private without SerializeField and marked JsonIgnore, so Unity does not save these
        /// values and they start at zero whenever the object is loaded from data.
        /// </summary>
        [JsonIgnore]
        float                               mDefaultValue;
        [JsonIgnore]
        public float                        DefaultValue { get => mDefaultValue; set => mDefaultValue = value; }

        [JsonIgnore]
        float                               mRandomValueMin;
        [JsonIgnore]
        public float                        RandomValueMin { get => mRandomValueMin; set => mRandomValueMin = value; }
        [JsonIgnore]
        float                               mRandomValueMax;
        [JsonIgnore]
        public float                        RandomValueMax { get => mRandomValueMax; set => mRandomValueMax = value; }

        [SerializeField]
        private EWeightParameterType        mType;
        [JsonIgnore]
        public EWeightParameterType         Type { get => mType; set => mType = value; }

        [SerializeField]
        Vector3                             mTypeValueMin;
        [JsonIgnore]
        public Vector3                      TypeValueMin { get => mTypeValueMin; set => mTypeValueMin = value; }
        [SerializeField]
        Vector3                             mTypeValueMax;
        [JsonIgnore]
        public Vector3                      TypeValueMax { get => mTypeValueMax; set => mTypeValueMax = value; }

        [JsonIgnore]
        public float                        Value { get; set; }

        [JsonIgnore]
        public Transform                    TargetBone { get; set; }

        /// <summary>
        /// Memberwise copy: value fields and Vector3s are copied, so changing the clone's Value
        /// leaves the source intact, but TargetBone still points at the same Transform until
        /// reassigned.
        /// </summary>
        public IWeightParameter             Clone()
        {
            return (IWeightParameter)this.MemberwiseClone();
        }
    }
#endregion    
}
