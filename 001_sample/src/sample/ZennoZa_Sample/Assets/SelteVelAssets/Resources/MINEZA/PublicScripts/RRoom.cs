using System;
using System.Collections.Generic;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// A room and its joined users. [Preserve] keeps the members from being removed by Unity's code
    /// stripping. IsPlayingStatus compares RoomStatus by its numeric order, so every value declared
    /// from Loading through Run counts as playing. Inserting or reordering enum members changes
    /// that test. UserCount and MaxUserCount are plain settable numbers and are not checked against
    /// Users here. In RRoomUser, IsReadyOrOwn is true for the host whatever its Status is.
    /// </summary>
    [Preserve]
    public class RRoom
    {
        /// <summary>
        /// 룸번호
        /// </summary>
        [Preserve]
        public long Id { get; set; }

        /// <summary>
        /// 룸 분류명
        /// </summary>
        [Preserve]
        public string Category { get; set; }

        /// <summary>
        /// 룸 이름
        /// </summary>
        [Preserve]
        public string Name { get; set; }

        /// <summary>
        /// 비밀번호 사용 유/무
        /// </summary>
        [Preserve]
        public bool HasPassword { get; set; }

        /// <summary>
        /// 현재 플레이중인 인원수
        /// </summary>
        [Preserve]
        public int UserCount { get; set; }

        /// <summary>
        /// 룸 생성 제한 최대 인원수
        /// </summary>
        [Preserve]
        public int MaxUserCount { get; set; }

        /// <summary>
        /// 현재 룸 상태
        /// </summary>
        [Preserve]
        public RoomStatus Status { get; set; }

        /// <summary>
        /// 클라이언트 속성
        /// </summary>
        [Preserve]
        public string ClientProperties { get; set; }

        /// <summary>
        /// 좌표 Y
        /// </summary>
        [Preserve]
        public long GpsY { get; set; }

        /// <summary>
        /// 좌표 X
        /// </summary>
        [Preserve]
        public long GpsX { get; set; }

        /// <summary>
        /// 방을 생성한 시간
        /// </summary>
        [Preserve]
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// 룸에 Join한 유저 리스트
        /// </summary>
        [Preserve]
        public List<RRoomUser> Users { get; set; }

        /// <summary>
        /// [Readonly]
        /// Loading 또는 Run Status인 경우 true 입니다.
        /// </summary>
        public bool IsPlayingStatus => (RoomStatus.Loading <= Status && Status <= RoomStatus.Run);
    }

    /// <summary>
    /// 유저 정보
    /// </summary>
    [Preserve]
    public class RRoomUser
    {
        /// <summary>
        /// 유저ID
        /// </summary>
        [Preserve]
        public string UserId { get; set; }

        /// <summary>
        /// 유저 표시 이름
        /// </summary>
        [Preserve]
        public string UserDisplayName { get; set; }

        /// <summary>
        /// 게임에 참여한 유저의 상태
        /// </summary>
        [Preserve]
        public RoomStatus Status { get; set; }

        /// <summary>
        /// 클라이언트 속성
        /// </summary>
        [Preserve]
        public string ClientProperties { get; set; }

        /// <summary>
        /// 호스트일 경우 true
        /// </summary>
        [Preserve]
        public bool IsOwn { get; set; }

        /// <summary>
        /// 팀 id
        /// </summary>
        [Preserve]
        public int TeamId { get; set; }

        /// <summary>
        /// 유저가 조인한 시간
        /// </summary>
        [Preserve]
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// 호스트 또는 준비 완료된 상태이면 true
        /// </summary>
        public bool IsReadyOrOwn => IsOwn || Status == RoomStatus.Room_Ready;
    }
}
