using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 게시물
    /// </summary>
    [Preserve]
    public class RDocument
    {
        /// <summary>
        /// 게시물ID
        /// </summary>
        [Preserve]
        public string Id { get; internal set; }

        /// <summary>
        /// 작성된 게시판ID
        /// </summary>
        [Preserve]
        public string BoardId { get; set; }

        /// <summary>
        /// 상위 게시물 ID
        /// </summary>
        [Preserve]
        public string ParentId { get; set; }

        /// <summary>
        /// 작성자ID
        /// </summary>
        [Preserve]
        public string UserId { get; internal set; }

        /// <summary>
        /// 작성자이름
        /// </summary>
        [Preserve]
        public string UserName { get; internal set; }

        /// <summary>
        /// 게시물 제목
        /// </summary>
        [Preserve]
        public string Subject { get; set; }

        /// <summary>
        /// 게시물 내용
        /// </summary>
        [Preserve]
        public string Content { get; set; }


        /// <summary>
        /// 게시물 요약
        /// </summary>
        [Preserve]
        public string Summary { get; set; }

        /// <summary>
        /// 썸네일 파일 URL
        /// </summary>
        [Preserve]
        public string Thumbnail { get; set; }

        /// <summary>
        /// 댓글수
        /// </summary>
        [Preserve]
        public int CommentCount { get; internal set; }

        /// <summary>
        /// 조회수
        /// </summary>
        [Preserve]
        public int ReadCount { get; internal set; }

        /// <summary>
        /// 추천수
        /// </summary>
        [Preserve]
        public int GoodCount { get; internal set; }

        /// <summary>
        /// 반대수
        /// </summary>
        [Preserve]
        public int BadCount { get; internal set; }

        /// <summary>
        /// 공개설정
        /// </summary>
        [Preserve]
        public PublicPolicy PublicPolicy { get; set; }

        /// <summary>
        /// 최초 작성일
        /// </summary>
        [Preserve]
        public DateTime CreationTime { get; internal set; }

        /// <summary>
        /// 최종 수정일
        /// </summary>
        [Preserve]
        public DateTime ModifiedTime { get; internal set; }

        /// <summary>
        /// 최초 작성 IP
        /// </summary>
        [Preserve]
        public string CreationIp { get; internal set; }

        /// <summary>
        /// 최종 수정 IP
        /// </summary>
        [Preserve]
        public string ModifiedIp { get; internal set; }

        /// <summary>
        /// 업로드된 파일
        /// </summary>
        [Preserve]
        public List<RDocumentFile> Files { get; internal set; }

        /// <summary>
        /// 좋아요 및 싫어요 사용자 목록
        /// </summary>
        [Preserve]
        public List<RDocumentLinkUser> LinkUsers { get; internal set; }

        /// <summary>
        /// 로컬 구분 최초 작성일
        /// </summary>
        [Preserve][JsonIgnore]
        public DateTime CreationTimeLocal => CreationTime.ToLocalTime();

        /// <summary>
        /// 로컬 구분 최종 수정일
        /// </summary>
        [Preserve][JsonIgnore]
        public DateTime ModifiedTimeLocal => ModifiedTime.ToLocalTime();

    }
}
