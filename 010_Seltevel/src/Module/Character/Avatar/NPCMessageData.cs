using Seltevel.NetPack;
using AlvoVel;
using UniRx;
using UnityEngine;

namespace Seltevel
{
    [System.Serializable]
    public class NPCMessageData
    {
        /// <summary>
        /// Serializable data holding two string arrays, datakeys and hrefs.
        /// </summary>
        public string[] datakeys;
        public string[] hrefs;
    }
}
