using System.Diagnostics;
using LitJson;
using Seltevel.NetPack;
using AlvoVel;
using Debug = UnityEngine.Debug;

namespace Seltevel
{
    /// <summary>
    /// ユーザー情報のクラス
    /// </summary>
    public class UserInfo
    {
        private const string TAG = nameof(UserInfo);
    }
}
