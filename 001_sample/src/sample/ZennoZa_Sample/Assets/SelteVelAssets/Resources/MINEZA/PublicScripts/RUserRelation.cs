using System;
using LitJson;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 사용자간의 관계
    /// </summary>
    [Preserve]
    public class RUserRelation
    {
        /// <summary>
        /// 조회자 [readonly]
        /// </summary>
        [Preserve]
        public string UserId { get; internal set; }

        /// <summary>
        /// 대상 [readonly]
        /// </summary>
        [Preserve]
        public string TargetUserId { get; internal set; }

        /// <summary>
        /// 닉네임 [readonly]
        /// </summary>
        [Preserve]
        public string Name { get; internal set; }

        /// <summary>
        /// 권한 [readonly]
        /// </summary>
        [Preserve]
        public PublicPolicy Policy { get; internal set; }

        /// <summary>
        /// 차단 여부
        /// </summary>
        [Preserve]
        public bool IsBlock { get; internal set; }

        /// <summary>
        /// 숨김 여부
        /// </summary>
        [Preserve]
        public bool IsHidden { get; internal set; }

        /// <summary>
        /// 팔로우 여부
        /// </summary>
        [Preserve]
        public bool IsFollow { get; internal set; }

        /// <summary>
        /// 친구 여부
        /// </summary>
        [Preserve]
        public bool IsFriend { get; internal set; }

        /// <summary>
        /// 마스터 여부
        /// </summary>
        [Preserve]
        public bool IsMaster { get; internal set; }

        /// <summary>
        /// 알람 설정
        /// </summary>
        [Preserve]
        public bool IsAlarm { get; internal set; }

        /// <summary>
        /// 구독 여부
        /// </summary>
        [Preserve]
        public bool IsSubscribe { get; internal set; }

        /// <summary>
        /// 생성 시간
        /// </summary>
        [Preserve]
        public DateTime CreationTime { get; internal set; }

        /// <summary>
        /// 수정 시간
        /// </summary>
        [Preserve]
        public DateTime ModifiedTime { get; internal set; }
    }

    /// <summary>
    /// 사용자의 요청을 받은 목록과 요청한 목록
    /// </summary>
    [Preserve]
    public class RUserRelationRequestList
    {
        /// <summary>
        /// 조회자가 요청한 목록
        /// </summary>
        [Preserve]
        public System.Collections.Generic.List<RUserRelationRequest> Request { get; set; }

        /// <summary>
        /// 조회자로 요청된 목록
        /// </summary>
        [Preserve]
        public System.Collections.Generic.List<RUserRelationRequest> Response { get; set; }
    }

    /// <summary>
    /// 사용자간의 요청
    /// </summary>
    [Preserve]
    public class RUserRelationRequest
    {
        /// <summary>
        /// 조회자 [readonly]
        /// </summary>
        [Preserve]
        public string UserId { get; internal set; }

        /// <summary>
        /// 대상 [readonly]
        /// </summary>
        [Preserve]
        public string TargetUserId { get; internal set; }

        /// <summary>
        /// 조회자가 대상에게 붙인 이름
        /// </summary>
        [Preserve]
        public string NameMeToTarget { get; internal set; }

        /// <summary>
        /// 대상이 조회자에게 붙인 이름
        /// </summary>
        [Preserve]
        public string NameTargetToMe { get; internal set; }

        /// <summary>
        /// 관계 종류
        /// </summary>
        [Preserve]
        public RelationRequestType Type { get; internal set; }

        /// <summary>
        /// 요청 만료 시간
        /// </summary>
        [Preserve]
        public DateTime Expires { get; internal set; }

        /// <summary>
        /// 수정 시간
        /// </summary>
        [Preserve]
        public DateTime ModifiedTime { get; internal set; }

        /// <summary>
        /// Expires converted to local time for display. JsonIgnore keeps this computed value out of
        /// LitJson output, so only Expires is serialized. ToLocalTime treats a Kind of Unspecified
        /// as UTC and leaves a Local value unchanged, so Expires is expected to hold UTC. On a
        /// UTC+9 device, an Expires of 03:00 UTC reads as 12:00. The value is recomputed on each
        /// read and follows the current time zone. Compare it with DateTime.Now, and compare
        /// Expires with DateTime.UtcNow.
        /// </summary>
        [Preserve][JsonIgnore]
        public DateTime ExpiresLocal => Expires.ToLocalTime();
    }
}
