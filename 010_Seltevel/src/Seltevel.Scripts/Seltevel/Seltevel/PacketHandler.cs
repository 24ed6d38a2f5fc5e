/*
 * Handles the client side of the connection protocol. OnStartSender opens with a version packet
 * carrying a fresh 12-byte client key; the server's version reply supplies its own key, and the
 * pair builds the connection's cipher. OnPacket reads one opcode per message and hands the reader
 * to a handler that must consume the fields in wire order. Player and map info packets store ids
 * in fields, and item info packets compare against them to fill the avatar, inventory and map
 * slots of ItemManager, so those slots are set whichever of the two packets arrives first.
 */
using System;
using System.IO;
using AlvoVel;
using Seltevel.NetPack;
using UnityEngine;

namespace Seltevel {
    public class PacketHandler {
        const string TAG = nameof(PacketHandler);
        public readonly ClientConnection conn;

        public PacketHandler (ClientConnection client) {
            this.conn = client;
        }
        /// <summary>
        /// Generated by OnStartSender and held until the version reply combines it with the server
        /// key, so that reply must follow OnStartSender.
        /// </summary>
        byte[] clientKey;
        DateTime serverLocalTime;
        DateTime serverUtcTime;
        DateTime responseLocalTime;
        DateTime responseUtcTime;
        DateTime sendLocalTime;
        DateTime sendUtcTime;
        private string serverName;
        private string serverVersionString;
        private int serverVersionCode;
        string roomId;
        /// <summary>
        /// These ids stay 0 until S_PLAYER_INFO arrives, after which OnPacketItemInfo matches
        /// incoming items against them.
        /// </summary>
        int avatarId;
        int inventoryId;
        int mapInventoryId;
        byte roomLoading;
        private int mapId;
        private bool complete;

        public void OnStartSender () {
            clientKey = AesCipher.MakeRandomBytes (12);
            sendUtcTime = DateTime.UtcNow;
            // Both times come from one UTC reading, so the local and UTC fields describe the same
            // instant.
            sendLocalTime = sendUtcTime.ToLocalTime ();
            conn.Send (C_VersionPacket.Take (clientKey, conn.AccessToken, conn.UserId, sendLocalTime, sendUtcTime));
        }

        public void OnStartReader () {

        }
        public void OnDisconnect () {

        }
        public void OnPacket (BinaryReader reader) {
            Opcodes op = default;
            reader.SerializeOpcode(ref op);

            switch (op) {
                // Unknown opcodes are dropped without reading the rest of the message.
                default:
                    return;

                case Opcodes.S_VERSION_INFO:
                    OnPacketVersionInfo(reader);
                    break;

                case Opcodes.DISCONNECT:
                    OnPacketDisconnect(reader);
                    break;

                case Opcodes.MESSAGE:
                    OnPacketMessage(reader);
                    break;

                case Opcodes.S_ROOM_INFO:
                    OnPacketRoomInfo(reader);
                    break;

                case Opcodes.S_PLAYER_INFO:
                    OnPacketPlayerInfo(reader);
                    break;

                case Opcodes.S_MAP_INFO:
                    OnPacketMapInfo(reader);
                    break;

                case Opcodes.S_ITEM_INFO:
                    OnPacketItemInfo(reader);
                    break;

                case Opcodes.S_ITEM_TRANSFORM:
                    OnPacketItemTransform(reader);
                    break;

                case Opcodes.S_ITEM_MOVE:
                    OnPacketItemMove(reader);
                    break;

                case Opcodes.S_ITEM_DELETE:
                    OnPacketItemDelete(reader);
                    break;

                case Opcodes.ACTION: {
                    OnPacketAction(reader);
                    break;
                }
            }
        }

        private void OnPacketVersionInfo (BinaryReader reader) {
            // The arrival time is taken before any field is parsed.
            responseUtcTime = DateTime.UtcNow;
            responseLocalTime = responseUtcTime.ToLocalTime ();

            reader.SerializeBytes (12, out var serverKey);
            reader.SerializeString (out serverName);
            reader.SerializeString (out serverVersionString);
            reader.SerializeInt32 (out serverVersionCode);
            reader.SerializeDateMs (ref serverLocalTime);
            reader.SerializeDateMs (ref serverUtcTime);
            // Server key first, client key second; HasVersionPacket is set only once the cipher
            // exists.
            conn.Cipher = new AesCipher (serverKey, clientKey);
            conn.HasVersionPacket = true;
        }

        void OnPacketDisconnect (BinaryReader reader) {
            reader.SerializeString (out var msg);
            SLog.Error (TAG, msg);
        }

        void OnPacketRoomInfo (BinaryReader reader) {
            // Uses BinaryReader directly: one progress byte, then a length-prefixed string.
            conn.RoomLoadingProgress = reader.ReadByte ();
            conn.RoomId = reader.ReadString ();
        }

        private void OnPacketPlayerInfo (BinaryReader reader) {

            reader.SerializeInt32 (out avatarId);
            reader.SerializeInt32 (out inventoryId);
            reader.SerializeInt32 (out mapInventoryId);

            // Items not known yet reach these slots later through OnPacketItemInfo, which checks
            // ids against the fields just read.
            ItemManager.main.CurrentAvatar = ItemManager.main.FindById<AvatarInstance> (avatarId);
            ItemManager.main.MainInventory = ItemManager.main.FindById<InventoryInstance> (inventoryId);
            ItemManager.main.MapInventory = ItemManager.main.FindById<InventoryInstance> (mapInventoryId);
        }

        private void OnPacketItemInfo (BinaryReader reader) {
            // The kind is read even for known items, because it precedes the id on the wire and
            // Create needs it for new ones.
            reader.SerializeString (out var kind);

            reader.SerializeInt32 (out int id);
            ItemInstance obj = ItemManager.main.FindById (id);

            // A new item is fully deserialized before AddItem, so the manager receives it filled;
            // a known item is updated in place.
            if (obj == null) {
                obj = ItemInstance.Create (kind, id);
                obj.OnDeserialize (reader);
                ItemManager.main.AddItem (obj);
            } else {
                obj.OnDeserialize (reader);
            }

            // Only the first matching id is assigned, and the direct casts throw
            // InvalidCastException if the item's type does not fit the slot.
            if (id == avatarId) {
                ItemManager.main.CurrentAvatar = (AvatarInstance)obj;
            } else if (id == inventoryId) {
                ItemManager.main.MainInventory = (InventoryInstance)obj;
            } else if (id == mapInventoryId) {
                ItemManager.main.MapInventory = (InventoryInstance)obj;
            } else if (id == mapId) {
                ItemManager.main.CurrentMap = (MapInstance)obj;
            }
        }

        private void OnPacketItemTransform (BinaryReader reader) {
            reader.SerializeInt32 (out int id);
            reader.SerializeVector3Int (out var pos);
            reader.SerializeVector3Int (out var size);
            // Every field is read before the lookup, so a missing item still consumes its whole
            // message.
            reader.SerializeUInt8 (out byte heading);
            var obj = ItemManager.main.FindById (id);
            if (obj == null) {
                SLog.Warn (TAG, $"Not found item {id}");
                return;
            }
            obj.Pos.Value = pos;
            obj.Size.Value = size;
            obj.Heading.Value = (Heading)heading;
        }

        private void OnPacketItemMove (BinaryReader reader) {
            reader.SerializeInt32 (out int id);
            reader.SerializeVector3Int (out var before);
            reader.SerializeVector3Int (out var pos);
            reader.SerializeUInt8 (out byte heading);
            var obj = ItemManager.main.FindById (id);
            if (obj == null) {
                SLog.Warn (TAG, $"Not found item {id}");
                return;
            }
            // Items with a move behaviour get only the target position; heading is applied only
            // when the item is placed directly.
            var move = obj.GetBehaviour<ItemMoveBehaviour> ();
            if (move != null) {
                move.MoveTo (pos, false, false);
            } else {
                obj.Pos.Value = pos;
                obj.Heading.Value = (Heading)heading;
            }
        }
        private void OnPacketItemDelete (BinaryReader reader) {
            reader.SerializeInt32 (out int id);
            ItemManager.main.RemoveItem (id);
        }

        private void OnPacketMapInfo (BinaryReader reader) {
            // Stored so a later S_ITEM_INFO for this id also sets CurrentMap.
            reader.SerializeInt32 (out mapId);
            reader.SerializeBool (out complete);

            ItemManager.main.CurrentMap = ItemManager.main.FindById<MapInstance> (mapId);

            // The loading switch runs through CoroutineHelper while this thread polls every
            // millisecond until it finishes, so no further packet is handled before the stage has
            // begun or ended loading.
            var t = CoroutineHelper.Run (() => {
                if (complete) {
                    StageManager.main.EndLoading ();
                } else {
                    StageManager.main.BeginLoading ();
                }
            }, default);
            while (t.IsCompleted == false) {
                System.Threading.Thread.Sleep (1);
            }
            if (complete == false) {
                // When loading begins, the handler waits a further 500 ms, holding back the next
                // packet by at least that long.
                System.Threading.Thread.Sleep (500);
            }
        }

        private void OnPacketMessage (BinaryReader s) {
            byte type;
            string message;
            s.SerializeUInt8 (out type);
            s.SerializeString (out message);

            // Types 1 and 4 bold the whole line, the others only the prefix; a type above 4 is
            // read and ignored.
            switch (type) {
                case 0:
                {
                    SLog.Debug ($"<b>[SERVER]</b> {message}");
                    break;
                }
                case 1: // INFO
                {
                    SLog.Debug ($"<b>[SERVER] {message}</b>");
                    break;
                }
                case 2: // WARN
                {
                    SLog.Warn ($"<b>[SERVER]</b> {message}");
                    break;
                }
                case 3: // ERROR
                {
                    SLog.Error ($"<b>[SERVER]</b> {message}");
                    break;
                }
                case 4: // BLOCK
                {
                    SLog.Error ($"<b>[SERVER] {message}</b>");
                    break;
                }
            }
        }

        private void OnPacketAction (BinaryReader s) {
            s.SerializeUInt8 (out var type);
            s.SerializeString (out var uri);
            s.SerializeString (out var action);

            // Only URIs beginning with "@UI/" lead to navigation. Cutting "@UI".Length = 3
            // characters keeps the slash, so "@UI/Shop" opens page "/Shop", which is also
            // registered with the loading page before navigation starts.
            if (uri.StartsWith ("@UI/")) {
                var page_path = uri.Substring ("@UI".Length);
                Pages_InGame_Loading.AddAfterLoadPage (page_path);
                UIManager.main.navigator.Go (page_path, EPageNavigationFlags.LockCanvas).ContinueLogException ();
            }
        }


    }
}
