/*
 * Builds the pick-up message, which carries only the opcode and the item id as a 32-bit integer.
 */
using System.Diagnostics.CodeAnalysis;
using Seltevel.NetPack;

namespace Seltevel {
    /// <summary>
    /// 아이템 줍기
    /// </summary>
    public class C_ItemPickPacket : NetworkPacket<C_ItemPickPacket> {
        public static SWriter Take(InstanceId id) {
            var w = TakeWriter ();
            w.SerializeOpcode (Opcodes.C_ITEM_PICK);
            w.SerializeInt32 ((int) id);
            return w;
        }
    }
}
