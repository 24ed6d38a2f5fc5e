/*
 * Builds the client action message: opcode, one type byte, the URI string and the action string.
 */
using Seltevel.NetPack;

namespace Seltevel {
    public class C_ActionPacket : NetworkPacket<C_ActionPacket> {
        public static SWriter Take(byte type, string uri, string action = null) {
            var writer = TakeWriter();
			writer.SerializeOpcode(Opcodes.ACTION);
			writer.SerializeUInt8(type);
			writer.SerializeString(uri);
			// A null action is sent as an empty string.
			writer.SerializeString(action ?? "");
			return writer;
		}
    }
}
