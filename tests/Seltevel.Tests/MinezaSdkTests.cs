/*
 * Drives the MINEZA SDK through its public controllers against a local web API server and checks
 * what each call returns and what the SDK then holds locally. Each test builds apps with NewApp,
 * App or Anonymous. Those helpers record every app so that Dispose can release the apps and then
 * the server. Most calls are awaited through Wait and read as a MinezaResponse: the response is
 * either converted to bool for success or its Status is compared with a ResultStatus. A few tests
 * use two apps that share one sign-in, through ToClone, to show that a change made by one app
 * reaches the other after an update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LitJson;
using MINEZA;
using MINEZA.Utils;
using Seltevel.Servers;
using UnityEngine;
using Xunit;
using static Seltevel.Tests.Frames;

namespace Seltevel.Tests
{
    /// <summary>001_sample: the MINEZA SDK's jobs, through its own code, against the web API stand-in on 127.0.0.1.</summary>
    [Collection("Engine")]
    public class MinezaSdkTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so every test gets its own
        /// server and none of its data carries over.
        /// </summary>
        readonly MinezaWebApi server = new MinezaWebApi(0, 5200);
        /// <summary>
        /// Holds every app a helper creates, so that Dispose can release each of them.
        /// </summary>
        readonly List<RApp> apps = new List<RApp>();

        public void Dispose()
        {
            // Apps are disposed while the server is still running; the server is disposed last.
            foreach (var app in apps) app.Dispose();
            server.Dispose();
        }

        RApp NewApp(string key = null, Uri host = null)
        {
            // The host defaults to this test's server. The key defaults to a fresh GUID in "N"
            // form, 32 hex digits, so apps do not share a key unless a test passes the same one
            // twice.
            var app = new RApp(host ?? server.Address, "seltevel-test", "1.0.0.0", key ?? Guid.NewGuid().ToString("N"));
            apps.Add(app);
            return app;
        }

        RApp App(string key = null)
        {
            var app = NewApp(key);
            // Only init is run here, so the returned app is not signed in; tests that need an
            // Unauthorized result start from this.
            Assert.True(Wait(app.InitAsync()));
            return app;
        }

        RApp Anonymous(string name)
        {
            var app = App();
            // Passes true as the first argument, the same flag that the Dispose test sets to true
            // for the key whose session survives.
            Assert.True(Wait(app.User.SignUpAnonymousAsync(true, name)));
            return app;
        }

        // ---- the app ------------------------------------------------------------------------------------

        [Fact]
        public void InitializeDefault_ReadsTheAppProperties_OrFailsWithoutAServer()
        {
            // DefaultInstance is static and shared by the whole process, so the finally block
            // disposes it even when an assertion fails. The Engine collection keeps these tests
            // from running in parallel.
            try
            {
                Assert.True(Wait(RApp.InitializeDefaultAsync(server.Address, "seltevel-test", "1.0.0.0")));
                Assert.True(RApp.InitializedDefault);
                Assert.Equal("1.0.0.0", RApp.DefaultInstance.AppProperties.GetString("Version"));
                // The property set comes from the server: Version matches the value passed in, and
                // "addressable" is absent.
                Assert.False(RApp.DefaultInstance.AppProperties.TryGetValue("addressable", out _));
                Assert.False(RApp.DefaultInstance.IsAuthenticated);

                // A failed init to a closed port reports NetworkError and clears
                // InitializedDefault, even though the earlier init succeeded.
                var failed = Wait(RApp.InitializeDefaultAsync(Loopback.ClosedPort(), "seltevel-test", "1.0.0.0"));
                Assert.Equal(ResultStatus.NetworkError, failed.Status);
                Assert.False(RApp.InitializedDefault);
            }
            finally { RApp.DefaultInstance?.Dispose(); }
        }

        [Fact]
        public void UpdateAll_RefreshesEveryController_AndStopsAtTheUserWhenNoOneIsSignedIn()
        {
            // A fresh app that is not signed in makes UpdateAll fail with Unauthorized at the user
            // step.
            Assert.Equal(ResultStatus.Unauthorized, Wait(App().UpdateAll()).Status);

            var app = Anonymous("Before");
            // The clone gets a key of its own but the same signed-in user, so its rename and
            // property write change the data that app reads.
            var other = app.ToClone(Guid.NewGuid().ToString("N"));
            apps.Add(other);
            Assert.True(Wait(other.InitAsync()));
            Assert.True(Wait(other.User.SetUserAsync(other.User.CurrentUser, "After")));
            Assert.True(Wait(other.UserProperty.Put("cache0", 5)));

            // The display name "After" and cache0 = 5 were written only through the clone, so they
            // show up in app only after UpdateAll(true) reloads the User and UserProperty
            // controllers.
            Assert.True(Wait(app.UpdateAll(true)));
            Assert.Equal("After", app.User.CurrentUser.DisplayName);
            Assert.Equal(5, app.UserProperty.GetInt("cache0"));
        }

        [Fact]
        public void Dispose_KeepsOnlyAPersistentSessionForTheNextAppWithTheSameKey()
        {
            // Both keys get random suffixes so that no earlier run's session can match them; i = 0
            // signs up with the first flag true and i = 1 with it false.
            var keys = new[] { "kept-" + Guid.NewGuid().ToString("N"), "session-" + Guid.NewGuid().ToString("N") };
            for (int i = 0; i < 2; i++)
            {
                var app = App(keys[i]);
                Assert.True(Wait(app.User.SignUpAsync(i == 0, keys[i] + "@localhost", "pw", keys[i] + "@localhost", "Name")));
                app.Dispose();
                // A new app built with the same key starts authenticated only when the disposed
                // app had signed up with the flag true.
                Assert.Equal(i == 0, App(keys[i]).IsAuthenticated);
            }
        }

        [Fact]
        public void Session_BeginsAtInit_BeatsAtTheServersInterval_AndSendsEvents()
        {
            server.SessionInterval = 1;
            // A session update from an app that has never run InitAsync gets NotFound, because the
            // session starts at init.
            Assert.Equal(ResultStatus.NotFound, Wait(NewApp().Session.UpdateAsync()).Status);

            var app = App();
            Until(() => app.Session.IsUpdated, 15, sleepMs: 5);
            Assert.True(app.Session.IsInitialized);
            Assert.True(app.Session.IsUpdated);
            Assert.Equal(1, app.Session.UpdateInterval);
            // The session's device id equals the one stored under "deviceId" in Configs.
            Assert.Equal(app.Session.DeviceId, Configs.GetString("deviceId"));

            Assert.True(Wait(app.Session.Event("page", "open", "/Pages/Auth/SignIn")));
            // An event whose action is only a space is rejected with BadRequest.
            Assert.Equal(ResultStatus.BadRequest, Wait(app.Session.Event("page", " ", "x")).Status);
        }

        // ---- accounts -----------------------------------------------------------------------------------

        [Fact]
        public void SignUp_ChecksTheId_SignsInAndOut_AndRefusesTakenIdsAndWrongPasswords()
        {
            var app = App();
            // Sign-up passes GenderType.Female, but the stored user reports GenderType.female.
            Assert.True(Wait(app.User.SignUpAsync(true, "kid@localhost", "pw", "kid@localhost", "Kid", GenderType.Female, new DateTime(2015, 3, 4))));
            Assert.True(app.IsAuthenticated);
            Assert.Equal(GenderType.female, app.User.CurrentUser.Gender);

            // Email checks ignore case: "KID@localhost" clashes with "kid@localhost".
            Assert.Equal(ResultStatus.DuplicatedField, Wait(app.User.ValidEmailAsync("KID@localhost")).Status);
            Assert.True(Wait(app.User.ValidEmailAsync("free@localhost")));
            // A second app that tries the same id is refused with DuplicatedField.
            Assert.Equal(ResultStatus.DuplicatedField, Wait(App().User.SignUpAsync(true, "kid@localhost", "x", "kid@localhost", "Other")).Status);

            Assert.True(Wait(app.User.SignOutAsync()));
            Assert.False(app.IsAuthenticated);
            // After sign-out, a wrong password gives NormalAccessFailed and leaves the app signed
            // out, so the next sign-in starts clean.
            Assert.Equal(ResultStatus.NormalAccessFailed, Wait(app.User.SignInAsync("kid@localhost", "wrong")).Status);
            Assert.True(Wait(app.User.SignInAsync("kid@localhost", "pw")));
            Assert.Equal("Kid", app.User.CurrentUser.DisplayName);
        }

        [Fact]
        public void AnonymousAccount_ConvertsToAnEmailAccount_AndIsDeletedOnlyWithItsName()
        {
            // An anonymous account starts with no password; converting it sets both the email and
            // the password.
            var app = Anonymous("Guest");
            Assert.False(app.User.CurrentUser.HasPassword);
            Assert.True(Wait(app.User.AccountConvertingAsync(app.User.CurrentUser, "guest@localhost", "pw")));
            Assert.True(app.User.CurrentUser.HasPassword);
            Assert.Equal("guest@localhost", app.User.CurrentUser.Email);
            // Converting an account that already has a password fails with BadRequest.
            Assert.Equal(ResultStatus.BadRequest, Wait(app.User.AccountConvertingAsync(app.User.CurrentUser, "again@localhost", "pw")).Status);

            // Deletion needs the account's current display name: "Someone" is refused and "Guest"
            // succeeds, after which the app is signed out and the email no longer signs in.
            Assert.Equal(ResultStatus.BadRequest, Wait(app.User.DeleteAccount(app.User.CurrentUser.Id, "Someone")).Status);
            Assert.True(Wait(app.User.DeleteAccount(app.User.CurrentUser.Id, "Guest")));
            Assert.False(app.IsAuthenticated);
            Assert.Equal(ResultStatus.NormalAccessFailed, Wait(app.User.SignInAsync("guest@localhost", "pw")).Status);
        }

        [Fact]
        public void SubAccount_IsAChildTheMasterManages_AndACloneCanSignInAsIt()
        {
            var parent = Anonymous("Parent");
            // Creating a sub-account does not switch the current user, which stays "Parent".
            var child = Wait(parent.User.SignUpSubAccountAsync(true, "Kid", GenderType.Male, new DateTime(2016, 1, 2)));
            Assert.True(child);
            Assert.Equal("Parent", parent.User.CurrentUser.DisplayName);

            var texture = new Texture2D(4, 2);
            texture.SetPixel(1, 1, Color.red);
            // The photo is uploaded for the child's id, so the parent's PhotoUrl stays null.
            Assert.True(Wait(parent.User.UploadPhotoAsync(texture, child.Result.Id)));
            Assert.Null(parent.User.CurrentUser.PhotoUrl);

            // After a relation update, the parent sees the child both as its only child and as its
            // only friend.
            Assert.True(Wait(parent.Relation.UpdateAsync(true)));
            Assert.Equal(child.Result.Id, parent.Relation.GetChildren().Single().UserId);
            Assert.Equal(child.Result.Id, parent.Relation.GetFriends().Single().TargetUserId);

            // The clone starts as the parent, then Relation.SignIn switches it to the child;
            // UpdateAll must run before CurrentUser shows "Kid".
            var clone = parent.ToClone(Guid.NewGuid().ToString("N"));
            apps.Add(clone);
            Assert.True(Wait(clone.InitAsync()));
            Assert.Equal(parent.User.CurrentUser.Id, clone.User.CurrentUser.Id);
            Assert.True(Wait(clone.Relation.SignIn(child.Result.Id)));
            Assert.True(Wait(clone.UpdateAll()));
            Assert.Equal("Kid", clone.User.CurrentUser.DisplayName);
            // The child's photo URL is served over plain HTTP, and its first four bytes are
            // compared with a fixed header.
            var png = new HttpClient().GetByteArrayAsync(clone.User.CurrentUser.PhotoUrl).Result;
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
            // Switching the clone does not touch the parent app, which still reads "Parent" after
            // its own update.
            Assert.True(Wait(parent.User.UpdateAsync()));
            Assert.Equal("Parent", parent.User.CurrentUser.DisplayName);

            var stranger = Anonymous("Stranger");
            // A user who is not the child's master can neither sign in as the child nor rename it.
            Assert.Equal(ResultStatus.NormalAccessFailed, Wait(stranger.Relation.SignIn(child.Result.Id)).Status);
            Assert.Equal(ResultStatus.NormalAccessFailed, Wait(stranger.User.SetUserAsync(child.Result, "Mine")).Status);
        }

        // ---- properties ---------------------------------------------------------------------------------

        [Fact]
        public void Properties_RefuseAWholeBatchForOneBadKey_AndReadOneKeyAsItsType()
        {
            // Property reads need a signed-in user; without one the result is Unauthorized.
            Assert.Equal(ResultStatus.Unauthorized, Wait(App().UserProperty.UpdateAsync()).Status);
            var app = Anonymous("Props");
            Assert.True(Wait(app.UserProperty.UpdateAsync()));

            var batch = new[] { new KeyValuePair<string, object>("age", 7), new KeyValuePair<string, object>("x", 2.0) };
            Assert.Equal(ResultStatus.DisableField, Wait(app.UserProperty.Put(batch)).Status);
            // A value of the wrong type for "age" is rejected, as is an Increase on "message".
            Assert.Equal(ResultStatus.BadRequest, Wait(app.UserProperty.Put("age", "seven")).Status);
            Assert.Equal(ResultStatus.BadRequest, Wait(app.UserProperty.Increase("message", 1)).Status);
            Assert.Equal(ResultStatus.NotFound, Wait(app.UserProperty.GetKeyAsync("nope")).Status);
            Assert.True(Wait(app.UserProperty.UpdateAsync()));
            Assert.Equal(1, app.UserProperty["age"]);

            // Worked example: Put 12 and then Increase by -6 leaves 6. Both the single-key read
            // and the local GetInt see it.
            Assert.True(Wait(app.UserProperty.Put("cache0", 12)));
            Assert.True(Wait(app.UserProperty.Increase("cache0", -6)));
            var read = Wait(app.UserProperty.GetKeyAsync("cache0"));
            Assert.True(read);
            Assert.Equal(6, read.Result);
            Assert.Equal(6, app.UserProperty.GetInt("cache0"));
        }

        // ---- documents ----------------------------------------------------------------------------------

        [Fact]
        public void Documents_FollowTheirPolicy_ListInEitherOrder_AndModifyWithFiles()
        {
            var writer = Anonymous("Writer");
            var reader = Anonymous("Reader");
            // Three documents are written in order with policies All, OnlyMe and Friend, and the
            // subject carries the index: "subject 0", "subject 1", "subject 2".
            var docs = new[] { PublicPolicy.All, PublicPolicy.OnlyMe, PublicPolicy.Friend }
                .Select((policy, i) => Wait(writer.Document.Write("private", "subject " + i, "{}", policy)).Result).ToArray();

            // Ascending creation order returns the documents in the order they were written.
            var oldest = Wait(writer.Document.GetList("private", 0, 10, RDocumentController.OrderBy.CREATE_DATE_ASC)).Result;
            Assert.Equal(docs.Select(d => d.Id), oldest.result.Select(d => d.Id));
            // Latest with a count of 2 returns docs[2] then docs[1]. totalCount still counts all 3
            // documents on the board.
            var newest = Wait(writer.Document.GetList("private", 0, 2, RDocumentController.OrderBy.Latest)).Result;
            Assert.Equal(new[] { docs[2].Id, docs[1].Id }, newest.result.Select(d => d.Id));
            Assert.Equal(3, newest.totalCount);

            // A user who is not a friend lists only the All document, cannot open the OnlyMe one
            // and cannot remove the writer's document.
            Assert.Equal(new[] { docs[0].Id }, Wait(reader.Document.GetList("private", 0, 10)).Result.result.Select(d => d.Id));
            Assert.Equal(ResultStatus.NormalAccessFailed, Wait(reader.Document.GetDocument(docs[1])).Status);
            Assert.Equal(ResultStatus.NormalAccessFailed, Wait(reader.Document.Remove("private", docs[0].Id)).Status);
            // Opening the document raises its ReadCount to 1; a plain read returns no Files.
            var read = Wait(reader.Document.GetDocument("private", docs[0].Id)).Result;
            Assert.Equal(1, read.ReadCount);
            Assert.Null(read.Files);

            // A reply to a parent id that does not exist gives DataNotExistServer, while an
            // unknown board gives NotFound.
            Assert.Equal(ResultStatus.DataNotExistServer, Wait(writer.Document.Write("private", "c", "c", parentId: "missing-document")).Status);
            Assert.Equal(ResultStatus.NotFound, Wait(writer.Document.Write("no-board", "s", "c")).Status);

            var files = new List<IWritableContent> { new BinaryWritableContent("a.json", new byte[] { 1, 2, 3 }) };
            var modified = Wait(writer.Document.Modify("private", docs[0].Id, null, "{\"v\":2}", null, null, null, files));
            Assert.True(modified);
            Assert.Equal("subject 0", modified.Result.Subject);
            Assert.Equal("{\"v\":2}", modified.Result.Content);
            Assert.Equal(3, Wait(writer.Document.GetDocument(docs[0], false, true)).Result.Files.Single().Size);
        }

        // ---- relations ----------------------------------------------------------------------------------

        [Fact]
        public void Relations_RequestIsDeniedCancelledThenAccepted_AndLoadIncrementally()
        {
            var parent = Anonymous("Parent");
            var kid = Anonymous("Kid");
            string parentId = parent.User.CurrentUser.Id, kidId = kid.User.CurrentUser.Id;
            // Each call sends a new request from kid to parent, with "mom" and "son" as the names
            // the two sides give each other.
            MinezaResponse<RUserRelationRequest> Ask() => Wait(kid.Relation.RequestAsync(parentId, RelationRequestType.Request, "mom", "son"));

            // The first request is denied by the parent and the second is cancelled by the kid.
            // The third stays open, so a fourth is refused with DuplicatedField.
            Assert.True(Wait(parent.Relation.ResponseDenyAsync(Ask().Result)));
            Assert.True(Wait(kid.Relation.ResponseCancelAsync(Ask().Result)));
            var request = Ask();
            Assert.Equal(ResultStatus.DuplicatedField, Ask().Status);
            // The kid's outgoing list and the parent's incoming list both show the open request.
            Assert.Equal(kidId, Wait(kid.Relation.GetRequestAsync()).Result.Request.Single().UserId);
            Assert.Equal("son", Wait(parent.Relation.GetResponseAsync()).Result.Response.Single().NameMeToTarget);
            // The requester cannot accept its own request. After the parent accepts it once, a
            // second accept gives DataNotExistServer.
            Assert.Equal(ResultStatus.NormalAccessFailed, Wait(kid.Relation.ResponseAcceptAsync(request.Result)).Status);
            Assert.True(Wait(parent.Relation.ResponseAcceptAsync(request.Result)));
            Assert.Equal(ResultStatus.DataNotExistServer, Wait(parent.Relation.ResponseAcceptAsync(request.Result)).Status);

            // Both sides reload with true. The parent then knows the kid as friend "son" and as
            // its child, and the kid knows the parent as "mom".
            Assert.True(Wait(parent.Relation.UpdateAsync(true)));
            Assert.True(Wait(kid.Relation.UpdateAsync(true)));
            var toKid = parent.Relation.GetFriends().Single();
            Assert.Equal(("son", kidId), (toKid.Name, parent.Relation.GetChildren().Single().UserId));
            Assert.Equal("mom", kid.Relation.GetFriends().Single().Name);

            // Follow and hide are set on the same friend entry. The updates with false still keep
            // the single child, and the kid's side lists the parent as a follower.
            Assert.True(Wait(parent.Relation.SetFollowAsync(toKid, true)));
            Assert.True(Wait(parent.Relation.SetHideAsync(toKid, true)));
            Assert.True(Wait(parent.Relation.UpdateAsync(false)));
            Assert.True(Wait(kid.Relation.UpdateAsync(false)));
            Assert.Equal(kidId, parent.Relation.GetFollows().Single().TargetUserId);
            Assert.Equal(kidId, parent.Relation.GetHideUsers().Single().TargetUserId);
            Assert.Single(parent.Relation.GetChildren());
            Assert.Equal(parentId, kid.Relation.GetFollowers().Single().UserId);

            // A Friend document opens for the accepted kid but not for a new stranger.
            var friendsOnly = Wait(parent.Document.Write("friend", "for friends", "hi", PublicPolicy.Friend)).Result;
            Assert.True(Wait(kid.Document.GetDocument(friendsOnly)));
            Assert.Equal(ResultStatus.NormalAccessFailed, Wait(Anonymous("Stranger").Document.GetDocument(friendsOnly)).Status);
        }

        // ---- items and rooms ----------------------------------------------------------------------------

        [Fact]
        public void Items_CatalogueStartingItemsAndImages()
        {
            var app = App();
            var catalogue = Wait(app.Item.GetInitAsync());
            Assert.True(catalogue);
            // The catalogue is readable before sign-in. This entry's Contents is a JSON string
            // whose "Path" field is read here.
            var hair = catalogue.Result.Single(i => i.Id == 101010100);
            Assert.Equal(("Hair", "AvatarParts"), (hair.Category, hair.Item.Type));
            Assert.Equal("Avatars/Parts/HairLong", JsonMapper.ToObject(hair.Item.Contents).GetString("Path"));

            // InitItem without a user gives Unauthorized. After sign-up it accepts every catalogue
            // id, and an id that is not in the catalogue, 7, gives BadRequest.
            Assert.Equal(ResultStatus.Unauthorized, Wait(app.Item.InitItem("me", new[] { hair.Id }, new float[0])).Status);
            Assert.True(Wait(app.User.SignUpAnonymousAsync(true, "Avatar")));
            Assert.True(Wait(app.Item.InitItem(app.User.CurrentUser.Id, catalogue.Result.Select(i => i.Id), new[] { 0.5f, 1f })));
            Assert.Equal(ResultStatus.BadRequest, Wait(app.Item.InitItem("me", new[] { 7 }, new float[0])).Status);

            var texture = new Texture2D(2, 2);
            // One texture is posted twice, once as image content and once as its encoded bytes;
            // the server returns a separate token for each.
            var tokens = Wait(app.Item.PostItemImage("101010100", new IWritableContent[] { new ImageWritableContent("a.png", texture), new BinaryWritableContent("b.png", texture.EncodeToPNG()) }));
            Assert.True(tokens);
            Assert.Equal(2, tokens.Result.Distinct().Count());
        }

        [Fact]
        public void Game_JoinGivesTheRoomServersEntryWithATokenForTheUser()
        {
            var app = App();
            // Joining needs a signed-in user.
            Assert.Equal(ResultStatus.Unauthorized, Wait(app.Game.JoinAsync()).Status);
            Assert.True(Wait(app.User.SignUpAnonymousAsync(true, "Player")));
            var join = Wait(app.Game.JoinAsync("me", "room-1"));
            Assert.True(join);
            Assert.Equal(("127.0.0.1", server.RoomPort), (join.Result.ServerIp, join.Result.ServerPort));
            // The server decodes the returned access token back to the joining user's id and the
            // room name.
            Assert.Equal((app.User.CurrentUser.Id, "room-1"), server.Join(join.Result.AccessToken));
        }

        // ---- the SDK's helpers --------------------------------------------------------------------------

        [Fact]
        public void Helpers_CoroutinesDictionaryDefaultsAndTaskExtensions()
        {
            int ran = 0;
            // Each coroutine adds one to ran after its delay. The second one is stopped right
            // after it starts, so after the frames only the first has counted.
            IEnumerator Later() { yield return CoroutineHelper.Delay(0.05f); ran++; }
            CoroutineHelper.StartCoroutine(Later());
            CoroutineHelper.StopCoroutine(CoroutineHelper.StartCoroutine(Later()));
            EngineHost.Frames(10);
            Assert.Equal(1, ran);

            var changes = new List<(ChangedType, string, string, string)>();
            // Changed handlers receive the change type, the key, the value before and the value
            // after.
            var dictionary = new PropertyDictionary<string>();
            dictionary.Changed += (type, key, before, after) => changes.Add((type, key, before, after));
            // Setting a default raises Added, from null to "ko". Assigning raises Updated, from
            // "ko" to "en". Remove raises Removed with the default "ko" as the new value, and
            // indexing then returns "ko".
            dictionary.SetDefaultValue("lang", "ko");
            dictionary["lang"] = "en";
            Assert.Equal("en", dictionary["lang"]);
            Assert.True(dictionary.Remove("lang"));
            Assert.Equal("ko", dictionary["lang"]);
            Assert.Equal(new[] { (ChangedType.Added, "lang", (string)null, "ko"), (ChangedType.Updated, "lang", "ko", "en"), (ChangedType.Removed, "lang", "en", "ko") }, changes);

            // Both tasks have already finished, and WaitAllAndFirst yields the first task's
            // response, the NotFound one.
            var first = Wait(new[] { Task.FromResult(MinezaResponsePool.Take(ResultStatus.NotFound)), Task.FromResult(MinezaResponsePool.Ok) }.WaitAllAndFirst());
            // Out hands back the same response instance through its out parameter as well as
            // returning it.
            Assert.Equal(ResultStatus.NotFound, first.Out(out var same).Status);
            Assert.Same(first, same);
            // A faulted task does not count as OK.
            Assert.False(Task.FromException(new InvalidOperationException()).IsOk());
        }
    }
}
