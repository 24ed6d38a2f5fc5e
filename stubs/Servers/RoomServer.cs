// Stand-in for the game server: rooms over TCP on 127.0.0.1 in the NetPack protocol, played from room-seed.json, state in memory.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Seltevel.NetPack;
using UnityEngine;

namespace Seltevel.Servers;

/// <summary>
/// The room server the web API's room entries name. It speaks the client's own protocol (the program's Opcodes, ciphers,
/// SWriter and field serializers): a frame is a u16 length (IndexCipher) and a payload padded to 16 bytes, IndexCipher'd
/// until S_VERSION_INFO, AES after it. C_VERSION must carry an access token the web API gave for that user. Each room
/// is built from the seed (map, ground with tiles, map inventory, furniture); each user gets an avatar from the init
/// items the web API holds for it (its base, else the one its parts' ClassId names) and a main inventory holding the seed's inventory furniture. Items in a user's main
/// inventory are seen by that user only; an avatar by everyone in the room while its user is there.
/// </summary>
public sealed class RoomServer : IDisposable
{
    sealed class Texture { public int Id; public string Target, Src; }

    sealed class Item
    {
        public int Id, ParentId;
        public string Kind, Name = "", AssetPath = "", Owner, MapId;
        public Vector3Int Pos, Size;
        public byte Heading;
        public List<Texture> Textures = new();
        public float Radius;
        public List<(int Id, JsonNode Part)> Parts = new();
        public float[] Weights = [];
        public List<Item> Tiles = new();
        public byte[] Indices = [], TileRots = [];
    }

    sealed class Room
    {
        public string Id;
        public Item Map, MapInventory;
        public readonly Dictionary<int, Item> Items = new();
        public readonly List<Player> Players = new();
        public readonly Dictionary<string, (Item Avatar, Item Inventory)> Users = new();
    }

    sealed class Player
    {
        public TcpClient Client;
        public NetworkStream Stream;
        public AesCipher Cipher;
        public string UserId;
        public Room Room;
        public Item Avatar, Inventory;
    }

    readonly TcpListener listener;
    readonly MinezaWebApi webApi;
    readonly JsonNode seed;
    readonly object gate = new();
    readonly Dictionary<string, Room> rooms = new();
    int lastId;

    /// <summary>Each line the server logs (joins, refusals, the ACTIONs recorded).</summary>
    public event Action<string> Logged;
    /// <summary>The ACTION packets the players sent, oldest first.</summary>
    public readonly List<(string UserId, string Uri, string Action)> Actions = new();
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public RoomServer(int port, MinezaWebApi webApi)
    {
        this.webApi = webApi;
        seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "room-seed.json")));
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = LogCollector.AcceptLoop(listener, client => Serve(new Player { Client = client, Stream = client.GetStream() }));
    }

    public void Dispose()
    {
        listener.Stop();
        lock (gate) foreach (var player in rooms.Values.SelectMany(r => r.Players).ToList()) player.Client.Dispose();
    }

    /// <summary>Sends the user an ACTION (an "@UI/…" uri opens that page in the client).</summary>
    public void Action(string userId, string uri, string action = "")
    {
        lock (gate)
            foreach (var player in rooms.Values.SelectMany(r => r.Players).Where(p => p.UserId == userId))
                Send(player, Opcodes.ACTION, w => { w.SerializeUInt8((byte)EActionRequestType.Default); w.SerializeString(uri); w.SerializeString(action); });
    }

    async Task Serve(Player player)
    {
        try
        {
            if (!await Hello(player)) return;
            while (true)
            {
                using var reader = await Read(player);
                Opcodes op = default;
                reader.SerializeOpcode(ref op);
                lock (gate)
                    if (!Handle(player, op, reader)) return;
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException or SocketException) { }
        finally
        {
            lock (gate) Leave(player);
            player.Client.Dispose();
        }
    }

    void Log(string line) => Logged?.Invoke(line);

    // ---- the version exchange and joining -------------------------------------------------------------

    async Task<bool> Hello(Player player)
    {
        using var reader = await Read(player);
        Opcodes op = default;
        reader.SerializeOpcode(ref op);
        if (op != Opcodes.C_VERSION) return false;
        reader.SerializeBytes(12, out var clientKey);
        reader.SerializeString(out var token);
        reader.SerializeString(out var userId);
        var join = webApi.Join(token);
        if (join?.UserId != userId)
        {
            Log($"room: refused an access token for {userId}");
            Send(player, Opcodes.DISCONNECT, w => w.SerializeString("The access token is not valid"));
            return false;
        }
        var serverKey = AesCipher.MakeRandomBytes(12);
        var now = DateTime.UtcNow;
        Send(player, Opcodes.S_VERSION_INFO, w =>
        {
            w.SerializeBytes(12, serverKey);
            w.SerializeString("room stand-in");
            w.SerializeString("1.0.0.0");
            w.SerializeInt32(1);
            w.SerializeDateMs(now.ToLocalTime());
            w.SerializeDateMs(now);
        });
        player.Cipher = new AesCipher(serverKey, clientKey);
        lock (gate) Join(player, userId, join.Value.RoomId);
        return true;
    }

    void Join(Player player, string userId, string roomId)
    {
        var room = RoomOf(roomId);
        foreach (var old in room.Players.Where(p => p.UserId == userId).ToList())
        {
            Send(old, Opcodes.DISCONNECT, w => w.SerializeString("Joined from another connection"));
            Leave(old);
            old.Client.Dispose();
        }
        if (!room.Users.TryGetValue(userId, out var mine))
            room.Users[userId] = mine = (NewAvatar(room, userId), NewInventory(room, userId));
        (player.UserId, player.Room, player.Avatar, player.Inventory) = (userId, room, mine.Avatar, mine.Inventory);
        room.Players.Add(player);
        Log($"room: {userId} joined room '{room.Id}'");

        Send(player, Opcodes.S_ROOM_INFO, w => { w.SerializeUInt8(100); w.SerializeString(room.Id); });
        Send(player, Opcodes.S_MAP_INFO, w => { w.SerializeInt32(room.Map.Id); w.SerializeBool(false); });
        foreach (var item in room.Items.Values.Where(i => Sees(player, i)).OrderBy(i => Depth(room, i))) SendItem(player, item);
        Send(player, Opcodes.S_PLAYER_INFO, w => { w.SerializeInt32(player.Avatar.Id); w.SerializeInt32(player.Inventory.Id); w.SerializeInt32(room.MapInventory.Id); });
        Send(player, Opcodes.S_MAP_INFO, w => { w.SerializeInt32(room.Map.Id); w.SerializeBool(true); });
        foreach (var other in room.Players.Where(p => p != player))
        {
            SendItem(other, player.Avatar);
            Send(other, Opcodes.MESSAGE, w => { w.SerializeUInt8(1); w.SerializeString($"{userId} came in"); });
        }
    }

    void Leave(Player player)
    {
        var room = player.Room;
        if (room == null || !room.Players.Remove(player)) return;
        Log($"room: {player.UserId} left room '{room.Id}'");
        foreach (var other in room.Players) Send(other, Opcodes.S_ITEM_DELETE, w => w.SerializeInt32(player.Avatar.Id));
    }

    // ---- what the players send ------------------------------------------------------------------------

    /// <summary>Answers one packet; false ends the connection.</summary>
    bool Handle(Player player, Opcodes op, BinaryReader r)
    {
        var room = player.Room;
        switch (op)
        {
            case Opcodes.C_ITEM_MOVE:
            {
                r.SerializeInt32(out int id);
                r.SerializeVector3Int(out var before);
                r.SerializeVector3Int(out var to);
                r.SerializeUInt8(out byte heading);
                if (id != player.Avatar.Id) break;
                (player.Avatar.Pos, player.Avatar.Heading) = (to, heading);
                foreach (var other in room.Players.Where(p => p != player))
                    Send(other, Opcodes.S_ITEM_MOVE, w => { w.SerializeInt32(id); w.SerializeVector3Int(before); w.SerializeVector3Int(to); w.SerializeUInt8(heading); });
                break;
            }
            case Opcodes.C_ITEM_PICK:
            {
                r.SerializeInt32(out int id);
                if (!room.Items.TryGetValue(id, out var item) || item.ParentId != room.Map.Id || item.Kind != "Furniture") break;
                var seen = room.Players.Where(p => p != player).ToList();
                item.ParentId = player.Inventory.Id;
                SendItem(player, item);
                foreach (var other in seen) Send(other, Opcodes.S_ITEM_DELETE, w => w.SerializeInt32(id));
                break;
            }
            case Opcodes.C_ITEM_DROP:
            {
                r.SerializeInt32(out int id);
                r.SerializeVector3Int(out var pos);
                r.SerializeUInt8(out byte heading);
                if (!room.Items.TryGetValue(id, out var item) || (item.ParentId != player.Inventory.Id && item.ParentId != room.MapInventory.Id)) break;
                (item.ParentId, item.Pos, item.Heading) = (room.Map.Id, pos, heading);
                foreach (var p in room.Players) SendItem(p, item);
                break;
            }
            case Opcodes.C_ITEM_CHANGE_TEXTURE:
            {
                r.SerializeInt32(out int id);
                r.SerializeUInt8(out byte count);
                var changes = Enumerable.Range(0, count).Select(_ => (Id: r.ReadInt32(), Src: r.ReadString())).ToList();
                if (!room.Items.TryGetValue(id, out var item) || !Sees(player, item)) break;
                foreach (var (texId, src) in changes)
                    if (item.Textures.Find(t => t.Id == texId) is Texture texture) texture.Src = src;
                foreach (var p in room.Players.Where(p => Sees(p, item))) SendItem(p, item);
                break;
            }
            case Opcodes.ACTION:
            {
                r.SerializeUInt8(out byte _);
                r.SerializeString(out var uri);
                r.SerializeString(out var action);
                Actions.Add((player.UserId, uri, action));
                Log($"room: {player.UserId} action {uri} {action}");
                break;
            }
            case Opcodes.DISCONNECT:
                r.SerializeString(out var message);
                Log($"room: {player.UserId} disconnects: {message}");
                return false;
        }
        return true;
    }

    // ---- the room and its items -----------------------------------------------------------------------

    Room RoomOf(string roomId)
    {
        if (rooms.TryGetValue(roomId, out var room)) return room;
        room = rooms[roomId] = new Room { Id = roomId };
        var map = seed["Map"];
        room.Map = Add(room, new Item { Kind = "Map", Name = (string)map["Name"], AssetPath = (string)map["AssetPath"] ?? "", Size = V3(map["Size"]) });
        room.MapInventory = Add(room, new Item { Kind = "Inventory", AssetPath = (string)seed["Inventory"], MapId = room.Map.Id.ToString() });
        var ground = seed["Ground"];
        var rows = ground["Rows"].AsArray().Select(row => (string)row).ToArray();
        Add(room, new Item
        {
            Kind = "Ground", ParentId = room.Map.Id, Size = V3(ground["Size"]), AssetPath = (string)ground["AssetPath"] ?? "",
            Tiles = ground["Tiles"].AsArray().Select(path => new Item { Id = ++lastId, Kind = "Tile", AssetPath = (string)path }).ToList(),
            Indices = rows.SelectMany(row => row.Select(c => (byte)(c - '0'))).ToArray(),
            TileRots = new byte[rows.Sum(row => row.Length)],
        });
        foreach (var piece in seed["Furniture"].AsArray().Where(f => (bool?)f["InInventory"] != true))
            Add(room, Furniture(piece, room.Map.Id));
        return room;
    }

    Item NewAvatar(Room room, string userId)
    {
        var avatar = seed["Avatar"];
        var (items, weights) = webApi.InitItems(userId);
        var item = new Item
        {
            Kind = "Avatar", Owner = userId, Name = userId, ParentId = room.Map.Id, Pos = V3(avatar["Pos"]), Size = V3(avatar["Size"]),
            Radius = (float)avatar["Radius"], Weights = weights,
        };
        foreach (var init in items)
        {
            var contents = JsonNode.Parse((string)init["Item"]["Contents"]);
            switch ((string)init["Item"]["Type"])
            {
                case "Avatar": item.AssetPath = (string)contents["Path"]; break;
                case "AvatarParts": item.Parts.Add((++lastId, contents)); break;
            }
        }
        if (item.AssetPath == "" && item.Parts.Count > 0 && webApi.CatalogueItem((string)item.Parts[0].Part["ClassId"]) is JsonNode avatarBase)
            item.AssetPath = (string)JsonNode.Parse((string)avatarBase["Item"]["Contents"])["Path"];
        return Add(room, item);
    }

    Item NewInventory(Room room, string userId)
    {
        var inventory = Add(room, new Item { Kind = "Inventory", Owner = userId, AssetPath = (string)seed["Inventory"], MapId = "" });
        foreach (var piece in seed["Furniture"].AsArray().Where(f => (bool?)f["InInventory"] == true))
            Add(room, Furniture(piece, inventory.Id));
        return inventory;
    }

    Item Furniture(JsonNode piece, int parentId) => new Item
    {
        Kind = "Furniture", ParentId = parentId, Name = (string)piece["Name"], AssetPath = (string)piece["AssetPath"],
        Pos = V3(piece["Pos"]), Size = V3(piece["Size"]), Heading = (byte)piece["Heading"],
        Textures = piece["Textures"].AsArray().Select(t => new Texture { Id = ++lastId, Target = (string)t["Target"], Src = (string)t["Src"] }).ToList(),
    };

    Item Add(Room room, Item item)
    {
        if (item.Id == 0) item.Id = ++lastId;
        room.Items[item.Id] = item;
        return item;
    }

    static Vector3Int V3(JsonNode node) => node == null ? default : new Vector3Int((int)node[0], (int)node[1], (int)node[2]);

    /// <summary>Whether the player sees the item: not in another user's main inventory, not an avatar whose user is away.</summary>
    bool Sees(Player player, Item item)
    {
        var room = player.Room;
        for (var i = item; i != null; i = room.Items.GetValueOrDefault(i.ParentId))
        {
            if (i.Owner == null || i.Owner == player.UserId) continue;
            if (i.Kind == "Inventory" || !room.Players.Any(p => p.UserId == i.Owner)) return false;
        }
        return true;
    }

    static int Depth(Room room, Item item)
    {
        int depth = 0;
        for (var i = item; room.Items.TryGetValue(i.ParentId, out var parent); i = parent) depth++;
        return depth;
    }

    // ---- the wire -------------------------------------------------------------------------------------

    /// <summary>S_ITEM_INFO: the kind, the id and the body as ItemInstance.OnDeserialize and its kinds read it.</summary>
    void SendItem(Player player, Item item) => Send(player, Opcodes.S_ITEM_INFO, w =>
    {
        w.SerializeString(item.Kind);
        w.SerializeInt32(item.Id);
        w.SerializeInt32(item.ParentId);
        w.SerializeString(item.Name);
        w.SerializeString("");
        w.SerializeString("");
        w.SerializeBool(false);
        w.SerializeUInt8(0);
        w.SerializeUInt8(0);
        w.SerializeUInt8(0);
        w.SerializeVector3Int(item.Pos);
        w.SerializeVector3Int(item.Size);
        w.SerializeUInt8(item.Heading);
        WriteInternal(w, item);
        switch (item.Kind)
        {
            case "Avatar":
                w.SerializeFloat(item.Radius);
                w.SerializeUInt8((byte)item.Parts.Count);
                foreach (var (id, part) in item.Parts)
                {
                    w.SerializeInt32(id);
                    WriteInternal(w, new Item { Kind = "AvatarParts", AssetPath = (string)part["Path"] });
                    w.SerializeString((string)part["ClassId"]);
                    w.SerializeBool((bool)part["IsSkin"]);
                    w.SerializeBool((bool)part["IsRoot"]);
                    w.SerializeUInt8((byte)(int)part["HairId"]);
                    w.SerializeInt32((int)part["Cat"]);
                    w.SerializeInt32((int)part["BodyFlags"]);
                    w.SerializeInt32((int)part["PartsFlag"]);
                }
                w.SerializeUInt8((byte)item.Weights.Length);
                foreach (var weight in item.Weights) w.SerializeHalf(weight);
                break;
            case "Ground":
                w.SerializeUInt8((byte)item.Tiles.Count);
                foreach (var tile in item.Tiles)
                {
                    w.SerializeInt32(tile.Id);
                    WriteInternal(w, tile);
                }
                w.SerializeBytesUInt8(item.Indices);
                w.SerializeBytesUInt8(item.TileRots);
                break;
            case "Inventory":
                w.SerializeString(item.MapId);
                break;
        }
    });

    /// <summary>The asset path, and for the model kinds the textures (id, target child, source).</summary>
    static void WriteInternal(BinaryWriter w, Item item)
    {
        w.SerializeString(item.AssetPath);
        if (item.Kind is "Map" or "Ground" or "Inventory") return;
        w.SerializeUInt8((byte)item.Textures.Count);
        foreach (var texture in item.Textures)
        {
            w.SerializeInt32(texture.Id);
            w.SerializeString(texture.Target);
            w.SerializeString(texture.Src);
        }
    }

    /// <summary>Writes a packet to the player, framed as ClientConnection.Send frames it.</summary>
    static void Send(Player player, Opcodes op, Action<SWriter> write)
    {
        var writer = SWriter.Take();
        try
        {
            writer.SerializeOpcode(op);
            write(writer);
            lock (player) player.Stream.Write(Frame(writer, player.Cipher));
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException) { }
        finally { writer.Release(); }
    }

    /// <summary>
    /// A written packet framed as ClientConnection.Send frames it: padded to 16, the length IndexCipher'd, the payload
    /// IndexCipher'd until the key is agreed (a null cipher), AES'd after it. The tests' second player frames with it too.
    /// </summary>
    public static byte[] Frame(SWriter writer, AesCipher cipher)
    {
        var stream = (MemoryStream)writer.BaseStream;
        int size = (int)stream.Length - SWriter.HeaderSize;
        size += (16 - size % 16) % 16;
        stream.SetLength(size + SWriter.HeaderSize);
        var buffer = stream.ToArray();
        buffer[0] = (byte)size;
        buffer[1] = (byte)(size >> 8);
        IndexCipher.Encryption(buffer, 0, SWriter.HeaderSize);
        if (cipher == null) IndexCipher.Encryption(buffer, SWriter.HeaderSize, size);
        else
        {
            var encrypted = new byte[size];
            cipher.Encrypt(buffer, SWriter.HeaderSize, size, ref encrypted);
            System.Buffer.BlockCopy(encrypted, 0, buffer, SWriter.HeaderSize, size);
        }
        return buffer;
    }

    /// <summary>Reads one frame as ClientConnection.RunReader does and hands back its payload, the opcode first.</summary>
    public static async Task<byte[]> ReadFrame(Stream stream, AesCipher cipher)
    {
        var header = new byte[SWriter.HeaderSize];
        await stream.ReadExactlyAsync(header);
        IndexCipher.Decryption(header, 0, header.Length);
        var payload = new byte[header[0] | header[1] << 8];
        await stream.ReadExactlyAsync(payload);
        if (cipher == null) IndexCipher.Decryption(payload, 0, payload.Length);
        else
        {
            var plain = new byte[payload.Length];
            cipher.Decrypt(payload, 0, payload.Length, ref plain);
            payload = plain;
        }
        return payload;
    }

    static async Task<BinaryReader> Read(Player player) => new BinaryReader(new MemoryStream(await ReadFrame(player.Stream, player.Cipher)), Encoding.UTF8);
}
