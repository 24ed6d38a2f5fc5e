using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// Item에 설정 가능한 속성 헤더
    /// </summary>
    [Preserve]
    public class RPropertyHeader
    {
        /// <summary>
        /// Property 구별용 KEY
        /// [읽기 전용]
        /// </summary>
        [Preserve]
        public string Key { get; internal set; }

        /// <summary>
        /// Property VALUE 타입
        /// [읽기 전용]
        /// </summary>
        [Preserve]
        public PropertyType Type { get; internal set; }

        /// <summary>
        /// 클라이언트가 값을 수정 가능한지 설정
        /// </summary>
        [Preserve]
        public bool ClientEditable { get; set; } = true;

        /// <summary>
        /// 클라이언트가 값을 확인 조회 가능한지 설정
        /// </summary>
        [Preserve]
        public bool ClientReadable { get; set; } = true;

        /// <summary>
        /// 공개여부
        /// [읽기 전용]
        /// </summary>
        [Preserve]
        public PublicPolicy PublicPolicy { get; internal set; }

        /// <summary>
        /// 기본값
        /// [읽기 전용]
        /// </summary>
        [Preserve]
        public string DefaultValue { get; internal set; }

        /// <summary>
        /// Property 설명
        /// </summary>
        [Preserve]
        public string Description { get; set; }

        /// <summary>
        /// 임시 기본값
        /// </summary>
        public object TempDefaultValue { get; set; }
    }
}
