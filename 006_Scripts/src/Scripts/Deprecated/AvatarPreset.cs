/*
 * Stores a preset's default and random values for a character model's weights and turns them into
 * IWeightParameter objects for ModelWeighter. AvatarPresetWeightParam joins one model Weight,
 * which supplies bone path, channel and range, with the preset's WeightData at the same index, and
 * carries the mutable Value and resolved bone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using LitJson;

namespace MIDERIX
{
    public class AvatarPresetWeightParam : IWeightParameter
    {
        public CharacterModel.Weight    weight;
        public AvatarPreset.WeightData  data;

        public string TargetBonePath => weight.TargetBonePath;
        public EWeightParameterType Type => weight.Type;
        public Vector3 TypeValueMin => weight.TypeValueMin;
        public Vector3 TypeValueMax => weight.TypeValueMax;
        public int ChainId => weight.ChainId;
        public float DefaultValue => data.DefaultValue;
        public float RandomValueMin => data.RandomValueMin;
        public float RandomValueMax => data.RandomValueMax;

        /// <summary>
        /// Runtime state written by ModelWeighter: Prepare clamps Value and fills TargetBone.
        /// </summary>
        public float Value { get; set; }
        public Transform TargetBone { get; set; }
    }

    [System.Serializable]
    public class AvatarPreset
    {
        [Serializable]
        public class WeightData
        {
            [FormerlySerializedAs("mValue")]
            public float DefaultValue;

            [FormerlySerializedAs("mRangeMin")]
            public float RangeMin;

            [FormerlySerializedAs("mRangeMax")]
            public float RangeMax;

            [FormerlySerializedAs("mRandomValueMin")]
            public float RandomValueMin;

            [FormerlySerializedAs("mRandomValueMax")]
            public float RandomValueMax;
            
            [HideInInspector, JsonIgnore]
            public string mId;

        }

        [FormerlySerializedAs("mId")]
        [Delayed]
        public string Id;

        [FormerlySerializedAs("mName")]
        public string Name;

        [FormerlySerializedAs("mDescr")]
        public string Descr;

        [FormerlySerializedAs("mClassId")]
        public string ClassId;

        [FormerlySerializedAs("mWeights")]
        public WeightData[] Weights;

        /// <summary>
        /// Lazy iterator: nothing runs until enumeration, and each enumeration builds fresh
        /// parameter objects with Value reset to the default.
        /// </summary>
        public IEnumerable<AvatarPresetWeightParam> CreateWeights(CharacterModel cls)
        {            
            // Pairs by index up to the shorter array: a model with 5 weights and a preset with 3
            // yields 3 parameters, leaving the last two model weights out.
            for (int i = 0, iLen = Math.Min(cls.Weights.Length, Weights.Length); i < iLen; i++)
            {
                var weight = cls.Weights[i];
                var data = Weights[i];

                yield return new AvatarPresetWeightParam()
                {
                    weight = weight,
                    data = data,
                    Value = Weights[i].DefaultValue,
                };
            }
        }
    }

}
