using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.AddressableAssets;
using LitJson;

namespace MIDERIX
{    
    [System.Serializable]
    public class AvatarClass
    {
        /// <summary>
        /// 클래스의 고유 id다
        /// </summary>
        [Delayed]
        [SerializeField]
        public string Id;

        /// <summary>
        /// 클래스 이름
        /// </summary>
        [SerializeField]
        public string Name;

        /// <summary>
        /// 클래스 설명
        /// </summary>
        [SerializeField]
        public string Descr;

        /// <summary>
        /// 클래스가 참조하는 addressable 경로이다.
        /// </summary>
        [SerializeField]
        public AssetReferenceGameObject Prefab;


        /// <summary>
        /// FormerlySerializedAs loads data saved under the old name "Weights" into this field.
        /// Removing the attribute drops that saved data.
        /// </summary>
        [FormerlySerializedAs("Weights")]
        [SerializeField, HideInInspector]
        public CharacterModel.Weight[] __weights;


        [FormerlySerializedAs("MergeBones")]
        [SerializeField, HideInInspector]
        public CharacterModel.MergeBone[] __mergeBones;
    }
}
