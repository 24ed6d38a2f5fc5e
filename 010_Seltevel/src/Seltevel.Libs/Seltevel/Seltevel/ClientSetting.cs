/*
 * Singleton component that holds the client socket buffer sizes, 65535 bytes each by default, and
 * the version code and version string.
 */
using UnityEngine;

namespace Seltevel
{
    public class ClientSetting : SingletonBehaviour<ClientSetting>, ISingletonFindOpt
    {
        private const string TAG = nameof(ClientSetting);

        public int ClientReadBuffer = 0xFFFF;
        public int ClientSendBuffer = 0xFFFF;
        
        // used build version application protocol version. 
        public int VersionCode = 1;
        public string VersionString = "1.0.0.0";
    }
}
