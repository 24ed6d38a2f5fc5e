using System.Threading.Tasks;
using MINEZA.Utils;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 게임 / Game rooms: the entry to a room server.
    /// </summary>
    [Controller("Game")]
    public class RGameController : BaseController
    {
        /// <summary>
        /// 게임서버 접속 정보 / Where the room server is, and the token it takes.
        /// </summary>
        [Preserve]
        public class ServerJoinInfo
        {
            [Preserve] public string AccessToken { get; internal set; }
            [Preserve] public string ServerIp { get; internal set; }
            [Preserve] public int ServerPort { get; internal set; }
        }

        public RGameController(RApp app) : base(app) { }

        /// <summary>
        /// 룸 입장 / An entry to the room (any room when roomId is empty) for the user.
        /// </summary>
        public Task<MinezaResponse<ServerJoinInfo>> JoinAsync(string userId = "me", string roomId = "")
        {
            return GetAuthAsync<ServerJoinInfo>(API_URI + "/" + Escape(userId) + "/Join?room=" + Escape(roomId));
        }
    }
}
