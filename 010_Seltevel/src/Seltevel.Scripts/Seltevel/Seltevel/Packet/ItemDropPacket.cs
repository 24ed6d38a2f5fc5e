/*
 * Builds the item drop message: opcode, item id as a 32-bit integer, target grid position, and
 * heading packed into one byte.
 */
using System.Diagnostics.CodeAnalysis;
using Seltevel.NetPack;
using UnityEngine;

namespace Seltevel {
    /// <summary>
    /// 아이템 놓기
    /// </summary>
    public class C_ItemDropPacket : NetworkPacket<C_ItemDropPacket> {
        public static SWriter Take(InstanceId id, Vector3Int pos, Heading heading) {
            var w = TakeWriter ();
            w.SerializeOpcode (Opcodes.C_ITEM_DROP);
            w.SerializeInt32 ((int) id);
            w.SerializeVector3Int (pos);
            w.SerializeUInt8 ((byte) heading);
            return w;
        }
    }
}
