/*
 * Builds the opening handshake message: opcode, a fixed 12-byte key, access token, user id,
 * current language, client version string and code, then local and UTC send times in milliseconds.
 */
using System;
using Seltevel.NetPack;

namespace Seltevel {
    public class C_VersionPacket : NetworkPacket<C_VersionPacket> {
        public static SWriter Take(byte[] key, string accessToken, string userId, DateTime local, DateTime utc) {
            var writer = TakeWriter();
			writer.SerializeOpcode(Opcodes.C_VERSION);
			// Exactly 12 bytes, the length of the key PacketHandler generates.
			writer.SerializeBytes(12, key);
			writer.SerializeString(accessToken);
			writer.SerializeString(userId);
			writer.SerializeString(Localize.GetLanguage());
			writer.SerializeString(ClientSetting.main.VersionString);
			writer.SerializeInt32(ClientSetting.main.VersionCode);
			writer.SerializeDateMs(local);
			writer.SerializeDateMs(utc);
			return writer;
		}
    }
}
