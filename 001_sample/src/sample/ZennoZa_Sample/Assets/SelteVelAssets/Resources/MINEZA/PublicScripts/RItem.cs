using System;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 아이템
    /// </summary>
    [Preserve]
    public class RItem
    {
        /// <summary>
        /// 아이템Id
        /// </summary>
        [Preserve]
        public string Id { get; set; }

        /// <summary>
        /// 소유자Id
        /// </summary>
        [Preserve]
        public string OwnerId { get; set; }

        /// <summary>
        /// 상위 아이템Id (null 가능)
        /// </summary>
        [Preserve]
        public string ParentId { get; set; }

        /// <summary>
        /// 원본으로 등록된 Item의 Id
        /// </summary>
        [Preserve]
        public string OriginalId { get; set; }

        /// <summary>
        /// Item 이름
        /// </summary>
        [Preserve]
        public string Name { get; set; }

        /// <summary>
        /// 아이템 설명
        /// </summary>
        [Preserve]
        public string Description { get; set; }

        /// <summary>
        /// 아이템 썸네일
        /// </summary>
        [Preserve]
        public string Thumbnail { get; set; }

        /// <summary>
        /// 아이템 종류
        /// </summary>
        [Preserve]
        public string Type { get; set; }

        /// <summary>
        /// 편집 상태
        /// </summary>
        [Preserve]
        public ItemEditStatus EditStatus { get; set; }

        /// <summary>
        /// Item의 정보를 JSON 문자열로 저장
        /// </summary>
        [Preserve]
        public string Contents { get; set; }

        /// <summary>
        /// [Preserve] keeps this and each member below from being removed by Unity's code
        /// stripping. Only AssetPath is marked LitJson.JsonIgnore, so these members are the ones
        /// LitJson serializes.
        /// </summary>
        [Preserve]
        public bool IsCaching { get; set; }

        /// <summary>
        /// Edit and view rights are stored as two separate PublicPolicy values, so an item can be
        /// viewable at one level and editable at another.
        /// </summary>
        [Preserve]
        public PublicPolicy EditPolicy { get; set; }

        [Preserve]
        public PublicPolicy ViewPolicy { get; set; }

        /// <summary>
        /// These have public setters and no local-time helper, unlike RDocument, so callers convert
        /// them with ToLocalTime() themselves.
        /// </summary>
        [Preserve]
        public DateTime CreationTime { get; set; }

        [Preserve]
        public DateTime ModifiedTime { get; set; }

        /// <summary>
        /// The prefab's address, which the client reads from Contents.
        /// </summary>
        [LitJson.JsonIgnore]
        public string AssetPath { get; set; }
    }
}
