using System;
using LitJson;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 게시물에 업로드된 파일
    /// </summary>
    [Preserve]
    public class RDocumentFile
    {
        /// <summary>
        /// 파일ID
        /// </summary>
        [Preserve]
        public string Id { get; internal set; }

        /// <summary>
        /// 게시물ID
        /// </summary>
        [Preserve]
        public string OwnerId { get; internal set; }

        /// <summary>
        /// 실제 파일 이름
        /// </summary>
        [Preserve]
        public string FileName { get; internal set; }

        /// <summary>
        /// 폴더주소
        /// </summary>
        [Preserve]
        public string Path { get; internal set; }

        /// <summary>
        /// 파일주소
        /// </summary>
        [Preserve]
        public string Url { get; internal set; }

        /// <summary>
        /// 파일 MIME TYPE
        /// </summary>
        [Preserve]
        public string MimeType { get; internal set; }

        /// <summary>
        /// 파일 바이트 사이즈
        /// </summary>
        [Preserve]
        public int Size { get; internal set; }

        /// <summary>
        /// 이미지 파일 경우 가로사이즈
        /// </summary>
        [Preserve]
        public int Width { get; internal set; }

        /// <summary>
        /// 이미지 파일 경우 세로사이즈
        /// </summary>
        [Preserve]
        public int Height { get; internal set; }

        /// <summary>
        /// 업로드 시각
        /// </summary>
        [Preserve]
        public DateTime CreationTime { get; internal set; }

        /// <summary>
        /// 로컬 구분 업로드 시각
        /// </summary>
        [Preserve][JsonIgnore]
        public DateTime CreationTimeLocal => CreationTime.ToLocalTime();
    }
}
