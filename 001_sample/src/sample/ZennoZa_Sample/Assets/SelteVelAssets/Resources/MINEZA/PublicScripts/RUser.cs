using System;
using System.Collections.Generic;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 사용자 정보
    /// </summary>
    [Preserve]
    public class RUser
    {
        /// <summary>
        /// DB 조회 또는 갱신용 ID 입력
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static RUser Create(string id = null) => new RUser { Id = id };

        /// <summary>
        /// 사용자ID
        /// </summary>
        [Preserve]
        public string Id { get; internal set; }

        /// <summary>
        /// 로그인 암호를 설정 유무
        /// </summary>
        [Preserve]
        public bool HasPassword { get; internal set; }

        /// <summary>
        /// 연락용 이메일 주소
        /// </summary>
        [Preserve]
        public string Email { get; internal set; }

        /// <summary>
        /// 이메일 인증 완료 유무
        /// </summary>
        [Preserve]
        public bool EmailConfirmed { get; internal set; }

        /// <summary>
        /// 전화번호
        /// </summary>
        [Preserve]
        public string PhoneNumber { get; internal set; }

        /// <summary>
        /// 전화번호 인증 완료 유무
        /// </summary>
        [Preserve]
        public bool PhoneNumberConfirmed { get; internal set; }

        /// <summary>
        /// 표시 이름
        /// </summary>
        [Preserve]
        public string DisplayName { get; internal set; }

        /// <summary>
        /// 사용자 이름
        /// </summary>
        [Preserve]
        public string UserName { get; internal set; }

        /// <summary>
        /// 대표 이미지 주소
        /// </summary>
        [Preserve]
        public string PhotoUrl { get; internal set; }

        /// <summary>
        /// 성별
        /// </summary>
        [Preserve]
        public GenderType? Gender { get; internal set; }

        /// <summary>
        /// 생년월일
        /// </summary>
        [Preserve]
        public DateTime? BirthDay { get; internal set; }

        /// <summary>
        /// 지갑 잔액
        /// </summary>
        [Preserve]
        public Dictionary<string, int> Wallet { get; internal set; }

        /// <summary>
        /// Puts the instance back in the state RUser.Create() gives with no id: every property null
        /// or false. Keep this in step with the property list, because a property added above but
        /// not reset here keeps its old value after Clear.
        /// </summary>
        internal void Clear()
        {
            Id = null;
            HasPassword = false;
            Email = null;
            EmailConfirmed = false;
            PhoneNumber = null;
            PhoneNumberConfirmed = false;
            DisplayName = null;
            UserName = null;
            PhotoUrl = null;
            // Both are nullable, so null means "not set" rather than a default enum value or a
            // default date.
            Gender = null;
            BirthDay = null;
            // The dictionary is dropped, not emptied. Callers must handle a null Wallet
            // afterwards, and a reference held elsewhere keeps its old entries.
            Wallet = null;
        }
    }
}
