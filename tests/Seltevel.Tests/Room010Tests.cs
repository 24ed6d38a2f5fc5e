/*
 * Runs the boot scene against a local web API server and room server and checks life in the room:
 * joining, the item tree, loaded views, walking, pickup and drop, server actions, texture changes,
 * other players, rejoining and the avatar model. RoomFixture builds the servers once for the whole
 * class, signs a user up and gets it into the room. Bot speaks the room protocol for a second
 * player over its own socket and queues what the server sends. Every test first calls InRoom,
 * since all tests share one room and whatever earlier tests left in it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using MINEZA;
using Seltevel.NetPack;
using Seltevel.Servers;
using UnityEngine;
using Xunit;
using static Seltevel.Tests.Frames;

namespace Seltevel.Tests
{
    /// <summary>The boot scene against the web API and the room server stand-ins, with a user whose avatar is made, in the room.</summary>
    public sealed class RoomFixture : IDisposable
    {
        /// <summary>
        /// App owns the boot scene and the web API server; it is built before the room server,
        /// which takes App.Server.
        /// </summary>
        public readonly AppFixture App = new AppFixture();
        public readonly RoomServer Room;

        public RoomFixture()
        {
            Room = new RoomServer(0, App.Server);
            // The web API server gets the room server's port before startup is awaited.
            App.Server.RoomPort = Room.Port;
            Assert.True(Until(() => App.Startup.IsInitialized), "the start did not finish");
            var app = RApp.DefaultInstance;
            Assert.True(Wait(app.User.SignUpAnonymousAsync(true, "Kid")));
            // The two weights given here are read back, rounded, by the item-tree and avatar
            // tests.
            Assert.True(Wait(app.Item.InitItem("me", new[] { 1, 400000100, 100000100, 200000100, 300000100 }, new[] { 0.5f, 0.25f })));
            // A 2×2 photo, so the texture test's 3×2 upload can be told apart by its width.
            Assert.True(Wait(app.User.UploadPhotoAsync(new Texture2D(2, 2))));
            Wait(UserManager.main.UpdateUsers(true));
        }

        public void Dispose()
        {
            // The room server is disposed before the app whose server it was built with.
            Room.Dispose();
            App.Dispose();
        }

        /// <summary>A second player's entry: a new account signed up on its own app, and the room entry the web API gives it.</summary>
        public Bot Bot(string name)
        {
            // A new Guid gives this app its own identity, so the bot signs up as a separate
            // account.
            var app = new RApp(App.Server.Address, "seltevel-test", "1.0.0.0", Guid.NewGuid().ToString("N"));
            Assert.True(Wait(app.InitAsync()));
            Assert.True(Wait(app.User.SignUpAnonymousAsync(true, name)));
            Assert.True(Wait(app.Item.InitItem("me", new[] { 1 }, new float[0])));
            // JoinAsync yields the access token that the room server accepts for this user.
            var join = Wait(app.Game.JoinAsync("me", ""));
            return new Bot(Room.Port, join.Result.AccessToken, app.User.CurrentUser.Id) { UserId = app.User.CurrentUser.Id };
        }
    }

    /// <summary>
    /// A second player for the tests: the protocol spoken with the program's own packets, writer and ciphers over a socket,
    /// every packet the server sends kept as (opcode, its fields).
    /// </summary>
    public sealed class Bot : IDisposable
    {
        readonly TcpClient client = new TcpClient();
        readonly NetworkStream stream;
        /// <summary>
        /// The bot's 12 random bytes, sent in the version packet and combined with the server's 12
        /// bytes from S_VERSION_INFO to build the cipher.
        /// </summary>
        readonly byte[] key = AesCipher.MakeRandomBytes(12);
        /// <summary>
        /// Null until S_VERSION_INFO arrives; the reader thread sets it, and Send reads it.
        /// </summary>
        AesCipher cipher;
        public string UserId;
        /// <summary>
        /// Each packet as its opcode and a reader over the bytes after the opcode; adding stops
        /// when the read loop ends.
        /// </summary>
        public readonly BlockingCollection<(Opcodes op, BinaryReader fields)> Received = new BlockingCollection<(Opcodes, BinaryReader)>();

        public Bot(int port, string token, string userId)
        {
            client.Connect("127.0.0.1", port);
            stream = client.GetStream();
            // The version packet carries the key, the token, the user id and the local and UTC
            // times; reading starts only after it is sent.
            Send(C_VersionPacket.Take(key, token, userId, DateTime.Now, DateTime.UtcNow));
            // A background thread, so a blocked read does not keep the test process alive.
            new System.Threading.Thread(Read) { IsBackground = true }.Start();
        }

        public void Send(SWriter writer)
        {
            // Framed with whatever cipher is current at the moment of sending.
            stream.Write(RoomServer.Frame(writer, cipher));
            writer.Release();
        }

        void Read()
        {
            try
            {
                while (true)
                {
                    // Blocks until a whole frame is read; the payload's first byte is the opcode.
                    var payload = RoomServer.ReadFrame(stream, cipher).GetAwaiter().GetResult();
                    // The reader starts at offset 1, past the opcode, and reads strings as UTF-8.
                    var reader = new BinaryReader(new MemoryStream(payload, 1, payload.Length - 1), Encoding.UTF8);
                    // The cipher is built from the server's 12 bytes and the bot's key before the
                    // packet is queued, so the frames read after it use that cipher.
                    if ((Opcodes)payload[0] == Opcodes.S_VERSION_INFO) cipher = new AesCipher(reader.ReadBytes(12), key);
                    Received.Add(((Opcodes)payload[0], reader));
                }
            }
            catch (Exception) { Received.CompleteAdding(); }
        }

        /// <summary>The next packet of the kind (others passed over), frames running meanwhile; fails after 10 s.</summary>
        public BinaryReader Next(Opcodes op)
        {
            BinaryReader found = null;
            // Takes queued packets until one has the opcode, throwing away the others, which are
            // then lost to later calls; Until runs frames between tries and gives up after 10.
            Assert.True(Until(() => { while (found == null && Received.TryTake(out var packet)) if (packet.op == op) found = packet.fields; return found != null; }, 10), $"no {op}");
            return found;
        }

        public void Dispose() => client.Dispose();
    }

    /// <summary>010's room: joining the room server, mirroring its items, walking, picking up and dropping, the in-game pages.</summary>
    [Collection("Engine")]
    public class Room010Tests : IClassFixture<RoomFixture>
    {
        readonly RoomFixture room;
        public Room010Tests(RoomFixture room) => this.room = room;

        static ItemManager Items => ItemManager.main;
        static PageNavigator Navigator => UIManager.main.navigator;

        /// <summary>In the room, on the hub, every item's view loaded.</summary>
        static void InRoom()
        {
            // Waits for the in-game page, no stage load in progress, every map child loaded and
            // the avatar loaded; the message lists what is still pending.
            Assert.True(Until(() => Navigator.CurrentPage is Pages_InGame && !StageManager.main.IsLoading
                && Items.CurrentMap.Children.All(i => i.IsLoaded) && Items.CurrentAvatar.IsLoaded), $"the room did not load: {Navigator.CurrentPage} {StageManager.main.IsLoading} {string.Join(",", Items.CurrentMap?.Children.Where(i => !i.IsLoaded).Select(i => i.ToString()) ?? new string[0])} {Items.CurrentAvatar?.IsLoaded}");
            // Then compares the avatar's position 20 frames apart until it stops changing, so a
            // walk started by an earlier test has ended.
            Assert.True(Until(() => { var at = Items.CurrentAvatar.Pos.Value; EngineHost.Frames(20); return Items.CurrentAvatar.Pos.Value == at; }), "the avatar did not stop");
        }

        /// <summary>The avatars on the map (copied again when the reader thread adds one meanwhile).</summary>
        static AvatarInstance[] Avatars()
        {
            // Retried at once with no delay until one copy gets through.
            while (true)
                try { return Items.CurrentMap.Children.OfType<AvatarInstance>().ToArray(); }
                catch (InvalidOperationException) { }
        }

        static FurnitureInstance OnMap(string name) => Items.CurrentMap.Children.OfType<FurnitureInstance>().FirstOrDefault(f => f.Name.Value == name);
        static GameObject View(ItemInstance item) => (GameObject)item.UnityObject.Value;
        static Vector2 ScreenPoint(Vector3 world) => StageCamera.main.cam.WorldToScreenPoint(world);

        /// <summary>An item as the server's S_ITEM_INFO brings it in, under the parent.</summary>
        static ItemInstance Spawn(string kind, int id, string path, ItemInstance parent)
        {
            // Builds the item locally under the parent's id and registers it with ItemManager;
            // callers remove it by id in finally.
            var item = ItemInstance.Create(kind, id);
            item.ParentId.Value = parent.Id.Value;
            item.AssetPath.Value = path;
            Items.AddItem(item);
            return item;
        }

        [Fact]
        public void Join_LoadsTheRoom_ThenTheLoadingPageLeavesForTheHub()
        {
            InRoom();
            // Either the loading page or the hub must have been reported to the server as an
            // action.
            Assert.True(room.Room.Actions.Any(a => a.Uri == "@UI/Pages/InGame/Loading") || room.Room.Actions.Any(a => a.Uri == "@UI/"), "no page change reached the server");
            // The avatar stands at (50, 0, 30), its position on the server.
            Assert.Equal(new Vector3Int(50, 0, 30), Items.CurrentAvatar.Pos.Value);
        }

        [Fact]
        public void Items_MirrorTheServersTree()
        {
            InRoom();
            var map = Items.CurrentMap;
            Assert.Contains(map.Children, i => i is GroundInstance);
            Assert.Contains(map.Children, i => i == Items.CurrentAvatar);
            Assert.Single(Items.MainInventory.Children, i => i.Name.Value == "Box");
            // The inventory child looked up by id names MainInventory as its parent, so the lookup
            // and the parent link agree.
            Assert.Same(Items.MainInventory, Items.FindById<FurnitureInstance>(Items.MainInventory.Children[0].Id.Value).Parent.Value);
            // MapInventory names the current map by its id in string form.
            Assert.Equal(Items.CurrentMap.Id.ToString(), Items.MapInventory.MapId);
            // Rounded to 3 places, since the stored weights need not equal 0.5 and 0.25 exactly.
            Assert.Equal(new[] { 0.5f, 0.25f }, Items.CurrentAvatar.Weights.Value.Select(w => (float)Math.Round(w, 3)));
        }

        [Fact]
        public void Views_AreLoadedWithTheirBehaviours_TexturesApplied_TheGroundLaidAsTiles()
        {
            InRoom();
            var lamp = OnMap("Lamp");
            Assert.NotNull(View(lamp).GetComponent<FurnitureBehaviour>());
            Assert.Same(View(Items.CurrentMap).transform, View(lamp).transform.parent);
            // The lamp's view sits directly under the map's view, at world (2, 0, 8).
            Assert.Equal(new Vector3(2f, 0f, 8f), View(lamp).transform.position);
            var blank = lamp.Children.OfType<TextureInstance>().Single();
            // The texture loads asynchronously; once it has loaded, the lamp's Body renderer shows
            // it.
            Assert.True(Until(() => blank.IsLoaded && View(lamp).transform.Find("Body").GetComponent<Renderer>().material.mainTexture == blank.UnityObject.Value), "the lamp's texture was not applied");
            Assert.NotNull(View(Items.CurrentAvatar).GetComponent<AvatarBehaviour>());
            Assert.NotNull(View(Items.CurrentAvatar).GetComponent<ItemMoveBehaviour>());
            // The inventory has a view, but it is inactive.
            Assert.False(View(Items.MainInventory).activeSelf);

            var ground = Items.CurrentMap.Children.OfType<GroundInstance>().Single();
            // 100 tiles, laid out 10 by 10.
            Assert.True(Until(() => View(ground).GetComponentsInChildren<TileBehaviour>().Length == 100), "the tiles were not laid");
            var tiles = View(ground).GetComponentsInChildren<TileBehaviour>();
            // A tile's local x and z give its cell as z*10+x; for x=3 and z=2 that is 23, and the
            // 0.5 makes a position such as 22.9999 truncate to 23. Indices maps the cell to a tile
            // item, which must be the one the tile holds.
            Assert.All(tiles, t => Assert.Same(ground.Tiles[ground.Indices.Value[(int)(t.transform.localPosition.z * 10 + t.transform.localPosition.x + 0.5f)]], t.item));
        }

        [Fact]
        public void TouchOnTheGround_WalksTheAvatarStepByStep_TheOtherPlayerSeesItAndTheCameraFollows()
        {
            InRoom();
            using var bot = room.Bot("Walker");
            Assert.True(Until(() => Avatars().Count(a => a.IsLoaded) == 2), "the other player did not come in");
            var avatar = Items.CurrentAvatar;
            var from = avatar.Pos.Value;
            // Ten cells along z from the avatar, turned into the world point that is touched on
            // screen.
            var target = ItemManager.ServerToWorldPosition(from + new Vector3Int(0, 0, 10));
            Assert.True(EngineHost.Touch(ScreenPoint(target)));
            // The bot sees the avatar's move as its id, then the from and to positions as three
            // ints each.
            var move = bot.Next(Opcodes.S_ITEM_MOVE);
            Assert.Equal((int)avatar.Id, move.ReadInt32());
            var before = new Vector3Int(move.ReadInt32(), move.ReadInt32(), move.ReadInt32());
            var step = new Vector3Int(move.ReadInt32(), move.ReadInt32(), move.ReadInt32()) - before;
            // Each sent move is a single step of at most one cell along x and z, such as (0, 0,
            // 1), and never zero.
            Assert.True(Math.Abs(step.x) <= 1 && Math.Abs(step.z) <= 1 && step != default(Vector3Int), $"a step of {step}");
            // The walk ends within 1.5 cells of the target.
            Assert.True(Until(() => Vector3.Distance(avatar.Pos.Value, from + new Vector3Int(0, 0, 10)) <= 1.5f), $"the avatar stopped at {avatar.Pos.Value}");
            Assert.True(Until(() => (StageCamera.main.transform.position - View(avatar).transform.position).magnitude < 0.1f), "the camera did not follow");

            var other = Avatars().Single(a => a != avatar);
            var at = other.Pos.Value;
            // The bot moves its own avatar one cell along x with heading 90, and the local copy
            // must follow.
            bot.Send(C_MovePacket.Take(other.Id, at, at + new Vector3Int(1, 0, 0), Heading.Compress(90)));
            Assert.True(Until(() => other.Pos.Value == at + new Vector3Int(1, 0, 0)), "the other player's move was not seen");
            // A disconnect from the bot removes its avatar from the map.
            bot.Send(C_DisconnectPacket.Take("bye"));
            Assert.True(Until(() => !Items.CurrentMap.Children.Contains(other)), "the other player's avatar stayed");
        }

        [Fact]
        public void ContextMenu_PicksUpFurnitureIntoTheInventory_TheInventoryPageListsAndDropsIt_AFurnitureTapToggles()
        {
            InRoom();
            var chair = OnMap("Chair");
            var body = View(chair).transform.Find("Body").GetComponent<Animator>();
            // Touching the centre of the chair's collider opens the context menu and turns on its
            // Body animator's On flag.
            Assert.True(EngineHost.Touch(ScreenPoint(View(chair).GetComponent<Collider>().bounds.center)));
            Assert.True(Until(() => UIStageContextMenu.main.ui.activeSelf), "the context menu did not open");
            Assert.True(body.GetBool("On"));
            // Pickup moves the chair under MainInventory, takes it off the map and hides its view.
            Assert.True(EngineHost.Tap(UIStageContextMenu.main.ui.transform.Find("Pickup").gameObject));
            Assert.True(Until(() => chair.Parent.Value == Items.MainInventory), "the chair was not picked up");
            Assert.DoesNotContain(chair, Items.CurrentMap.Children);
            Assert.True(Until(() => !View(chair).activeInHierarchy), "the picked-up chair stayed in the room");

            Wait(Navigator.Go("/Pages/InGame/Inventory"));
            var page = Assert.IsType<Pages_InGame_Inventory>(Navigator.CurrentPage);
            Assert.True(Until(() => room.Room.Actions.Any(a => a.Uri == "@UI/Pages/InGame/Inventory")), "the page change was not sent");
            // The slots are the btn elements under #itemContainer; only active ones count as
            // shown.
            var slots = page.Context.SelectFirst("#itemContainer").Select("btn");
            Assert.Equal(new[] { "Box", "Chair" }, slots.Where(b => b.gameObject.activeSelf).Select(b => ((ItemInstance)b.GetData("item")).Name.Value).OrderBy(n => n));
            var chairSlot = slots.Single(b => b.GetData("item") == chair);
            // The chair's slot icon has the width of the icon capture system's size.
            Assert.Equal(IconCaptureSystem.main.size.x, chairSlot.SelectFirst(".icon").GetComponent<UnityEngine.UI.Image>().sprite.texture.width);
            // The .cache0 value must come to show 30, read from the server.
            Assert.True(Until(() => page.Context.SelectFirst(".cache0 .value").GetAttribute("text") == "30"), "the tickets read from the server are not shown");

            // Selecting the chair's slot and tapping #use drops it back onto the map within 3
            // units of the avatar.
            Assert.True(EngineHost.Tap(chairSlot.gameObject));
            Assert.True(EngineHost.Tap(page.Context.SelectFirst("#use").gameObject));
            var avatar = Items.CurrentAvatar;
            Assert.True(Until(() => chair.Parent.Value == Items.CurrentMap), "the chair was not dropped");
            Assert.True(Vector3.Distance(chair.Pos.Value, avatar.Pos.Value) <= 3f, $"dropped at {chair.Pos.Value}, the avatar at {avatar.Pos.Value}");
            Assert.DoesNotContain(chair, Items.MainInventory.Children);
            Assert.True(Until(() => View(chair).activeInHierarchy && View(chair).transform.position == ItemManager.ServerToWorldPosition(chair.Pos.Value)), "the dropped chair is not in the room");
            // Back to the hub for the next test.
            Wait(Navigator.Go("/"));
        }

        [Fact]
        public void ServerActions_OpenPages_AndATokenTheWebApiDidNotGiveIsRefused()
        {
            InRoom();
            // The server sends the user an action; the client opens the inventory page in
            // response.
            room.Room.Action(UserManager.main.ActiveUser.Id, "@UI/Pages/InGame/Inventory");
            Assert.True(Until(() => Navigator.CurrentPage is Pages_InGame_Inventory), "the server's action opened no page");
            var echoes = room.Room.Actions.Count(a => a.Uri == "@UI/Pages/InGame/Inventory");
            Wait(Navigator.Go("/"));
            Assert.True(Until(() => Navigator.CurrentPage is Pages_InGame));

            string said = null;
            Application.LogCallback onLog = (message, stack, type) => { if (message.Contains("access token")) said = message; };
            Application.logMessageReceivedThreaded += onLog;
            try
            {
                // A connection with the right user id but a token the web API never issued;
                // AccessToken is not public, so it is set through reflection.
                var forged = new ClientConnection { UserId = UserManager.main.ActiveUser.Id };
                typeof(ClientConnection).GetField("AccessToken", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(forged, "forged");
                Wait(forged.ConnectAsync("127.0.0.1", room.Room.Port));
                // The server refuses it: the connection stops running and the log names the
                // invalid token.
                Assert.True(Until(() => !forged.IsRun), "the forged token was not refused");
                Assert.Contains("The access token is not valid", said);
            }
            finally { Application.logMessageReceivedThreaded -= onLog; }
            // The real session's avatar is still loaded after the refused connection.
            Assert.True(Items.CurrentAvatar.IsLoaded);
        }

        [Fact]
        public void ATextureChange_ReSendsTheItem_WithTheNewPicture()
        {
            InRoom();
            var app = RApp.DefaultInstance;
            // A 3×2 photo, unlike the fixture's 2×2 one, so the width check below sees the new
            // picture.
            Assert.True(Wait(app.User.UploadPhotoAsync(new Texture2D(3, 2))));
            Wait(app.User.UpdateAsync(true));
            var lamp = OnMap("Lamp");
            var texture = lamp.Children.OfType<TextureInstance>().Single();
            // Asks the server to put the photo URL on the lamp's texture; the item comes back with
            // the same TextureInstance showing the new picture.
            StageManager.main.Send(C_ItemChangeTexturePacket.Take(lamp.Id.Value, new[] { new System.Collections.Generic.KeyValuePair<int, string>(texture.Id.Value, app.User.CurrentUser.PhotoUrl) }));
            Assert.True(Until(() => View(lamp).transform.Find("Body").GetComponent<Renderer>().material.mainTexture?.width == 3), "the new picture was not applied");
            Assert.Same(texture, lamp.Children.OfType<TextureInstance>().Single());
            // Set back to Blank so later tests see the lamp's starting texture.
            StageManager.main.Send(C_ItemChangeTexturePacket.Take(lamp.Id.Value, new[] { new System.Collections.Generic.KeyValuePair<int, string>(texture.Id.Value, "Items/Textures/Blank") }));
            Assert.True(Until(() => texture.AssetPath.Value == "Items/Textures/Blank" && View(lamp).transform.Find("Body").GetComponent<Renderer>().material.mainTexture == texture.UnityObject.Value), "the seed's picture was not applied again");
        }

        [Fact]
        public void AnotherPlayer_IsAnnouncedByAServerMessage_AndItsAvatarIsNotUploadedAsMyPicture()
        {
            InRoom();
            var app = RApp.DefaultInstance;
            // Frames and an update run before PhotoUrl is read, so an upload still pending settles
            // first.
            EngineHost.Frames(30);
            Wait(app.User.UpdateAsync(true));
            var mine = app.User.CurrentUser.PhotoUrl;
            string told = null;
            // The server's [SERVER] message names the newcomer's id.
            Application.LogCallback onLog = (message, stack, type) => { if (message.Contains("[SERVER]")) told = message; };
            Application.logMessageReceivedThreaded += onLog;
            using var bot = room.Bot("Visitor");
            Assert.True(Until(() => Avatars().Count(a => a.IsLoaded) == 2 && told != null), "the other player did not come in");
            Application.logMessageReceivedThreaded -= onLog;
            Assert.Contains(bot.UserId + " came in", told);
            EngineHost.Frames(30);
            Wait(app.User.UpdateAsync(true));
            // Another player's avatar coming in leaves this user's photo unchanged.
            Assert.Equal(mine, app.User.CurrentUser.PhotoUrl);
        }

        [Fact]
        public void JoiningFromAnotherConnection_DisconnectsThisOne_WhichLeavesTheRoomOnTheMainThread()
        {
            InRoom();
            var me = UserManager.main.ActiveUser.Id;
            // A second join for the same user; the Bot connecting with its token takes the session
            // over.
            var join = Wait(RApp.DefaultInstance.Game.JoinAsync("me", ""));
            var leftOn = -1;
            // Records the thread on which the active user changes.
            Action<UserManager, AppUser, AppUser> onUser = (m, before, after) => leftOn = System.Threading.Thread.CurrentThread.ManagedThreadId;
            UserManager.main.onChangedActiveUser += onUser;
            try
            {
                using (new Bot(room.Room.Port, join.Result.AccessToken, me))
                    Assert.True(Until(() => UserManager.main.ActiveUser == null && StageManager.main.Connection == null), "the session did not end");
                // The change ran on the test's own thread, not on the connection's reader thread.
                Assert.Equal(System.Threading.Thread.CurrentThread.ManagedThreadId, leftOn);
            }
            finally { UserManager.main.onChangedActiveUser -= onUser; }
            var ground = Items.CurrentMap.Children.OfType<GroundInstance>().Single();
            // The tiles are copied so that keeping them through the rejoin can be checked.
            var tiles = ground.Tiles.ToArray();
            // Updating the users joins the room again, which passes through the loading page.
            Wait(UserManager.main.UpdateUsers(true));
            Assert.True(Until(() => Navigator.CurrentPage is Pages_InGame_Loading), "the room was not joined again");
            InRoom();
            Assert.Equal(tiles, ground.Tiles);
            // The ground has two children after the rejoin.
            Assert.Equal(2, ground.Children.Count);
        }

        [Fact]
        public void TheAvatar_IsBuiltFromTheServersPartsAndWeights()
        {
            InRoom();
            var avatar = Items.CurrentAvatar;
            // The four parts, in the order the server sent them.
            Assert.Equal(new[] { "Avatars/Parts/Body", "Avatars/Parts/HairShort", "Avatars/Parts/TShirt", "Avatars/Parts/Pants" }, avatar.Parts.Select(p => p.AssetPath.Value));
            var model = View(avatar).GetComponent<MIDERIX.CharacterModel>();
            // The model has put on all four parts and finished processing.
            Assert.True(Until(() => model.Parts.Count == 4 && !model.IsProcessing), $"the avatar has {model.Parts.Count} parts");
            Assert.Equal(new[] { 0.5f, 0.25f }, model.Weights.Select(w => (float)Math.Round(w.Value, 3)));
            Assert.NotNull(View(avatar).GetComponent<AvatarBehaviour>().GetBone(HumanBodyBones.Head));

            // A part added and removed again before it loads; once it has loaded, it must not be
            // put on.
            var removed = new AvatarPartsInstance { Id = 9051, ClassId = "avatar-basic" };
            removed.AssetPath.Value = "Avatars/Parts/Hoodie";
            avatar.Parts.Add(removed);
            avatar.Parts.Remove(removed);
            Assert.True(Until(() => removed.IsLoaded));
            EngineHost.Frames(30);
            Assert.True(Until(() => !model.IsProcessing));
            Assert.False(model.Parts.Contains(removed), "the removed part was put on");
        }

        [Fact]
        public void AnAvatarViewWithoutItsModel_FailsEachRefreshOnce()
        {
            InRoom();
            var failed = 0; // a third failure is thrown out of the refresh's catch, so that a loop that never yields ends
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception && stack.Contains("RefreshInternal") && ++failed == 3) throw new InvalidOperationException("the refresh failed again"); };
            Application.logMessageReceived += onLog;
            try
            {
                // An Avatar item given a furniture asset path, so its view lacks the avatar's
                // model.
                var avatar = Spawn("Avatar", 9007, "Items/Furniture/Box", Items.CurrentMap);
                Assert.True(Until(() => avatar.IsLoaded));
                EngineHost.Frames(30);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                // Removed in finally, so the broken avatar does not stay on the map.
                Items.RemoveItem(9007);
            }
            Assert.InRange(failed, 1, 2); // the refresh its weights start and the one its view starts
        }

        [Fact]
        public void AFurnitureTheServerMoves_StandsAtTheDestination_AndANewPathReplacesItsView()
        {
            InRoom();
            var box = Spawn("Furniture", 9011, "Items/Furniture/Box", Items.CurrentMap);
            try
            {
                Assert.True(Until(() => box.IsLoaded), "the box did not load");
                var to = box.Pos.Value + new Vector3Int(10, 0, 0);
                // Builds an S_ITEM_MOVE the way the server would: opcode, id, from, to, then one
                // byte 0.
                var packet = new MemoryStream();
                var writer = new BinaryWriter(packet);
                writer.SerializeOpcode(Opcodes.S_ITEM_MOVE);
                writer.SerializeInt32(9011);
                writer.SerializeVector3Int(box.Pos.Value);
                writer.SerializeVector3Int(to);
                writer.SerializeUInt8(0);
                packet.Position = 0;
                // Fed straight to the connection's handler on this thread, so the move is applied
                // before OnPacket returns.
                StageManager.main.Connection.Handler.OnPacket(new BinaryReader(packet));
                // A furniture move sets the destination at once, with no stepping.
                Assert.Equal(to, box.Pos.Value);

                var old = View(box);
                // A new path loads a new view and destroys the old one, which Unity's == then
                // reports as null.
                box.AssetPath.Value = "Items/Furniture/Chair";
                Assert.True(Until(() => box.IsLoaded && View(box) != old && old == null), "the old view stayed");
                // Moves made after the swap reach the new view.
                box.Pos.Value += new Vector3Int(0, 0, 10);
                Assert.True(Until(() => View(box).transform.position == ItemManager.ServerToWorldPosition(box.Pos.Value)), "the new view did not move");
                Assert.Equal(ItemManager.ServerToWorldPosition(to), old.transform.position);
            }
            finally { Items.RemoveItem(9011); }
        }

        [Fact]
        public void TheInventoryPage_ShrinkingFrom13Items_ShowsNoRemovedItem()
        {
            InRoom();
            // Tops MainInventory up to exactly 13 with empty-path furniture; with 2 items already
            // there, 11 are added, with ids 9370 to 9380.
            var added = Enumerable.Range(0, 13 - Items.GetInventoryItems().Count()).Select(i => Spawn("Furniture", 9370 + i, "", Items.MainInventory)).ToList();
            try
            {
                Wait(Navigator.Go("/Pages/InGame/Inventory"));
                var page = Assert.IsType<Pages_InGame_Inventory>(Navigator.CurrentPage);
                ElementManagement.IElement[] Shown() => page.Context.SelectFirst("#itemContainer").Select("btn").Where(b => b.gameObject.activeSelf).ToArray();
                Assert.True(Until(() => Shown().Length == 13), "the 13 items are not shown");
                // Removing the last added item brings the shown count down to 12, and no shown
                // slot keeps that item.
                Items.RemoveItem(added.Last().Id);
                Assert.True(Until(() => Shown().Length == 12), $"{Shown().Length} items shown");
                Assert.DoesNotContain(Shown(), b => b.GetData("item") == added.Last());
            }
            finally
            {
                // All added items are removed and the page closed, even when an assert has failed.
                foreach (var item in added) Items.RemoveItem(item.Id);
                Wait(Navigator.Go("/"));
            }
        }
    }
}
