using System;
using LitJson;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 게시물을 read/good/bad 한 사용자
    /// </summary>
    [Preserve]
    public class RDocumentLinkUser
    {
        /// <summary>
        /// 좋아요 또는 싫어요를 한 사용자를 생성
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static RDocumentLinkUser Create(string userId, DocumentLinkUserType type = DocumentLinkUserType.Read) => new RDocumentLinkUser { UserId = userId, Type = type };

        /// <summary>
        /// 게시물ID
        /// </summary>
        [Preserve]
        public string DocumentId { get; internal set; }

        /// <summary>
        /// 사용자ID
        /// </summary>
        [Preserve]
        public string UserId { get; internal set; }

        /// <summary>
        /// 좋아요, 싫어요 및 읽음
        /// </summary>
        [Preserve]
        public DocumentLinkUserType Type { get; internal set; }

        /// <summary>
        /// 연동 처리 시각
        /// </summary>
        [Preserve]
        public DateTime Date { get; internal set; }

        /// <summary>
        /// 로컬 구분 작성일
        /// </summary>
        [Preserve][JsonIgnore]
        public DateTime DateLocal => Date.ToLocalTime();
    }
}
