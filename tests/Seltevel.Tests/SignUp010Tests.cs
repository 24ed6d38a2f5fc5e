using System;
using System.Linq;
using ElementManagement;
using MINEZA;
using Seltevel.Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Seltevel.Tests.Frames;

namespace Seltevel.Tests
{
    /// <summary>010: sign-up and the avatar maker, from the boot scene against the web API stand-in.</summary>
    [Collection("Engine")]
    public class SignUp010Tests : IClassFixture<AppFixture>
    {
        /// <summary>
        /// The shared password for accounts made here and typed by SignIn. Its 8 characters meet
        /// the 8~16 rule checked in the account data test.
        /// </summary>
        const string Password = "pass123!";
        readonly AppFixture app;

        public SignUp010Tests(AppFixture app)
        {
            this.app = app;
            // Until returns false if its wait runs out, so a startup that never finishes fails the
            // test with this message instead of hanging.
            Assert.True(Until(() => app.Startup.IsInitialized && InitItemManager.main.Inited), "the start did not finish");
        }

        static PageNavigator Navigator => UIManager.main.navigator;
        static InitItemManager Items => InitItemManager.main;

        static T Open<T>(string uri) where T : BasePage
        {
            // Go's task is waited on with a limit of 20, and then the page itself must come up as
            // a T.
            Wait(Navigator.Go(uri), 20, "navigation did not end");
            return Ready<T>();
        }

        static T Ready<T>() where T : BasePage
        {
            // The wait needs both the page type and isReady, and only after that is CurrentPage
            // cast to T.
            Assert.True(Until(() => Navigator.CurrentPage is T page && page.isReady), typeof(T).Name + " is not up");
            return (T)Navigator.CurrentPage;
        }

        /// <summary>
        /// Looks the id up as a "#" selector within the current page's Context only.
        /// </summary>
        static GameObject Find(string id) => Navigator.CurrentPage.Context.SelectFirst("#" + id).gameObject;
        /// <summary>
        /// Tests treat a name Commands can find as shown and a name it cannot find as hidden.
        /// </summary>
        static bool Shown(string name) => Seltevel.Player.Commands.Find(name) != null;
        /// <summary>
        /// The test fails, naming the command, if EngineHost.Tap reports that the object did not
        /// take the tap.
        /// </summary>
        static void Tap(string name) => Assert.True(EngineHost.Tap(Seltevel.Player.Commands.Find(name)), $"'{name}' takes no tap");
        /// <summary>
        /// Sets InputField.text directly; the account data test checks the page's reaction right
        /// after each call.
        /// </summary>
        static void Type(string id, string text) => Find(id).GetComponent<InputField>().text = text;

        static void SignOut()
        {
            // After signing out, UserManager's users are refreshed so they no longer reflect the
            // previous account.
            Wait(RApp.DefaultInstance.User.SignOutAsync());
            Wait(UserManager.main.UpdateUsers());
        }

        /// <summary>A new account, signed in, with no avatar yet and nobody active.</summary>
        static string NewAccount()
        {
            SignOut();
            // Worked: "kid" plus the 32 hex digits of a Guid is cut to 12 characters, i.e. "kid"
            // and 9 hex digits, then "@seltevel.test" is appended.
            var id = $"kid{Guid.NewGuid():N}".Substring(0, 12) + "@seltevel.test";
            Assert.True(Wait(RApp.DefaultInstance.User.SignUpAsync(false, id, Password, id, null)));
            // UpdateAll and then UpdateUsers bring the app and UserManager up to date with the
            // new, signed-in account.
            Wait(RApp.DefaultInstance.UpdateAll());
            Wait(UserManager.main.UpdateUsers());
            return id;
        }

        /// <summary>AvatarCheck's commit, as its button runs it, to its end (the way on to "/" included); the user it made active.</summary>
        static AppUser Commit(Pages_Auth_SignUp_AvatarCheck page)
        {
            AppUser made = null;
            // ??= keeps only the first user made active during the commit.
            Action<UserManager, AppUser, AppUser> changed = (_, before, user) => made ??= user;
            UserManager.main.onChangedActiveUser += changed;
            // Next is the method the page's button runs.
            var next = page.Next();
            Assert.True(Until(() => next.IsCompleted), "the commit did not end");
            // The condition never holds, so this just runs frames until its limit of 1 ends, which
            // lets the room join begun by the active user settle before the handler is removed.
            Until(() => false, 1); // what the active user starts (a room join) settles
            UserManager.main.onChangedActiveUser -= changed;
            Assert.True(made != null, "no user became active");
            return made;
        }

        /// <summary>The catalogue ids of the parts the shared avatar wears now.</summary>
        static string[] Worn() => Items.Entities.Where(e => e.part != null && Items.RuntimeAvatar.Parts.Contains(e.part)).Select(e => e.item.Item.Id).ToArray();

        [Fact]
        public void Catalogue_LoadsAtStart_GroupedByTheDigitsOfItsIds_AndDressesTheAvatarWithThePresetsWeights()
        {
            // The categories come from the catalogue loaded at start, and their ids are 0 to 4.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Items.Categories.Select(c => c.id));
            Assert.Equal((2, 2, 1), (Items.GetItemCount(1), Items.GetItemColorCount(1, 0), Items.GetItemColorCount(3, 1)));
            Assert.Equal(4, Items.GetSkinColorCount());
            Assert.Equal("avatar-basic", Items.Avatar.ClassId);
            // Compares only the part kind before the first '-' in each worn id, in the order the
            // entities list them.
            Assert.Equal(new[] { "hair", "top", "bottom", "body" }, Worn().Select(id => id.Split('-')[0]));
            var avatar = Items.RuntimeAvatar;
            // The avatar's weight parameters equal the preset's values, 0.5 and 0.4.
            Assert.Equal(new[] { 0.5f, 0.4f }, avatar.Weighter.Parameters.Select(p => p.Value));
            // The head's scale is checked to 3 decimal places.
            Assert.Equal(0.96f, avatar.transform.Find("Armature/Hips/Head").localScale.x, 3);
            Assert.NotEmpty(avatar.GetComponentsInChildren<SkinnedMeshRenderer>(true));
        }

        [Fact]
        public void SignUpEntry_LeadsToTheTerms_WhichWantServiceAndPrivacy_AndAgreeAll()
        {
            Open<Pages_Auth_SignUp>("/Pages/Auth/SignUp");
            Tap("#kakao");
            Ready<Pages_Auth_SignUp_Agreement>();
            // Tapping Next before agreeing to anything opens the service terms popup.
            Tap("Next");
            Assert.True(Shown("ServicePopup"));
            Tap("CloseService");
            // Closing the service popup marks the service terms agreed and goes on to the privacy
            // popup.
            Assert.True(Shown("AgreedService") && Shown("PrivacyPopup") && !Shown("ServicePopup"));
            Tap("ClosePrivacy");
            // Tapping AgreedPrivacy takes the privacy agreement back, so Next asks again only for
            // privacy.
            Tap("AgreedPrivacy");
            Tap("Next");
            Assert.True(Shown("PrivacyPopup") && !Shown("ServicePopup"));
            Tap("ClosePrivacy");
            Tap("AgreeAll");
            // AgreeAll also sets the advertising agreement, and the unagreed privacy toggle is no
            // longer shown.
            Assert.True(Shown("AgreedAll") && Shown("AgreedAdvertise") && !Shown("AgreePrivacy"));
            Tap("Next");
            Ready<Pages_Auth_SignUp_Info>();
        }

        [Fact]
        public void Naver_ShowsTheNpcsMessagesInTurnThroughLocalize_ThenGoesBack()
        {
            Open<Pages_Auth_SignUp>("/Pages/Auth/SignUp");
            Tap("#naver");
            Ready<Pages_NPC_Message>();
            var box = Find("message").GetComponent<Text>();
            // The text is compared with the Localize value instead of a literal, so the check does
            // not depend on the language in use.
            Assert.Equal(Localize.Get<string>("FIRST_GREETING1_HI1_BOX1").value, box.text);
            Tap("#next");
            Assert.Equal(Localize.Get<string>("FIRST_GREETING1_HI1_BOX2").value, box.text);
            Tap("#next");
            // A tap of next after the last message returns to the sign-up page.
            Ready<Pages_Auth_SignUp>();
        }

        [Fact]
        public void AccountData_IsCheckedAsTyped_TheCommitOffTillAllHold_AndATakenIdIsFoundOnCommit()
        {
            // A real account is made and then signed out, so its id is taken on the server.
            var taken = NewAccount();
            SignOut();
            var info = Open<Pages_Auth_SignUp_Info>("/Pages/Auth/SignUp/Info");
            var commit = Find("commit").GetComponent<Button>();
            Type("idInput", "kid");
            Type("pwInput", Password);
            Type("pwCheckInput", Password);
            // "kid" is no email address, so the commit stays off and the id guide asks for one.
            Assert.False(commit.interactable);
            Assert.Contains("이메일 주소", Find("idGuide").GetComponent<Text>().text);
            Type("idInput", taken);
            // A taken id that is well formed still turns the commit on, because taken ids are only
            // found on commit.
            Assert.True(commit.interactable);
            // "pa12!" has 5 characters, below the 8~16 range the guide names.
            Type("pwInput", "pa12!");
            Assert.False(commit.interactable);
            Assert.Contains("8~16자", Find("pwGuide").GetComponent<Text>().text);
            Type("pwInput", Password);
            Type("pwCheckInput", Password + "?");
            Assert.False(commit.interactable);
            Type("pwCheckInput", Password);
            Assert.True(commit.interactable);

            Tap("Commit");
            Assert.True(Until(() => Find("idGuide").GetComponent<Text>().text == "중복된 아이디입니다."));
            // The refused commit leaves the user on the same page.
            Assert.Same(info, Navigator.CurrentPage);
            Type("idInput", "other" + taken);
            Type("idInput", taken);
            // Typing the refused id back turns the commit off again, so the page keeps the id it
            // found taken.
            Assert.False(commit.interactable);
            Type("idInput", "other" + taken);
            Assert.True(commit.interactable);
        }

        [Fact]
        public void Commit_CreatesTheAccountWithThePasswordAsTyped_AndGoesOnSignedInToTheWelcome()
        {
            SignOut();
            Open<Pages_Auth_SignUp_Info>("/Pages/Auth/SignUp/Info");
            var id = $"new{Guid.NewGuid():N}".Substring(0, 12) + "@seltevel.test";
            // The &, = and % in the password would all change meaning in a query string. The
            // sign-in at the end proves the account got the password exactly as typed.
            const string password = "a&b=c%41d1";
            Type("idInput", id);
            Type("pwInput", password);
            Type("pwCheckInput", password);
            Tap("Commit");
            Ready<Pages_Auth_Welcome>();
            Assert.Equal(id, RApp.DefaultInstance.User.CurrentUser.UserName);
            SignOut();
            Assert.True(Wait(RApp.DefaultInstance.User.SignInAsync(id, password)));
        }

        [Fact]
        public void CreateAccount_RefusedForATakenId_ShowsTheReasonAndGoesBack()
        {
            var taken = NewAccount();
            SignOut();
            var info = Open<Pages_Auth_SignUp_Info>("/Pages/Auth/SignUp/Info");
            // The CreateAccount page is reached directly with its query, the way the Info page's
            // commit would reach it.
            Navigator.Go($"/Pages/Auth/SignUp/CreateAccount?userName={taken}&password={Password}");
            var box = UIMessageBox.main.FindBox("def");
            // The refusal shows "DuplicatedField" in the "def" message box and returns to the same
            // Info page object.
            Assert.True(Until(() => Navigator.CurrentPage == info && box.gameObject.activeSelf && box.messageGroup.GetComponentInChildren<Text>().text == "DuplicatedField"));
            Assert.False(RApp.DefaultInstance.IsAuthenticated);
        }

        [Fact]
        public void Welcome_StepsThroughItsSlides_ThenOpensTheAvatarMaker()
        {
            NewAccount();
            var welcome = Open<Pages_Auth_Welcome>("/");
            // The slide shown is the only active shadowText under headerGroup.
            string Slide() => welcome.Context.Select("#headerGroup shadowText").Single(e => e.gameObject.activeSelf).GetComponent<Text>().text;
            var first = Slide();
            Tap("Next");
            Assert.NotEqual(first, Slide());
            Tap("Return");
            Assert.Equal(first, Slide());
            // After Return the welcome is back on the first slide, so three more Nexts pass the
            // last slide and open the random avatar maker.
            Tap("Next");
            Tap("Next");
            Tap("Next");
            Ready<Pages_Auth_SignUp_AvatarRandom>();
        }

        [Fact]
        public void AvatarRandom_TutorialLeadsToTheShake_WhichMakesARandomAvatar_ThenFreesTheCustomizeButton()
        {
            NewAccount();
            var page = Open<Pages_Auth_SignUp_AvatarRandom>("/Pages/Auth/SignUp/AvatarRandom");
            var avatar = Items.RuntimeAvatar;
            Assert.True(Shown("Tip1") && !Shown("Tip2"));
            Tap("PopupNext");
            Assert.True(Shown("Tip2") && !Shown("Tip1"));
            // The shared runtime avatar is moved under this page and shown.
            Assert.True(avatar.transform.IsChildOf(page.transform) && avatar.gameObject.activeInHierarchy);

            var before = avatar.GetComponentInChildren<SkinnedMeshRenderer>();
            EngineHost.Shake(new Vector3(4f, 4f, 0f));
            // The old renderer compares equal to null once Unity destroys it. The check also waits
            // until processing has ended and a new renderer exists.
            Assert.True(Until(() => before == null && !Items.IsProcessing && avatar.GetComponentInChildren<SkinnedMeshRenderer>() != null), "a shake made no new avatar");

            Tap("PopupNext");
            var custom = Find("customBtn");
            // During the tutorial the customize button sits inside the Tip3 popup with its Button
            // disabled.
            Assert.True(custom.transform.IsChildOf(Seltevel.Player.Commands.Find("Tip3").transform) && !custom.GetComponent<Button>().enabled);
            Tap("PopupNext");
            Assert.False(Shown("PopupNext"));
            // After the last tip the button is enabled and moved out of the popup, and the header
            // is shown.
            Assert.True(Shown("Header") && custom.GetComponent<Button>().enabled && !custom.transform.IsChildOf(Find("popup").transform));
        }

        [Fact]
        public void AvatarSelect_ChoosesAPartAColourAndASkinByTheirCodes_AndTheAvatarWearsThem()
        {
            NewAccount();
            var page = Open<Pages_Auth_SignUp_AvatarSelect>("/Pages/Auth/SignUp/AvatarSelect");
            Assert.True(Items.RuntimeAvatar.transform.IsChildOf(page.transform) && Items.RuntimeAvatar.gameObject.activeInHierarchy);
            Tap("TopTab");
            Assert.True(Shown("TopPanel") && !Shown("HairPanel"));
            Tap("Hoodie");
            // The tap starts loading the part, so the check waits until processing ends and a
            // top-hoodie id is worn.
            Assert.True(Until(() => !Items.IsProcessing && Worn().Any(id => id.StartsWith("top-hoodie"))));
            Assert.True(Seltevel.Player.Commands.Find("Hoodie").transform.Find("Selected").gameObject.activeSelf);
            Wait(page.SelectAvatarParts("1201"));
            Wait(page.SelectAvatarParts("0403"));
            Wait(page.SelectAvatarParts("0101"));
            // Bottoms are left out, and hair ids are cut to their first 9 characters, so only the
            // part kind and name are compared.
            Assert.Equal(new[] { "hair-long", "top-hoodie-yellow", "body-brown" }, Worn().Where(id => !id.StartsWith("bottom")).Select(id => id.StartsWith("hair") ? id.Substring(0, 9) : id));
            Assert.Equal(2, Items.RuntimeAvatar.Parts.HairId);
        }

        [Fact]
        public void AvatarCheck_CreatesTheSignedInAccountsAvatar_WhichBecomesTheActiveUser()
        {
            NewAccount();
            var made = Commit(Open<Pages_Auth_SignUp_AvatarCheck>("/Pages/Auth/SignUp/AvatarCheck"));
            var me = RApp.DefaultInstance.User.CurrentUser;
            // With no rawData, the commit makes the signed-in account's own user active.
            Assert.Equal(me.Id, made.Id);
            Assert.StartsWith(RApp.DefaultInstance.Host.ToString(), me.PhotoUrl);
        }

        [Fact]
        public void AvatarCheck_WithUserData_MakesASubAccountWithItsAvatar_WhichBecomesTheActiveUser()
        {
            NewAccount();
            // The user data is escaped so the JSON can travel as one query value.
            var raw = Uri.EscapeDataString("{\"displayName\":\"Mina\",\"isFemale\":true,\"birthday\":\"2018-05-04T00:00:00\"}");
            var child = Commit(Open<Pages_Auth_SignUp_AvatarCheck>("/Pages/Auth/SignUp/AvatarCheck?rawData=" + raw));
            Assert.NotEqual(RApp.DefaultInstance.User.CurrentUser.Id, child.Id);
            Assert.Equal(("Mina", GenderType.Female, new DateTime(2018, 5, 4)), (child.DisplayName, child.Gender.Value, child.BirthDay.Value));
            Assert.True(child.PhotoURL.IsExists());
            // UpdateAsync on the sub-account's own MinezaApp must succeed and report the same id
            // as the user it made.
            Assert.Equal(child.Id, Wait(child.MinezaApp.User.UpdateAsync(true)) ? child.MinezaApp.User.CurrentUser.Id : null);
        }

        /// <summary>Signed out, from the title: the sign-in page with the id and password typed and its button tapped.</summary>
        static void SignIn(string id)
        {
            SignOut();
            Open<Pages_Auth_Title>("/");
            Tap("#signIn");
            Ready<Pages_Auth_SignIn>();
            Type("id", id);
            Type("pw", Password);
            Tap("#signInBtn");
        }

        /// <summary>Runs the step, then frames until the room it joins has loaded: the loading page came and the hub is back.</summary>
        static void JoinsTheRoom(Action step)
        {
            var loading = false;
            // |= keeps the flag set once the loading page has been seen, even after the navigator
            // moves on.
            Action<PageNavigator, BasePage, BasePage> changed = (_, before, next) => loading |= next is Pages_InGame_Loading;
            Navigator.OnChangedCurrentPage += changed;
            step();
            // Waits for all three: the loading page was seen, the in-game page is current, and the
            // stage has stopped loading.
            Assert.True(Until(() => loading && Navigator.CurrentPage is Pages_InGame && !StageManager.main.IsLoading), $"the room was not joined: {Navigator.CurrentPage}");
            Navigator.OnChangedCurrentPage -= changed;
        }

        [Fact]
        public void SignIn_TakesAnAccountWithItsAvatarIntoTheRoom_AndOneWithoutToTheWelcome()
        {
            using var room = new RoomServer(0, app.Server);
            app.Server.RoomPort = room.Port;
            // The first account gets no avatar. The second gets one through Commit, which joins
            // the room.
            var bare = NewAccount();
            var id = NewAccount();
            AppUser made = null;
            JoinsTheRoom(() => made = Commit(Open<Pages_Auth_SignUp_AvatarCheck>("/Pages/Auth/SignUp/AvatarCheck")));

            SignIn(bare);
            Ready<Pages_Auth_Welcome>();
            // An account with no avatar goes to the welcome pages and leaves no active user.
            Assert.Null(UserManager.main.ActiveUser);

            JoinsTheRoom(() => SignIn(id));
            // Both the active user and the room connection belong to the user the commit made.
            Assert.Equal((made.Id, made.Id), (UserManager.main.ActiveUser.Id, StageManager.main.Connection.UserId));
            Assert.True(ItemManager.main.CurrentAvatar.IsLoaded);
            SignOut();
            Ready<Pages_Auth_Title>();
        }
    }
}
