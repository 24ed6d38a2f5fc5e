/*
 * Builds the client move message for an item: opcode, id, both grid positions and a one-byte
 * heading.
 */
using System.Diagnostics.CodeAnalysis;
using Seltevel.NetPack;
using UnityEngine;

namespace Seltevel {
    public class C_MovePacket : NetworkPacket<C_MovePacket> {
        public static SWriter Take (InstanceId id, Vector3Int beforePos, Vector3Int movePos, Heading head) {
            var w = TakeWriter ();
            w.SerializeOpcode (Opcodes.C_ITEM_MOVE);
            w.SerializeInt32 ((int) id);
            // The previous position precedes the target, the same order PacketHandler reads for
            // S_ITEM_MOVE.
            w.SerializeVector3Int (beforePos);
            w.SerializeVector3Int (movePos);
            w.SerializeUInt8 ((byte) head);
            return w;
        }
    }

}
