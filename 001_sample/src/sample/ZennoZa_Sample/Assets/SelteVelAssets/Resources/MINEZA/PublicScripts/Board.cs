using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 게시판
    /// </summary>
    [Preserve]
    public class Board
    {
        /// <summary>
        /// 게시판ID
        /// </summary>
        [Preserve]
        public string Id { get; internal set; }

        /// <summary>
        /// 게시판 이름
        /// </summary>
        [Preserve]
        public string Name { get; set; }

        /// <summary>
        /// 공개설정
        /// </summary>
        [Preserve]
        public PublicPolicy PublicPolicy { get; set; }

        /// <summary>
        /// 업로드 권환
        /// </summary>
        [Preserve]
        public bool CanUploadFile { get; set; }

        /// <summary>
        /// 댓글작성 권한
        /// </summary>
        [Preserve]
        public bool CanComment { get; set; }

        /// <summary>
        /// 글쓰기 권한
        /// </summary>
        [Preserve]
        public bool CanWrite { get; set; }

        /// <summary>
        /// 글수정 권한
        /// </summary>
        [Preserve]
        public bool CanEdit { get; set; }

        /// <summary>
        /// 글삭제 권한
        /// </summary>
        [Preserve]
        public bool CanDelete { get; set; }

        /// <summary>
        /// 댓글수정 가능여부
        /// </summary>
        [Preserve]
        public bool CanEditCommented { get; set; }

        /// <summary>
        /// 방문제한
        /// </summary>
        [Preserve]
        public int ViewCount { get; set; }

        /// <summary>
        /// 게시판 순서
        /// </summary>
        [Preserve]
        public int Order { get; set; }
    }
}
