/*
 * Builds a texture change message: one content id, then a count and that many integer and string
 * token pairs.
 */
using System;
using System.Collections.Generic;
using Seltevel.NetPack;

namespace Seltevel {
    public class C_ItemChangeTexturePacket : NetworkPacket<C_ItemChangeTexturePacket> {
        public static SWriter Take(int contentId, IList<KeyValuePair<int, string>> tokens) {
            var writer = TakeWriter();
			writer.SerializeOpcode(Opcodes.C_ITEM_CHANGE_TEXTURE);
			writer.SerializeInt32(contentId);
			// The count takes one byte, so the list's size is sent modulo 256.
			writer.SerializeUInt8((byte)tokens.Count);
			for (int i = 0; i < tokens.Count; i++) {
				writer.SerializeInt32(tokens[i].Key);
				writer.SerializeString(tokens[i].Value);
			}
			return writer;
		}
    }
}
