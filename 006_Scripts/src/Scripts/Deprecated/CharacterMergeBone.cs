/*
 * Holds one bone-merge entry: ids and text plus a source and destination bone path, exposed as
 * ModelMergeBone.IMergeTarget, with each property wrapping a serialized private field.
 */
using System;
using UnityEngine;
using LitJson;


namespace MIDERIX
{
    [Obsolete("err")]
    [System.Serializable]
    public class CharacterMergeBone : ModelMergeBone.IMergeTarget
    {
        [SerializeField]
        private string              mID;
        [JsonIgnore]
        public string               ID { get => mID; set => mID = value; }

        [SerializeField]
        private string              mName;
        [JsonIgnore]
        public string               Name { get => mName; set => mName = value; }

        [SerializeField]
        private string              mDescr;
        [JsonIgnore]
        public string               Description { get => mDescr; set => mDescr = value; }

        [SerializeField]
        private string              mClassId;
        [JsonIgnore]
        public string               ClassId { get => mClassId; set => mClassId = value; }

        /// <summary>
        /// Derived, not stored: true when the paths differ by ordinary string comparison, e.g.
        /// "A/B" against "A/C"; two nulls count as equal.
        /// </summary>
        [JsonIgnore]
        public bool                 IsDeleteSelf { get => SourcePath != DestinationPath; }

        [SerializeField]
        private string              mSrc;
        [JsonIgnore]
        public string               SourcePath { get => mSrc; set => mSrc = value; }

        [SerializeField]
        private string              mDst;
        [JsonIgnore]
        public string               DestinationPath { get => mDst; set => mDst = value; }        

        /// <summary>
        /// New entries default to deleting the bone unless the serialized data holds another value.
        /// </summary>
        [SerializeField]
        private bool                mbDelete = true;
        [JsonIgnore]
        public bool                 IsDeleteBone { get => mbDelete; set => mbDelete = value; }
    }
}
