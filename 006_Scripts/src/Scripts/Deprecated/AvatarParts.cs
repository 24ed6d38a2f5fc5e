/*
 * Describes one avatar part: a serializable record of ids, category, part and body flag masks,
 * hair id, an addressable model and textures, exposed through virtual properties that satisfy
 * IPartsEntity. The serialized private fields carry FormerlySerializedAs so assets saved under the
 * older field names still load, while the public properties are kept out of JSON mapping. Load is
 * the only behavior: it resolves Model from the addressable reference and reports progress through
 * an optional RequestCompletion.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using AlvoVel;
using LitJson;
using UnityEngine.AddressableAssets;

using Object = UnityEngine.Object;

namespace MIDERIX
{
    /// <summary>
    /// Pairs a texture path with its addressable reference; the Texture property is runtime state
    /// and excluded from JSON.
    /// </summary>
    [System.Serializable]
    public class TextureItem
    {
        public string                    path;
        public AssetReferenceTexture     textureRef;

        [JsonIgnore]
        public Texture2D Texture { get; set; }
    }

    #region entity object
    /// <summary>
    /// AvatarPartsEntity은 Json으로 기술된 객체다.
    /// </summary>
    [System.Serializable]
    public class AvatarParts : IPartsEntity
    {
        [FormerlySerializedAs("mId")]
        [Tooltip("파츠 고유Id로서 순차적이며 유니크 Id로 사용된다.")]
        [SerializeField]
        string m_Id;

        [FormerlySerializedAs("mClassId")]
        [Tooltip("조합이 가능한 그룹Id로 볼 수 있다. 다른 CategoryId끼리는 조합할 수 없다.")]
        [Delayed]
        [SerializeField]
        string m_ClassId;

        [FormerlySerializedAs("mbSkin")]
        [Tooltip("신체의 일부일경우 true")]
        [SerializeField]
        bool m_bSkin;

        [FormerlySerializedAs("mName")]
        [Tooltip("파츠 이름")]
        [SerializeField]
        string m_Name;

        [FormerlySerializedAs("mDescr")]
        [Tooltip("파츠 설명")]
        [SerializeField]
        string m_Descr;

        [FormerlySerializedAs("mCanRoot")]
        [Tooltip("루트가될 수 있는 파츠일경우 true. 핵심 본을 모두 가지고 있을때 root로 사용될 수 있다.")]
        [SerializeField]
        bool m_bRoot;

        [Tooltip("아이템 카테고리 분류 타입이다.")]
        [SerializeField]
        ECategoryType m_Category;

        [Tooltip("파츠의 분류 타입이다.")]
        [SerializeField]
        EPartsFlag m_PartsFlags;

        [FormerlySerializedAs("mTypes")]
        [Tooltip("아이템일 경우 body culling용으로 사용되며, body일경우 body용으로 사용된다.")]
        [SerializeField]
        EBodyFlag m_BodyFlags;

        [Tooltip("헤어용 Id이다. 기본적으로 0으로 사용하며 0이 아닐경우 해당 Hair타입이 존재할때만 사용된다.")]
        [SerializeField]
        int m_HairId;

        [FormerlySerializedAs("mModelRef")]
        [Tooltip("파츠의 모델이다.")]
        [SerializeField]        
        AssetReferenceGameObject m_ModelRef;

        [Tooltip("텍스쳐")]
        [SerializeField]
        TextureItem[] m_TextureRefs;

        #region 공개 속성

        /// <summary>
        /// Each property only wraps its backing field, and all are virtual, so a subclass can
        /// override any of them.
        /// </summary>
        [JsonIgnore]
        public virtual string       Id 
        {
            get => m_Id;
            set => m_Id = value;
        }

        [JsonIgnore]
        public virtual string       ClassId 
        {
            get => m_ClassId;
            set => m_ClassId = value;
        }

        [JsonIgnore]
        public virtual bool         IsSkin 
        {
            get => m_bSkin;
            set => m_bSkin = value;
        }

        [JsonIgnore]
        public virtual string       Name 
        {
            get => m_Name;
            set => m_Name = value;
        }

        [JsonIgnore]
        public virtual string       Description
        {
            get => m_Descr;
            set => m_Descr = value;
        }

        [JsonIgnore]
        public virtual bool         CanRoot 
        {
            get => m_bRoot;
            set => m_bRoot = value;
        }

        [JsonIgnore]
        public virtual ECategoryType Category 
        {
            get => m_Category;
            set => m_Category = value;
        }

        [JsonIgnore]
        public virtual EPartsFlag   PartsFlags
        {
            get => m_PartsFlags;
            set => m_PartsFlags = value;
        }

        [JsonIgnore]
        public virtual EBodyFlag    BodyFlags
        {
            get => m_BodyFlags;
            set => m_BodyFlags = value;
        }

        [JsonIgnore]
        public virtual int          HairId
        {
            get => m_HairId;
            set => m_HairId = value;
        }

        /// <summary>
        /// Has no serialized backing field, so it starts null after loading from data and is set by
        /// Load.
        /// </summary>
        [JsonIgnore]
        public virtual GameObject   Model { get; set; }

        [JsonIgnore]
        public virtual string       ModelPath { get; set; }

        [JsonIgnore]
        public virtual AssetReferenceGameObject ModelRef 
        {
            get => m_ModelRef;
            set => m_ModelRef = value;
        }

        [JsonIgnore]
        public virtual TextureItem[] TextureRef 
        {
            get => m_TextureRefs;
            set => m_TextureRefs = value;
        }        
        #endregion

        /// <summary>
        /// Callbacks run as Start, then exactly one of Success or Failed on every path; after a
        /// failed load the returned GameObject is null.
        /// </summary>
        public async Task<GameObject> Load(RequestCompletion comp)
        {
            comp?.Start();

            // Once Model is set, later calls report success without touching the reference; after
            // a failure Model stays null, so the next call tries again.
            if (Model == null)
            {
                // Starts a load when the reference holds no asset yet or its operation has not
                // finished; otherwise the asset it already holds is reused.
                if (!ModelRef.Asset || !ModelRef.IsDone)
                {                    
                    var op = ModelRef.LoadAssetAsync();
                    await op.Task;
                    if (op.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                    {
                        Model = op.Result;
                        comp?.Success();
                    }
                    else
                    {
                        // Model is left unchanged on failure, and the method still returns it.
                        comp?.Failed();
                    }
                }
                else
                {
                    Model = ModelRef.Asset as GameObject;
                    comp?.Success();
                }
            }
            else
            {
                comp?.Success();
            }

            return Model;
        }


    }
    #endregion
}
