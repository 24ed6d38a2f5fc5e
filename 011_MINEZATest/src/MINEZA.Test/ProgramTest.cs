/*
 * Runs an end-to-end scenario against a remote service through two independent RApp clients. It
 * signs each client out, creates fresh accounts (one email sign-up, one anonymous), then checks
 * user profile edits, user properties and board documents with attachments, linked users and
 * nested comments. Each step checks its result with Logger.Assert against values the test itself
 * just wrote. The steps share the two clients, the image file path created by Init and the
 * lastComment field that WriteComment fills for its callers. Run must be called first, because it
 * sets up the image file and the clients that every other step reads.
 */
using MINEZA.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Logger = MINEZA.Utils.Logger;

namespace MINEZA.Test
{
    /// <summary>
    /// Instance state is built up by Run: imgPath by Init, app1 and app2 by InitApp. The helpers
    /// that take a null RApp fall back to app1, so they assume Run has already created it.
    /// </summary>
    public class ProgramTest
    {
        /// <summary>
        /// Connection settings are public static and mutable, so a host can replace them before Run
        /// constructs any RApp; InitApp reads them only when it builds a new client.
        /// </summary>
        public static string s_Host = "https://api.sample.example:6001/";

        public static string s_AppId = "YOUR_APP_ID";
        public static string s_AppVersion = "1.0.0.0";

        public static string s_Email = "tester@mail.example";
        /// <summary>
        /// ValidSignUp uses this same password for every account it creates.
        /// </summary>
        public static string s_Password = "YOUR_PASSWORD";

        /// <summary>
        /// app1 is initialised with the key "u1" and app2 with "u2", so the two clients act as
        /// separate users throughout Run.
        /// </summary>
        private RApp app1;
        private RApp app2;

        /// <summary>
        /// Path of the PNG under Application.persistentDataPath that every attachment and photo
        /// upload reads; Init sets it.
        /// </summary>
        private string imgPath;

        /// <summary>
        /// WriteComment stores the comment it just wrote here, so that TestDocument can use that
        /// comment as the parent of the next level of comments.
        /// </summary>
        private RDocument lastComment;

        /// <summary>
        /// Makes sure the test image exists: the file is only written when missing, so later runs
        /// reuse the first capture.
        /// </summary>
        public void Init()
        {
            imgPath = Application.persistentDataPath + "/img.png";
            if (!File.Exists(imgPath))
            {
                Texture2D tex = new Texture2D(512, 512);
                // ReadPixels copies a 512x512 area from the active render target into the texture,
                // and Apply uploads it, before the PNG encoding.
                tex.ReadPixels(new Rect(0, 0, 512, 512), 0, 0);
                tex.Apply();
                File.WriteAllBytes(imgPath, tex.EncodeToPNG());
                Logger.Debug($"New Image File {imgPath}");
            }
        }
        /// <summary>
        /// Drives the whole scenario in a fixed order. Accounts must exist before the user,
        /// property and document steps run, and the clients are recreated before the final account
        /// deletion.
        /// </summary>
        public async Task Run()
        {
            // Init has to run first because TestUser and TestDocument both read imgPath.
            Init();
            app1 = await InitApp(app1, "u1");
            app2 = await InitApp(app2, "u2");

            // resign is fixed to true, so the sign-out, sign-up, user and property block runs on
            // every call whatever IsAuthenticated reports.
            bool resign = true;
            if (resign || !app1.IsAuthenticated)
            {
                await ValidSignOut(app1);
                await ValidSignOut(app2);

                // app1 gets an email account with gender and birthday filled in, while app2 gets
                // an anonymous account with only a display name. This way both sign-up paths are
                // exercised.
                await ValidSignUp(true, app1);
                await ValidSignUpAnonymous(false, app2);

                await TestUser(app1);
                await TestUser(app2);

                await TestProps(app1);
                await TestProps(app2);
            }

            // Each category goes through the same document test for both users. TestDocument
            // deletes only its own user's documents, so the second user's run still sees documents
            // left by the first.
            await TestDocument("private", app1);
            await TestDocument("private", app2);

            await TestDocument("friend", app1);
            await TestDocument("friend", app2);

            await TestDocument("gameText", app1);
            await TestDocument("gameText", app2);

            // After Dispose the fields still hold the old references, so the null checks below
            // stay true and fresh RApp instances are built with the same keys "u1" and "u2".
            if (app1 != null)
                app1.Dispose();
            if (app2 != null)
                app2.Dispose();
            if(app1 != null)
                app1 = await InitApp(null, "u1");
            if(app2 != null)
                app2 = await InitApp(null, "u2");

            // The deletions run on the newly created clients. They read CurrentUser, so they
            // depend on those clients being signed in after InitAsync.
            await ValidDeleteAsync(app1);
            await ValidDeleteAsync(app2);

            await ValidSignOut(app1);
            await ValidSignOut(app2);

            Logger.Debug("");
            Logger.Debug($"DONE");
        }

        private async Task RelationTest(RApp rapp)
        {

        }

        private async Task RelationSignInTest()
        {
            RApp parentApp = await this.InitApp(null, "t1");
            RApp childApp = await this.InitApp(null, "t2");
            var op = await parentApp.User.SignUpAnonymousAsync(true, "Parent");
            Logger.Assert(op, $"Failed Parent Sign In");
            op = await parentApp.User.UpdateAsync();
            Logger.Assert(op, $"Failed Parent Sign In Update");
            op = await childApp.User.SignUpAnonymousAsync(true, "Child");
            Logger.Assert(op, $"Failed Child Sign In");
            op = await childApp.User.UpdateAsync();
            Logger.Assert(op, $"Failed Child Sign In Update");
            MinezaResponse<RUserRelationRequest> rop = await childApp.Relation.RequestAsync(
                parentApp.User.CurrentUser.Id,
                RelationRequestType.Request,
                "parent",
                "children",
                DateTime.Now.AddDays(1),
                "me"
                );
            Logger.Assert(rop, $"Failed Request");
            op = await parentApp.Relation.ResponseAcceptAsync(rop.Result);
            Logger.Assert(op, $"Failed Accept");
            op = await parentApp.Relation.UpdateAsync(false);
            Logger.Assert(op, $"Failed Relation List");
            var list = parentApp.Relation.GetFriends().ToList();
            
            var firstChild = list.FirstOrDefault();
            Logger.Assert(firstChild != null, $"Failed Load Children");
            
            RApp newApp = parentApp.ToClone("t3");
            newApp = await this.InitApp(newApp, "");
            op = await newApp.Relation.SignIn(firstChild.TargetUserId);

            Logger.Assert(op, $"Failed SignIn");
            op = await newApp.UpdateAll(false);
            Logger.Assert(op, $"Failed SignIn Update");

            PrintUser("SignInUser", newApp);
            await parentApp.User.DeleteAccount(parentApp.User.CurrentUser.Id, parentApp.User.CurrentUser.DisplayName);
            await newApp.User.DeleteAccount(newApp.User.CurrentUser.Id, newApp.User.CurrentUser.DisplayName);
        }

        /// <summary>
        /// Returns the given app, or builds a new one from the static settings and the key. It then
        /// keeps calling InitAsync until it reports success, with no delay and no retry limit,
        /// logging an error after each failed attempt.
        /// </summary>
        private async Task<RApp> InitApp(RApp app, string key = "")
        {
            // A non-null app is reused as is, so its original key is kept; the key argument is
            // only used when a new client is built.
            app = app ?? new RApp(new Uri(s_Host), s_AppId, s_AppVersion, key);
            while (true)
            {
                var op = await app.InitAsync();
                if (op)
                    break;
                Logger.Error($"Can't Initialized");
            }
            return app;
        }
        /// <summary>
        /// Creates an email account with a unique address. When appendDatas is true it also sends a
        /// female gender and a birthday.
        /// </summary>
        private async Task ValidSignUp(bool appendDatas, RApp app)
        {
            if (app == null)
                return;
            Logger.Debug("----------------------------------------------");
            Logger.Debug("--                SIGNUP FORM               --");
            Logger.Debug("----------------------------------------------");

            // The GUID "N" format gives 32 hex digits, so the email is unique. Name.Substring(0,
            // 10), however, always yields "TestAnonym", so every account created here gets that
            // same display name.
            string Name = $"TestAnonymous{Guid.NewGuid().ToString("N")}";
            string email = $"{Name}@test.com";

            if (appendDatas)
            {
                var op = await app.User.SignUpAsync(true, email, s_Password, email, Name.Substring(0, 10), GenderType.female, new DateTime(1989, 6, 22));
                Logger.Assert(op.Status == ResultStatus.Success, $"Failed sign in ");
            }
            else
            {
                var op = await app.User.SignUpAsync(true, email, s_Password, email, Name.Substring(0, 10));
                Logger.Assert(op.Status == ResultStatus.Success, $"Failed sign in ");
            }
        }
        /// <summary>
        /// Creates an anonymous account, adding gender and birthday only when appendDatas is true;
        /// Run passes false for app2.
        /// </summary>
        private async Task ValidSignUpAnonymous(bool appendDatas, RApp app)
        {
            if (app == null)
                return;
            Logger.Debug("----------------------------------------------");
            Logger.Debug("--           SIGNUP ANONYMOUS FORM          --");
            Logger.Debug("----------------------------------------------");
            if (appendDatas)
            {
                var op = await app.User.SignUpAnonymousAsync(true, "퉤스트", GenderType.female, new DateTime(1989, 6, 22));
                Logger.Assert(op.Status == ResultStatus.Success, "Failed anonymous");
            }
            else
            {
                var op = await app.User.SignUpAnonymousAsync(true, "퀘에스트");
                Logger.Assert(op.Status == ResultStatus.Success, "Failed anonymous");
            }
        }
        private async Task ValidChangeAnonymous(RApp app)
        {
            if (app == null)
                return;
            Logger.Debug("----------------------------------------------");
            Logger.Debug("--           CHANGE ANONYMOUS FORM          --");
            Logger.Debug("----------------------------------------------");

            PrintUser("BEFORE", app);

            string email = $"TestAnonymous{Guid.NewGuid().ToString("N")}@Anonymous.com";
            string password = Guid.NewGuid().ToString("N");

            MinezaResponse op = await app.User.AccountConvertingAsync(app.User.CurrentUser, email, password);
            Logger.Assert(op);
            Logger.Assert(app.User.IsAuthenticated);
            Logger.Assert(app.User.CurrentUser.Email == email);

            op = await app.User.SignOutAsync();
            Logger.Assert(op);
            PrintUser("AFTER", app);

            op = await app.User.SignInAsync(email, password, true);
            Logger.Assert(op);

            PrintUser("RESIGN IN", app);
        }
        private async Task ValidSignIn(RApp app1)
        {
            app1 = app1 ?? this.app1;
            while (!app1.User.IsAuthenticated)
            {
                Logger.Debug("----------------------------------------------");
                Logger.Debug("--                LOGIN FORM                --");
                Logger.Debug("----------------------------------------------");

                string email = s_Email ?? Console.ReadLine();
                string password = s_Password ?? Console.ReadLine();

                MinezaResponse op = await app1.User.SignInAsync(email, password, true);
                Logger.Assert(op.Status == ResultStatus.Success);
                switch (op.Status)
                {
                    case ResultStatus.Success:
                        {
                            Logger.Debug("- Signin Success");
                        }
                        break;
                    default:
                        {
                            Logger.Error($"{op.Status} / {op.Message}");
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Logs the user before and after SignOutAsync. The sign-out result is not asserted, so
        /// signing out a client that has no user does not stop Run.
        /// </summary>
        private async Task ValidSignOut(RApp app)
        {
            if (app == null)
                return;
            PrintUser("SignOut In", app);
            await app.User.SignOutAsync();
            PrintUser("SignOut Out", app);
        }
        /// <summary>
        /// Deletes the signed-in account by id and display name. CurrentUser must not be null here,
        /// or reading its Id throws.
        /// </summary>
        private async Task ValidDeleteAsync(RApp app)
        {
            if (app == null)
                return;
            PrintUser("Delete In", app);
            await app.User.DeleteAccount(app.User.CurrentUser.Id, app.User.CurrentUser.DisplayName);
            PrintUser("Delete Out", app);
        }
        private async Task ValidExSignIn(RApp app1, string provider = null)
        {
        }

        /// <summary>
        /// Checks profile edits. It first sets name, gender and birthday in one call, then sends
        /// three concurrent partial updates, then three sequential single-field updates, and
        /// finally uploads the photo if the image file exists. Each check reloads the user with
        /// UpdateAsync(false) before comparing.
        /// </summary>
        private async Task TestUser(RApp app)
        {
            if (app == null)
                return;
            Logger.Debug("----------------------------------------------");
            Logger.Debug("--                 USER                     --");
            Logger.Debug("----------------------------------------------");
            PrintUser("def", app);

            // The birthday is sent with 512 milliseconds, but the assertion two lines below
            // compares without milliseconds, so the test expects the stored value to come back
            // with them dropped.
            MinezaResponse op = await app.User.SetUserAsync(app.User.CurrentUser, "New.Player.Name", GenderType.male, new DateTime(1989, 6, 22, 11, 23, 45, 512));
            Logger.Assert(op.Status == ResultStatus.Success, $"Result is {op.Status.ToString()}");
            op = await app.User.UpdateAsync(false);
            PrintUser("Set1", app);
            var user = app.User.CurrentUser;
            Logger.Assert(user.DisplayName == "New.Player.Name", "Not mathced input data DisplayName");
            Logger.Assert(user.BirthDay == new DateTime(1989, 6, 22, 11, 23, 45), "Not mathced input data BirthDay");
            Logger.Assert(user.Gender == GenderType.male, "Not mathced input data Gender");

            // All three SetUserAsync calls start before any is awaited, so they run concurrently.
            // Null arguments in calls t2 and t3 leave those fields out of each call.
            var t1 = app.User.SetUserAsync(app.User.CurrentUser, "Test1");
            var t2 = app.User.SetUserAsync(app.User.CurrentUser, null, null, new DateTime(1900, 6, 22, 6, 7, 8));
            var t3 = app.User.SetUserAsync(app.User.CurrentUser, null, GenderType.female, null);

            await t1;
            await t2;
            await t3;
            await app.User.UpdateAsync(false);
            PrintUser($"UserUpdate Concurrency", app);
            user = app.User.CurrentUser;
            // Each field is only checked if its own call succeeded; the MinezaResponse is used
            // directly as the success condition, as Logger.Assert does elsewhere.
            if(t1.Result)
                Logger.Assert(user.DisplayName == "Test1", "Not mathced input data DisplayName");
            if(t2.Result)
                Logger.Assert(user.BirthDay == new DateTime(1900, 6, 22, 6, 7, 8), "Not mathced input data BirthDay");
            if(t3.Result)
                Logger.Assert(user.Gender == GenderType.female, "Not mathced input data Gender");

            // Each single-field update is awaited and reloaded before its check, so these
            // assertions do not depend on ordering between requests.
            op = await app.User.SetUserAsync(app.User.CurrentUser, "Test2");
            await app.User.UpdateAsync(false);
            PrintUser("SetOnce DisplayName 'Test2'", app);
            Logger.Assert(app.User.CurrentUser.DisplayName == "Test2", "Not mathced input data DisplayName");
            op = await app.User.SetUserAsync(app.User.CurrentUser, null, null, new DateTime(1920, 5, 6, 7, 8, 9));
            await app.User.UpdateAsync(false);
            PrintUser("SetOnce birth '1920-5-6 7:8:0.010'", app);
            Logger.Assert(app.User.CurrentUser.BirthDay == new DateTime(1920, 5, 6, 7, 8, 9), "Not mathced input data BirthDay");
            op = await app.User.SetUserAsync(app.User.CurrentUser, null, GenderType.male);
            await app.User.UpdateAsync(false);
            PrintUser("SetOnce gender 'male'", app);
            Logger.Assert(app.User.CurrentUser.Gender == GenderType.male, "Not mathced input data Gender");
            // The photo upload is skipped silently when the image file is missing.
            FileInfo photoFileInfo = new FileInfo(imgPath);
            if (photoFileInfo.Exists)
            {
                MinezaResponse photoop = await app.User.UploadPhotoAsync(photoFileInfo);
                Logger.Assert(photoop.Status == ResultStatus.Success);
            }
        }
        /// <summary>
        /// Dumps the client's current user to the log, using app1 when app1 is null. Nothing is
        /// logged after the label when no user is signed in, and wallet entries are printed only
        /// when Wallet is not null.
        /// </summary>
        private void PrintUser(string msg, RApp app1)
        {
            if (app1 == null)
                app1 = this.app1;
            var user = app1.User.CurrentUser;
            Logger.Debug($"-------------------------------------");
            Logger.Debug(msg);
            if (user != null)
            {
                Logger.Debug($"  - Id = {user.Id}");
                Logger.Debug($"  - HasPassword = {user.HasPassword}");
                Logger.Debug($"  - Email = {user.Email}");
                Logger.Debug($"  - EmailConfirmed = {user.EmailConfirmed}");
                Logger.Debug($"  - PhoneNumber = {user.PhoneNumber}");
                Logger.Debug($"  - PhoneNumberConfirmed = {user.PhoneNumberConfirmed}");
                Logger.Debug($"  - DisplayName = {user.DisplayName}");
                Logger.Debug($"  - UserName = {user.UserName}");
                Logger.Debug($"  - PhotoUrl = {user.PhotoUrl}");
                Logger.Debug($"  - Gender = {user.Gender}");
                Logger.Debug($"  - BirthDay = {user.BirthDay}");
                if (user.Wallet != null)
                    foreach (var wall in user.Wallet)
                    {
                        Logger.Debug($"  - Wallet[{wall.Key}] = {wall.Value}");
                    }
            }
        }

        /// <summary>
        /// Checks user properties against expected snapshots after a reload, two Puts, five
        /// deletions, a series of Increase calls, the rejected writes on x and y, and a final
        /// reload. It ends by deleting every key GetAllKeys returns.
        /// </summary>
        private async Task TestProps(RApp app)
        {
            if (app == null)
                return;
            Logger.Debug("----------------------------------------------");
            Logger.Debug("--                 PROPERTIES               --");
            Logger.Debug("----------------------------------------------");
            RPropertyController props = app.UserProperty;
            PrintProperties("default", app);
            // The property snapshot is loaded from the server before any check, so the baseline
            // comparison below sees server values.
            MinezaResponse op = await props.UpdateAsync(false);
            Logger.Assert(op.Status == ResultStatus.Success);
            PrintProperties("update", app);
            // An empty expectation list makes ValidProperties check nothing; the call only
            // exercises the loop with no items.
            ValidProperties(new List<KeyValuePair<string, object>>()
            {
            }, app);

            // Baseline values the account is expected to start with. The later snapshots assume
            // that keys not touched by a Put keep these values.
            ValidProperties(new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("age", 1),

                new KeyValuePair<string, object>("height", 100.0f),
                new KeyValuePair<string, object>("weight", 30f),

                new KeyValuePair<string, object>("count-follower", (long)0),
                new KeyValuePair<string, object>("count-follow", (long)0),
                new KeyValuePair<string, object>("count-friend", (long)0),
                new KeyValuePair<string, object>("count-access", (long)0),

                new KeyValuePair<string, object>("hp", (double)1),
                new KeyValuePair<string, object>("mp", (double)1),

                new KeyValuePair<string, object>("message", "messsage-message"),
                new KeyValuePair<string, object>("x", (double)1),
                new KeyValuePair<string, object>("y", (double)1),
                new KeyValuePair<string, object>("address", ""),
                new KeyValuePair<string, object>("card-number", ""),

                new KeyValuePair<string, object>("agree-ads", false),
                new KeyValuePair<string, object>("agree-alarm", false),
            }, app);

            // A Put with several pairs changes only the listed keys. The following snapshot
            // repeats the other baseline values unchanged.
            op = await props.Put(new KeyValuePair<string, object>[]
            {
                new KeyValuePair<string, object>("age", 34),
                new KeyValuePair<string, object>("height", 172.222f),
                new KeyValuePair<string, object>("count-follower", (long)2),
                new KeyValuePair<string, object>("hp", 2.234323456456755),
                new KeyValuePair<string, object>("message", "map id YO?"),
                new KeyValuePair<string, object>("agree-ads", true),
            });
            
            Logger.Assert(op.Status == ResultStatus.Success);
            PrintProperties("put", app);
            ValidProperties(new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("age", 34),
                new KeyValuePair<string, object>("height", 172.222f),
                new KeyValuePair<string, object>("weight", 30f),

                new KeyValuePair<string, object>("count-follower", (long)2),
                new KeyValuePair<string, object>("count-follow", (long)0),
                new KeyValuePair<string, object>("count-friend", (long)0),
                new KeyValuePair<string, object>("count-access", (long)0),

                new KeyValuePair<string, object>("hp", 2.234323456456755),
                new KeyValuePair<string, object>("mp", (double)1),

                new KeyValuePair<string, object>("message", "map id YO?"),
                new KeyValuePair<string, object>("x", (double)1),
                new KeyValuePair<string, object>("y", (double)1),
                new KeyValuePair<string, object>("address", ""),
                new KeyValuePair<string, object>("card-number", ""),

                new KeyValuePair<string, object>("agree-ads", true),
                new KeyValuePair<string, object>("agree-alarm", false),
            }, app);

            // Large values such as count-follow 345623456456456456 (within long range) and mp
            // 1.616161616161616e23 check that the values come back whole. For the float weight,
            // that means within ValidProperties' tolerance.
            op = await props.Put(new KeyValuePair<string, object>[]
            {
                new KeyValuePair<string, object>("age", 35),
                new KeyValuePair<string, object>("weight", 31531.123f),
                new KeyValuePair<string, object>("count-follow", (long)345623456456456456),
                new KeyValuePair<string, object>("mp", 1.616161616161616e23),
                new KeyValuePair<string, object>("address", "address-largenika"),
                new KeyValuePair<string, object>("agree-ads", false),
            });

            Logger.Assert(op.Status == ResultStatus.Success);
            PrintProperties("put2", app);
            ValidProperties(new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("age", 35),
                new KeyValuePair<string, object>("height", 172.222f),
                new KeyValuePair<string, object>("weight", 31531.123f),

                new KeyValuePair<string, object>("count-follower", (long)2),
                new KeyValuePair<string, object>("count-follow", (long)345623456456456456),
                new KeyValuePair<string, object>("count-friend", (long)0),
                new KeyValuePair<string, object>("count-access", (long)0),

                new KeyValuePair<string, object>("hp", 2.234323456456755),
                new KeyValuePair<string, object>("mp", 1.616161616161616e23),

                new KeyValuePair<string, object>("message", "map id YO?"),
                new KeyValuePair<string, object>("x", (double)1),
                new KeyValuePair<string, object>("y", (double)1),
                new KeyValuePair<string, object>("address", "address-largenika"),
                new KeyValuePair<string, object>("card-number", ""),

                new KeyValuePair<string, object>("agree-ads", false),
                new KeyValuePair<string, object>("agree-alarm", false),
            }, app);

            // Each deletion is asserted separately. The snapshot below expects every deleted key
            // to read back its baseline value (age 1, weight 30, count-follow 0, mp 1, address
            // empty), not to disappear.
            op = await props.DeleteAsync("age");
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.DeleteAsync("weight");
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.DeleteAsync("count-follow");
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.DeleteAsync("mp");
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.DeleteAsync("address");
            Logger.Assert(op.Status == ResultStatus.Success);
            PrintProperties("remove", app);
            ValidProperties(new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("age", 1),

                new KeyValuePair<string, object>("height", 172.222f),
                new KeyValuePair<string, object>("weight", 30f),

                new KeyValuePair<string, object>("count-follower", (long)2),
                new KeyValuePair<string, object>("count-follow", (long)0),
                new KeyValuePair<string, object>("count-friend", (long)0),
                new KeyValuePair<string, object>("count-access", (long)0),

                new KeyValuePair<string, object>("hp", 2.234323456456755),
                new KeyValuePair<string, object>("mp", (double)1),

                new KeyValuePair<string, object>("message", "map id YO?"),
                new KeyValuePair<string, object>("x", (double)1),
                new KeyValuePair<string, object>("y", (double)1),
                new KeyValuePair<string, object>("address", ""),
                new KeyValuePair<string, object>("card-number", ""),

                new KeyValuePair<string, object>("agree-ads", false),
                new KeyValuePair<string, object>("agree-alarm", false),
            }, app);

            // Worked from the snapshot above. Age goes 1+5=6 and height 172.222+5.1=177.322.
            // Count-follower goes 2+5124+1212-52=6286, hp goes
            // 2.234323456456755-84+5.123456≈-76.64222054354325, and mp goes 1-0.123456=0.876544,
            // which are the values checked next.
            op = await props.Increase("age", 5);
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.Increase("height", 5.1f);
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.Increase("count-follower", 5124);
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.Increase("count-follower", 1212);
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.Increase("count-follower", -52);
            Logger.Assert(op.Status == ResultStatus.Success);

            op = await props.Increase("hp", -84);
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.Increase("hp", 5.123456);
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.Increase("mp", -0.123456);
            Logger.Assert(op.Status == ResultStatus.Success);

            ValidProperties(new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("age", 6),

                new KeyValuePair<string, object>("height", 177.322f),
                new KeyValuePair<string, object>("weight", 30f),

                new KeyValuePair<string, object>("count-follower", (long)6286),
                new KeyValuePair<string, object>("count-follow", (long)0),
                new KeyValuePair<string, object>("count-friend", (long)0),
                new KeyValuePair<string, object>("count-access", (long)0),

                new KeyValuePair<string, object>("hp", -76.64222054354325),
                new KeyValuePair<string, object>("mp", 0.876544),

                new KeyValuePair<string, object>("message", "map id YO?"),
                new KeyValuePair<string, object>("x", (double)1),
                new KeyValuePair<string, object>("y", (double)1),
                new KeyValuePair<string, object>("address", ""),
                new KeyValuePair<string, object>("card-number", ""),

                new KeyValuePair<string, object>("agree-ads", false),
                new KeyValuePair<string, object>("agree-alarm", false),
            }, app);

            // Writes to x are expected to be rejected with DisableField whether they come through
            // Increase or Put, and the later snapshots still expect x and y to be 1.
            op = await props.Increase("x", 5);
            Logger.Assert(op.Status == ResultStatus.DisableField);
            op = await props.Put("y", 5);
            Logger.Assert(op.Status == ResultStatus.DisableField);
            // mapId is not among the baseline keys: the Put is expected to succeed, but reading it
            // back with GetKeyAsync is expected to return NormalAccessFailed.
            op = await props.Put("mapId", "map-test-id");
            Logger.Assert(op.Status == ResultStatus.Success);
            op = await props.GetKeyAsync("mapId");
            Logger.Assert(op.Status == ResultStatus.NormalAccessFailed);

            // After a full reload the snapshot must equal the one taken after the Increase calls,
            // so the server state matches what the client held locally.
            op = await props.UpdateAsync(false);
            Logger.Assert(op.Status == ResultStatus.Success);
            PrintProperties("update", app);
            ValidProperties(new List<KeyValuePair<string, object>>()
            {
                new KeyValuePair<string, object>("age", 6),

                new KeyValuePair<string, object>("height", 177.322f),
                new KeyValuePair<string, object>("weight", 30f),

                new KeyValuePair<string, object>("count-follower", (long)6286),
                new KeyValuePair<string, object>("count-follow", (long)0),
                new KeyValuePair<string, object>("count-friend", (long)0),
                new KeyValuePair<string, object>("count-access", (long)0),

                new KeyValuePair<string, object>("hp", -76.64222054354325),
                new KeyValuePair<string, object>("mp", 0.876544),

                new KeyValuePair<string, object>("message", "map id YO?"),
                new KeyValuePair<string, object>("x", (double)1),
                new KeyValuePair<string, object>("y", (double)1),
                new KeyValuePair<string, object>("address", ""),
                new KeyValuePair<string, object>("card-number", ""),

                new KeyValuePair<string, object>("agree-ads", false),
                new KeyValuePair<string, object>("agree-alarm", false),
            }, app);

            // Deletes every key the client currently knows in one call, and logs the result
            // without asserting it.
            await props.DeleteAsync(props.GetAllKeys().ToArray());
            PrintProperties("re update", app);
        }

        /// <summary>
        /// Logs every property the client currently holds under the given label, using app1 when
        /// app is null.
        /// </summary>
        private void PrintProperties(string msg, RApp app)
        {
            if (app == null)
                app = this.app1;
            Logger.Debug($"-------------------------------------");
            Logger.Debug(msg);
            foreach (KeyValuePair<string, object> item in app.UserProperty.GetAllProperties())
            {
                Logger.Debug($"- {item.Key}={item.Value}");
            }
        }

        /// <summary>
        /// Asserts that each expected pair matches the client's property value. An exact Equals
        /// match passes directly. Otherwise floats and doubles are compared with a tolerance scaled
        /// to the value's magnitude, and any other mismatched type fails.
        /// </summary>
        private void ValidProperties(List<KeyValuePair<string, object>> list, RApp app)
        {
            if (app == null)
                app = this.app1;
            foreach (KeyValuePair<string, object> item in list)
            {
                // Equals on boxed values also compares types, so an int 34 does not equal a stored
                // long 34 and falls through to the checks below.
                if (!app.UserProperty[item.Key].Equals(item.Value))
                {
                    bool matched = false;
                    // The stored value must be a boxed float for this unboxing cast; any other
                    // boxed type throws InvalidCastException instead of failing the assertion.
                    if (item.Value is float f)
                    {
                        float tf = (float)app.UserProperty[item.Key];
                        // The tolerance is 10 raised to the truncated log10 of the value, times
                        // 1e-5. For 172.222, log10 is 2.236, which truncates to 2, giving
                        // 100×1e-5=0.001. For 31531.123 it gives 10000×1e-5=0.1.
                        double tolerance = Math.Pow(10, (int)Math.Log10(Math.Abs(f))) * 0.00001;
                        matched = Math.Abs(f - tf) < tolerance;
                    }
                    else if (item.Value is double d)
                    {
                        double td = (double)app.UserProperty[item.Key];
                        // The same scaling with 1e-9 is used for doubles. For -76.642…, the
                        // truncated log10 is 1, giving 1e-8. For 0.876544, log10 is -0.057, which
                        // truncates toward zero to 0, giving 1e-9.
                        double tolerance = Math.Pow(10, (int)Math.Log10(Math.Abs(d))) * 0.000000001;
                        matched = Math.Abs(d - td) < tolerance;
                    }
                    // A mismatch that is neither float nor double leaves matched false and is
                    // always reported.
                    if (!matched)
                    {
                        Logger.Assert(false, $"NotMatched {item.Key} || {item.Value} != {app.UserProperty[item.Key]}");
                    }
                }
            }
        }

        /// <summary>
        /// Writes three documents per round in the given board (with attachments, plain, and linked
        /// to the current user) and exercises link-user and attachment add and remove on the linked
        /// one. It then checks paged listing, writes a three-level comment tree on every linked
        /// document, and finally deletes the current user's comments and documents.
        /// </summary>
        private async Task TestDocument(string category, RApp app)
        {
            if (app == null)
                return;
            Logger.Debug($"-------------------------------------");
            Logger.Debug($"TestDocument {category}");

            // With docCount 3, each call writes 9 documents, and viewcount becomes Math.Min(9, 15)
            // = 9.
            int docCount = 3;

            int viewcount = Math.Min(docCount * 3, 15);
            for (int i = 0; i < docCount; i++)
            {
                Logger.Debug($"write({i*3}) Attachment");
                // WriteMacro attaches the same image twice, once from bytes under the name
                // "BB.png" and once from the file.
                var docOp1 = await WriteMacro(
                    app,
                    new RDocument
                    {
                        BoardId = category,
                        Subject = "TestDoc Attach",
                        Content = $"Hello Attaching??? {DateTime.Now.ToString()}",
                    },
                    new List<IWritableContent>
                    {
                        new BinaryWritableContent(
                            "BB.png",
                            File.ReadAllBytes(imgPath)
                            ),
                        new FileWritableContent(
                            new FileInfo(imgPath)
                            ),
                    });
                Logger.Assert(docOp1);

                Logger.Debug($"write({i * 3 + 1}) No Attachment");
                var docOp2 = await WriteMacro(
                    app,
                    new RDocument
                    {
                        BoardId = category,
                        Subject = "TestDoc",
                        Content = $"Hello??? {DateTime.Now.ToString()}",
                    });
                Logger.Assert(docOp2);

                Logger.Debug($"write({i * 3 + 2}) Link");
                // Only this third document is created with a link user (the current user); it is
                // the one the link and attachment checks below work on.
                var docOp3 = await WriteMacro(
                    app,
                    new RDocument
                    {
                        BoardId = category,
                        Subject = "TestDoc",
                        Content = $"Hello??? {DateTime.Now.ToString()}",
                    },
                    linkUsers:
                    new RDocumentLinkUser[]
                    {
                        RDocumentLinkUser.Create(app.User.CurrentUser.Id, DocumentLinkUserType.User)
                    });
                Logger.Assert(docOp3);
                // Reloads the document with link users and files, to confirm the link was stored
                // and that no attachment exists yet.
                docOp3 = await app.Document.GetDocument(docOp3.Result, true, true);
                Logger.Assert(docOp3);
                Logger.Assert(docOp3.Result.LinkUsers.Count == 1);
                Logger.Assert(docOp3.Result.Files == null || docOp3.Result.Files.Count == 0);

                //Add Me
                MinezaResponse<RDocumentLinkUser> aluOp = await app.Document.AddLinkUser(
                    docOp3.Result,
                    RDocumentLinkUser.Create(app.User.CurrentUser.Id, DocumentLinkUserType.User));
                // Linking the current user again is expected to fail with DuplicatedField, because
                // WriteMacro already linked them.
                Logger.Assert(aluOp.Status == ResultStatus.DuplicatedField);
                //Add Notexist user (worked)
                aluOp = await app.Document.AddLinkUser(
                    docOp3.Result,
                    RDocumentLinkUser.Create("someone-sample-com-bbbbb", DocumentLinkUserType.User));
                // An id with no matching user is still expected to be accepted, and the local
                // LinkUsers list grows to 2 without a reload.
                Logger.Assert(aluOp);
                Logger.Assert(docOp3.Result.LinkUsers.Count == 2);
                //Add Unknown type
                aluOp = await app.Document.AddLinkUser(
                         docOp3.Result,
                         RDocumentLinkUser.Create("D", DocumentLinkUserType.User));
                // The short id "D" is expected to be rejected with InvalidDocumentLinkUserInfo,
                // leaving the count at 2.
                Logger.Assert(aluOp.Status == ResultStatus.InvalidDocumentLinkUserInfo);
                Logger.Assert(docOp3.Result.LinkUsers.Count == 2);

                //Add/Remove Attachemnt
                MinezaResponse<RDocumentFile> aaOp = await app.Document.AddAttachment(
                    docOp3.Result,
                    new FileWritableContent(new FileInfo(imgPath)));
                // Each successful AddAttachment is expected to add to the local Files list, which
                // becomes 1 and then 2.
                Logger.Assert(aaOp);
                Logger.Assert(docOp3.Result.Files.Count == 1);

                aaOp = await app.Document.AddAttachment(
                    docOp3.Result,
                    new BinaryWritableContent(
                            "BB.png",
                            File.ReadAllBytes(imgPath)
                            ));
                Logger.Assert(aaOp);
                Logger.Assert(docOp3.Result.Files.Count == 2);

                // The reload confirms that the two links and two files the client counted locally
                // also exist on the server.
                docOp3 = await app.Document.GetDocument(docOp3.Result, true, true);
                Logger.Assert(docOp3);
                Logger.Assert(docOp3.Result.LinkUsers.Count == 2);
                Logger.Assert(docOp3.Result.Files.Count == 2);

                MinezaResponse delOp = await app.Document.RemoveLinkUser(
                    docOp3.Result,
                    RDocumentLinkUser.Create($"other-mail-example", DocumentLinkUserType.User));
                // Removing a link that was never added is expected to return DataNotExistServer,
                // while the id "no-user" is expected to fail validation with
                // InvalidDocumentLinkUserInfo.
                Logger.Assert(delOp.Status == ResultStatus.DataNotExistServer);
                delOp = await app.Document.RemoveLinkUser(
                    docOp3.Result,
                    RDocumentLinkUser.Create($"no-user", DocumentLinkUserType.User));
                Logger.Assert(delOp.Status == ResultStatus.InvalidDocumentLinkUserInfo);
                // Iterates over ToArray snapshots so the loops keep working if each removal
                // changes LinkUsers or Files.
                foreach (RDocumentLinkUser user in docOp3.Result.LinkUsers.ToArray())
                {
                    delOp = await app.Document.RemoveLinkUser(
                    docOp3.Result,
                    user);
                    Logger.Assert(delOp);
                }

                foreach (RDocumentFile file in docOp3.Result.Files.ToArray())
                {
                    delOp = await app.Document.RemoveAttachment(
                        docOp3.Result,
                        file);
                    Logger.Assert(delOp);
                }

                // Links the current user again after everything was removed, so this document
                // shows up in GetListLink below; the result is not asserted.
                aluOp = await app.Document.AddLinkUser(
                                   docOp3.Result,
                                   RDocumentLinkUser.Create(app.User.CurrentUser.Id, DocumentLinkUserType.User));
            }
            Logger.Debug("get list");
            // First page (index 0) of 9 documents, newest first. At least the 9 documents just
            // written must exist, and the returned page must be exactly viewCount long.
            var listOp = await app.Document.GetList(category, 0, viewcount, RDocumentController.OrderBy.Recent, false);
            var list = listOp.Result;
            Logger.Assert(listOp, "Get List");
            Logger.Assert(list.totalCount >= docCount * 3, "Get List Count");
            Logger.Assert(list.result.Count == list.viewCount, $"Get List ViewCount");
            if (docCount >= 10)
            {
                Logger.Debug("get list page");
                listOp = await app.Document.GetList(category, 1, 15, RDocumentController.OrderBy.Recent, false);
                list = listOp.Result;
                Logger.Assert(listOp, "Get List2");

                Logger.Assert(list.page == 1, "Get List Page2");
                Logger.Assert(list.totalCount >= docCount * 3, "Get List Count2");
                Logger.Assert(list.result.Count == list.viewCount, "Get List ViewCount2");
            }
            else
            {
                Logger.Debug("get list page");
                // With docCount 3, the else branch runs. Integer division makes the page size 9/2
                // = 4, and it requests page index 1.
                listOp = await app.Document.GetList(category, 1, docCount * 3 / 2, RDocumentController.OrderBy.Recent, false);
                list = listOp.Result;
                Logger.Assert(listOp, "Get List2");

                Logger.Assert(list.page == 1, "Get List Page2");
                Logger.Assert(list.totalCount >= docCount * 3, "Get List Count2");
                Logger.Assert(list.result.Count == list.viewCount, "Get List ViewCount2");
            }
            
            Logger.Debug("get list viewcount");
            // A page size of 999 is expected to cover the whole board, so the returned count must
            // equal totalCount.
            listOp = await app.Document.GetList(category, 0, 999, RDocumentController.OrderBy.Recent, false);
            list = listOp.Result;
            Logger.Assert(listOp, "Get List3");

            Logger.Assert(list.totalCount >= docCount * 3, "Get List Count3");
            Logger.Assert(list.totalCount == list.result.Count, $"Get List ViewCount3");

            Logger.Debug("get list linkedlist");
            // Each round linked one document back to the current user, so at least docCount linked
            // documents are expected.
            listOp = await app.Document.GetListLink(category, 0, 999, RDocumentController.OrderBy.Recent, false);
            list = listOp.Result;
            Logger.Assert(listOp, "Get LinkList");

            Logger.Assert(list.totalCount >= docCount, "Get LinkList Count");
            Logger.Assert(list.totalCount == list.result.Count, $"Get List ViewCount2");

            // On each linked document it writes two comments, two replies under each, and two
            // replies under each of those. Comments alternate with and without an attachment.
            foreach (RDocument doc in list.result)
            {
                Logger.Debug($"get doc {doc.Id}");
                var result = await app.Document.GetDocument(doc, true, false);
                Logger.Assert(result);

                Logger.Debug($"write comments");
                // WriteComment returns nothing, so each new comment is read from lastComment
                // straight after its call, before the next write overwrites it.
                await WriteComment(doc, "A", true, app);
                var cmt1 = lastComment;
                await WriteComment(doc, "B", false, app);
                var cmt2 = lastComment;
                result = await app.Document.GetDocument(doc, true, false);
                Logger.Assert(result);
                // The counts grow as 2, then 2+4=6, then 6+8=14. This shows that CommentCount
                // includes all nested levels, not only direct children.
                Logger.Assert(result.Result.CommentCount == 2);

                Logger.Debug($"write comments 2depth");
                await WriteComment(cmt1, "C", true, app);
                var cmt3 = lastComment;

                await WriteComment(cmt1, "D", false, app);
                var cmt4 = lastComment;

                await WriteComment(cmt2, "E", true, app);
                var cmt5 = lastComment;
                
                await WriteComment(cmt2, "F", false, app);
                var cmt6 = lastComment;
                result = await app.Document.GetDocument(doc, true, false);
                Logger.Assert(result);
                Logger.Assert(result.Result.CommentCount == 6);

                Logger.Debug($"write comments 3depth");
                await WriteComment(cmt3, "G", true, app);
                await WriteComment(cmt3, "H", false, app);

                await WriteComment(cmt4, "I", true, app);
                await WriteComment(cmt4, "J", false, app);

                await WriteComment(cmt5, "K", true, app);
                await WriteComment(cmt5, "L", false, app);
        
                await WriteComment(cmt6, "M", true, app);
                await WriteComment(cmt6, "N", false, app);
                result = await app.Document.GetDocument(doc, true, false);
                Logger.Assert(result);
                Logger.Assert(result.Result.CommentCount == 14);

                // Under comment B there are E and F plus K, L, M and N, so its own CommentCount is
                // expected to be 6.
                result = await app.Document.GetDocument(cmt2, true, false);
                Logger.Assert(result);
                Logger.Assert(result.Result.CommentCount == 6);
            }
            
            
            // Deletes the comment trees of every document in the board written by the current
            // user; other users' documents are left alone.
            listOp = await app.Document.GetList(category, 0, 9999, RDocumentController.OrderBy.Recent, false);
            list = listOp.Result;
            Logger.Assert(listOp);
            foreach (RDocument doc in list.result)
            {
                if (doc.UserId == app.User.CurrentUser.Id)
                {
                    await DeleteComments(doc.BoardId, doc.Id, app);
                }
            }

            Logger.Debug($"remove docs {list.totalCount}");

            // Lists again after the comments are gone: each of the user's documents must now
            // report zero comments before it is removed.
            listOp = await app.Document.GetList(category, 0, 9999, RDocumentController.OrderBy.Recent, false);
            list = listOp.Result;
            foreach (RDocument doc in list.result)
            {
                if (doc.UserId == app.User.CurrentUser.Id)
                {
                    Logger.Assert(doc.CommentCount == 0);
                    var rmOp = await app.Document.Remove(doc.BoardId, doc.Id);
                }
            }
        }

        /// <summary>
        /// Deletes every comment under a document or comment, depth first. Each comment's own
        /// replies are removed before the comment itself, so parents are never deleted before their
        /// children.
        /// </summary>
        private async Task DeleteComments(string boardId, string id, RApp app1)
        {
            if (app1 == null)
                app1 = this.app1;
            var cmtOp = await app1.Document.GetCommentList(boardId, id, 0, 999, RDocumentController.OrderBy.Recent, false);
            Logger.Assert(cmtOp);
            var cmts = cmtOp.Result;
            foreach (RDocument cmt in cmts.result)
            {
                // The recursion uses the comment's own BoardId and Id, so replies are looked up
                // under the comment, not under the top document.
                await DeleteComments(cmt.BoardId, cmt.Id, app1);
                Logger.Debug($"remove comments {cmt.Id}");
                var rmOp = await app1.Document.Remove(cmt.BoardId, cmt.Id);
                Logger.Assert(rmOp);
            }
        }

        private async Task RemoveNoParents(List<RDocument> result, RApp app1)
        {
            if (app1 == null)
                app1 = this.app1;
            foreach (RDocument cmt in result)
            {
                Logger.Debug($"remove comments {result.Count}");
                var deleteList = result.Where(v => cmt.Id != v.ParentId).ToList();
                
                if (deleteList.Count == 0)
                {
                    Logger.Debug($"remove comments {result.Count} / {cmt.ParentId}");
                    var rmOp = await app1.Document.Remove(cmt.BoardId, cmt.Id);
                    Logger.Assert(rmOp);
                }
            }
            await Task.Delay(1);
        }

        /// <summary>
        /// Writes one comment under parent, in the parent's board with ParentId set. When attach is
        /// true the comment carries the image file. The new comment is handed back through
        /// lastComment, not through a return value.
        /// </summary>
        private async Task WriteComment(RDocument parent, string msg, bool attach, RApp app1)
        {
            if (app1 == null)
                app1 = this.app1;
            MinezaResponse<RDocument> cmtOp;
            if (attach)
            {
                cmtOp = await WriteMacro(app1,
                   new RDocument
                   {
                       BoardId = parent.BoardId,
                       Subject = $"{msg}cmt",
                       Content = $"{msg}_Hello??? {DateTime.Now.ToString()}",
                       ParentId = parent.Id,
                   },
                   new List<IWritableContent>
                   {
                       new FileWritableContent(imgPath)
                   });
            }
            else
            {
                cmtOp = await WriteMacro(app1,
                    new RDocument
                    {
                        BoardId = parent.BoardId,
                        Subject = $"{msg}cmt",
                        Content = $"{msg}_Hello??? {DateTime.Now.ToString()}",
                        ParentId = parent.Id,
                    });
            }

            RDocument cmt = cmtOp.Result;
            Logger.Assert(cmtOp, $"Failed Comment {msg}/{parent.Id}");
            // lastComment is set even when the write failed, in which case it holds whatever
            // cmtOp.Result is.
            this.lastComment = cmt;
        }

        /// <summary>
        /// Writes a new document when doc.Id is blank, or modifies the existing one. It then adds
        /// each file and each link user in order. If any addition fails, the document is removed
        /// and the returned response takes on the failing status, with no further items added.
        /// </summary>
        public async Task<MinezaResponse<RDocument>> WriteMacro(RApp app, RDocument doc,
            IList<IWritableContent> files = null,
            RDocumentLinkUser[] linkUsers = null,
            PublicPolicy policy = PublicPolicy.All)
        {
            MinezaResponse<RDocument> docOp;
            if (string.IsNullOrWhiteSpace(doc.Id))
            {
                // New documents are always written as Private, whatever doc.PublicPolicy is; the
                // requested policy is applied only at the end, after the attachment and link
                // steps.
                docOp = await app.Document.Write(doc.BoardId, doc.Subject, doc.Content, PublicPolicy.Private, doc.Summary, doc.Thumbnail, doc.ParentId);
            }
            else
            {
                // Modifying an existing document keeps the caller's PublicPolicy and passes null
                // for the last argument.
                docOp = await app.Document.Modify(doc.BoardId, doc.Id, doc.Subject, doc.Content, doc.PublicPolicy, doc.Summary, doc.Thumbnail, null);
            }
            // If the write or modify fails, its response is returned as is and no attachment or
            // link is attempted.
            if (!docOp)
            {
                return docOp;
            }
            // The caller's policy has to be saved here, because doc is replaced below by the
            // server's result, which is Private for a new document.
            PublicPolicy befPolicy = doc.PublicPolicy;
            doc = docOp.Result;

            for (int i = 0; files != null && i < files.Count; i++)
            {
                // On failure, the document written above is removed, so a partly built document is
                // not left behind, and SetStatus copies the failing status into docOp.
                var addOp = await app.Document.AddAttachment(doc, files[i]);
                if (!addOp)
                {
                    await app.Document.Remove(doc.BoardId, doc.Id);
                    docOp.SetStatus(addOp);
                    return docOp;
                }
            }

            for (int i = 0; linkUsers != null && i < linkUsers.Length; i++)
            {
                var addOp = await app.Document.AddLinkUser(doc, linkUsers[i]);
                if (!addOp)
                {
                    await app.Document.Remove(doc.BoardId, doc.Id);
                    docOp.SetStatus(addOp);
                    return docOp;
                }
            }

            // The document only becomes Private-to-caller-policy after all additions succeed; the
            // result of this Modify is not checked.
            if (doc.PublicPolicy == PublicPolicy.Private)
            {
                await app.Document.Modify(doc, null, null, befPolicy, null, null);
                docOp.Result.PublicPolicy = doc.PublicPolicy;
            }
            return docOp;
        }

        private bool Is(ResultStatus t, params ResultStatus[] oks)
        {
            foreach (ResultStatus item in oks)
            {
                if (t == item)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
