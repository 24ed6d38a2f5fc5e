/*
 * Builds the client disconnect message: the disconnect opcode followed by one string holding the
 * given message.
 */
using Seltevel.NetPack;

namespace Seltevel {
    public class C_DisconnectPacket : NetworkPacket<C_DisconnectPacket> {
        public static SWriter Take(string message) {
            var writer = TakeWriter();
			writer.SerializeOpcode(Opcodes.DISCONNECT);
			writer.SerializeString(message);
			return writer;
		}
    }
}
