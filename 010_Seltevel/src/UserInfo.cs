using System;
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

    /// <summary>
    /// The user the avatar maker makes a sub-account for, as the pages pass it in "rawData" (JSON).
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// Public fields, so the JSON mapper fills them by name from rawData.
        /// </summary>
        public string displayName;
        public bool isFemale;
        public DateTime birthday;
    }
}
