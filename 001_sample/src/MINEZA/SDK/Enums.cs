namespace MINEZA
{
    /// <summary>
    /// 서버 응답 상태 / A server call's outcome. Success and Ok name the same value.
    /// </summary>
    public enum ResultStatus
    {
        Success = 0,
        Ok = Success,
        BadRequest,
        Unauthorized,
        NotFound,
        NetworkError,
        DisableField,
        NormalAccessFailed,
        DataNotExistServer,
        InvalidDocumentLinkUserInfo,
        DuplicatedField,
    }

    /// <summary>
    /// 공개 범위 / Who may see a thing. Private and OnlyMe name the same level.
    /// </summary>
    public enum PublicPolicy : byte
    {
        All = 0,
        Friend = 1,
        Private = 2,
        OnlyMe = Private,
    }

    /// <summary>
    /// 성별 / Gender. Both spellings name the same value.
    /// </summary>
    public enum GenderType : byte
    {
        male = 0,
        female = 1,
        Male = male,
        Female = female,
    }

    /// <summary>
    /// 관계 요청 종류 / Kind of relation request: Request asks the target to become the requester's master (guardian) and friend.
    /// </summary>
    public enum RelationRequestType
    {
        Request = 0,
    }

    /// <summary>
    /// 게시물 연동 사용자 종류 / How a user is linked to a document: read, good, bad or named user.
    /// </summary>
    public enum DocumentLinkUserType
    {
        Read = 0,
        Good = 1,
        Bad = 2,
        User = 3,
    }

    public enum ItemEditStatus : byte
    {
        None = 0,
    }

    public enum RoomStatus
    {
        Room_Ready = 0,
        Loading = 1,
        Run = 2,
    }

    /// <summary>
    /// Property VALUE 타입 / The CLR type of a user property's value.
    /// </summary>
    public enum PropertyType
    {
        Int,
        Long,
        Float,
        Double,
        String,
        Bool,
    }
}
