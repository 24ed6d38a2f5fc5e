/*
 * Drives the app's contents pages end to end inside the engine. Each test navigates with the
 * shared PageNavigator, waits with Until until the page reports isReady, then finds elements by
 * selector, taps them through EngineHost and checks texts, attributes, page types and the user's
 * ticket count. The constructor runs before every test and blocks until the room and avatar have
 * loaded. Open, Find, Text and Tap all act on whatever page is current when they are called, so
 * each step relies on the navigation before it having ended. The "Engine" collection runs these
 * tests one at a time over static engine state such as UIManager.main, so pages, the current
 * directory and the user's tickets carry over from test to test.
 */
using System;
using System.IO;
using System.Linq;
using ElementManagement;
using MINEZA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Seltevel.Tests.Frames;

namespace Seltevel.Tests
{
    /// <summary>010's contents pages, opened through the boot scene by a user in the room, against the web API and room server stand-ins.</summary>
    [Collection("Engine")]
    public class Contents010Tests : IClassFixture<RoomFixture>
    {
        /// <summary>
        /// Set after the first constructor passes. From then on the constructor no longer requires
        /// the in-game page, because an earlier test may have left a contents page open.
        /// </summary>
        static bool inRoom;

        /// <summary>
        /// xUnit builds a new instance for each test, so this wait runs before every test, while
        /// the RoomFixture is shared by the class.
        /// </summary>
        public Contents010Tests(RoomFixture room)
        {
            // in the room: its loading page has gone to the hub once
            Assert.True(Until(() => !StageManager.main.IsLoading && ItemManager.main.CurrentAvatar?.IsLoaded == true && (inRoom || Navigator.CurrentPage is Pages_InGame)), "the room did not load");
            inRoom = true;
        }

        static string Root
        {
            get
            {
                // Walks up from the test binaries' folder to the first folder holding
                // Seltevel.sln. Finding the file is the loop's only exit.
                var root = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "Seltevel.sln"))) root = Path.GetDirectoryName(root);
                return root;
            }
        }

        static PageNavigator Navigator => UIManager.main.navigator;
        /// <summary>
        /// Read fresh on every call, so helpers always see the page that is current now, not the
        /// one current when a test began.
        /// </summary>
        static BasePage Page => Navigator.CurrentPage;

        /// <summary>
        /// Fails with the message if the navigation task has not ended within the limit of 20 given
        /// to Wait.
        /// </summary>
        static void Go(string uri) => Wait(Navigator.Go(uri, EPageNavigationFlags.LockCanvas), 20, "navigation did not end");

        static T Open<T>(string uri) where T : BasePage
        {
            Go(uri);
            // An ended navigation does not mean the page has loaded, so this polls until the
            // current page is of type T and reports isReady.
            Assert.True(Until(() => Page is T page && page.isReady), $"{uri} is not ready");
            return (T)Page;
        }

        static Element Find(string query) => Page.Context.SelectFirst(query);
        /// <summary>
        /// Yields the element's "text" attribute, or null when it has none.
        /// </summary>
        static string Text(string query) => Find(query).GetAttributeOrNull("text");
        /// <summary>
        /// Fails naming the query when EngineHost.Tap reports that the element took no tap.
        /// </summary>
        static void Tap(string query) => Assert.True(EngineHost.Tap(Find(query).gameObject), $"{query} takes no tap");

        [Fact]
        public void Quest_BackButtonGoesBack_AndTheRewardPageShows()
        {
            Open<Pages_Contents_Video_Search>("/Pages/Contents/Video/Search");
            Open<Pages_Contents_Quest>("/Pages/Contents/Quest");
            Tap("#backBtn");
            Assert.True(Until(() => Page is Pages_Contents_Video_Search));

            Open<Pages_Contents_Reward>("/Pages/Contents/RewardGet");
            // The reward page's OK button links to "/", the hub.
            Assert.Equal("/", Find("#ok").GetAttribute("href"));
        }

        [Fact]
        public void VideoList_FiltersByCategoryTab_AndGroupsByLabel()
        {
            Open<Pages_Contents_Video_Select>("/Pages/Contents/Video/Select");
            // Flattens the list into one string: each line's title, a colon, then its items' texts
            // joined by ", ", with lines joined by " | ", for example "A: x, y | B: z".
            string Rows() => string.Join(" | ", Page.Context.Select("#itemContainer #lineTemplate").Select(l => l.SelectFirst(".title").GetAttributeOrNull("text") + ": " + string.Join(", ", l.Select(".text").Select(t => t.GetAttributeOrNull("text")))));
            Assert.Equal("인기 콘텐츠: 해님 달님, 토끼와 거북이 | 최신 콘텐츠: 아기 돼지 삼형제", Rows());
            // The second tab replaces both lines with that tab's single line.
            Tap("#tab1");
            Assert.Equal("지금 뜨는 콘텐츠: 숫자 세기", Rows());
            var item = Find("#itemContainer btn");
            // Only the prefix is checked; the doc value after it varies.
            Assert.StartsWith("/Pages/Contents/Video/Play?board=video&doc=", item.GetAttribute("href"));
        }

        [Fact]
        public void Video_PlaysWithProgressAndTime_Pauses_AndGivesTheRewardPast90Percent()
        {
            Open<Pages_Contents_Video_Select>("/Pages/Contents/Video/Select");
            var href = Find("#itemContainer btn").GetAttribute("href");
            var play = Open<Pages_Contents_Video_Play>(href);
            var player = play.GetComponentInChildren<UnityEngine.Video.VideoPlayer>();
            // The page starts playback by itself; no play tap is needed.
            Assert.True(Until(() => player.isPlaying));
            Assert.Equal("해님 달님", Text("#title"));
            EngineHost.Frames(70);
            // After 70 frames the bar's right anchor, its filled fraction, must lie between 0.1
            // and 0.2, and the time text must read one second.
            Assert.InRange(((RectTransform)Find("#progress").transform).anchorMax.x, 0.1f, 0.2f);
            Assert.Equal("0:00:01", Text("#playTime"));

            // The play controls start hidden; tapping the background shows them so that the pause
            // button can take the tap.
            Assert.False(Find("#playUI").gameObject.activeSelf);
            Tap("#background");
            Tap("#pauseButton");
            var paused = player.time;
            EngineHost.Frames(30);
            Assert.False(player.isPlaying);
            // While paused, 30 frames pass without moving the clip's time or leaving the page.
            Assert.Equal(paused, player.time);
            Assert.IsType<Pages_Contents_Video_Play>(Page);
            Tap("#playButton");
            Assert.True(Until(() => Page is Pages_Contents_Reward));
            Assert.True(player.time / player.length > 0.9);
        }

        [Fact]
        public void VideoSearch_VoiceButtonShowsTheVoiceInputAfterASecond()
        {
            Open<Pages_Contents_Video_Search>("/Pages/Contents/Video/Search");
            // Found through the transform rather than by selector, and held so its active flag can
            // be polled.
            var voice = Page.transform.Find("VoiceInput").gameObject;
            Tap("#voiceSearch");
            EngineHost.Frames(30);
            // Still hidden 30 frames after the tap; it must appear within Until's limit of 3.
            Assert.False(voice.activeSelf);
            Assert.True(Until(() => voice.activeSelf, 3));
        }

        [Fact]
        public void Music_ShowsTheLyricsInStepWithTheClipsTime()
        {
            var cwd = Directory.GetCurrentDirectory();
            // The relative musicPath is resolved from the current directory, so the test moves
            // into the content folder whose path contains "010_Seltevel". The finally block
            // restores the directory, since later tests share the process.
            Directory.SetCurrentDirectory(Seltevel.Player.Scene.ContentFolders(Root).First(f => f.Contains("010_Seltevel")));
            try
            {
                var music = Open<Pages_Contents_Music_Play>("/Pages/Contents/Music/Play?musicPath=Music/Song.mp3");
                var source = music.GetComponent<AudioSource>();
                Assert.True(Until(() => source.isPlaying));
                Assert.True(Until(() => Text("#caption") == "반짝 반짝 작은 별"));
                // Each caption appears at its sync time: the first while the clip is between 0.5
                // and 0.6 s, the second between 2 and 2.1 s.
                Assert.InRange(source.time, 0.5f, 0.6f);
                Assert.True(Until(() => Text("#caption") == "아름답게 비치네"));
                Assert.InRange(source.time, 2f, 2.1f);
                Assert.InRange(Find("#progress").GetComponent<Image>().fillAmount, 0.3f, 0.4f);
            }
            finally { Directory.SetCurrentDirectory(cwd); }
        }

        [Fact]
        public void Music_LyricsThatEndWithoutTheirBodyEnd_OrWithACommentAndALastCaptionOfSeveralLines_AreRead()
        {
            // Both clips get a .mp3.json giving m_Length 6. Many.smi has a comment before its one
            // SYNC, and that caption's two lines are split by <br> with no closing tag before
            // </BODY>.
            var folder = TestContent.Folder(("Cut.mp3.json", "{ \"m_Length\": 6 }"), ("Many.mp3.json", "{ \"m_Length\": 6 }"),
                ("Many.smi", "<SAMI>\r\n<BODY>\r\n<!-- verse one -->\r\n<SYNC Start=500><P Class=KRCC>\r\nTwinkle twinkle<br>\r\nlittle star\r\n</BODY>\r\n</SAMI>\r\n"));
            // Cut.smi is the real Song.smi cut to its first 154 bytes, so its body stops partway.
            // The page must still read the caption that precedes the cut.
            File.WriteAllBytes(Path.Combine(folder, "Cut.smi"), File.ReadAllBytes(Path.Combine(Root, "010_Seltevel/src/Assets/Resources/Music/Song.smi")).Take(154).ToArray());
            var cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                Open<Pages_Contents_Music_Play>("/Pages/Contents/Music/Play?musicPath=Cut.mp3");
                Assert.True(Until(() => Text("#caption") == "아름답게 비치네"));
                Open<Pages_Contents_Music_Play>("/Pages/Contents/Music/Play?musicPath=Many.mp3");
                // The <br> becomes a newline in the shown caption.
                Assert.True(Until(() => Text("#caption") == "Twinkle twinkle\nlittle star"));
            }
            finally { Directory.SetCurrentDirectory(cwd); }
        }

        /// <summary>
        /// The user property "cache0" read as an int. The quiz tests compare it before and after a
        /// game is played or made.
        /// </summary>
        static int Tickets() => UserManager.main.ActiveUser.MinezaApp.UserProperty.GetInt("cache0");

        /// <summary>The list's games once it has loaded.</summary>
        static string[] Games()
        {
            // Waits for room loading to end before reading. Shown, by contrast, reads at once.
            Assert.True(Until(() => !LoadingProcess.LoadingProcessSystem.IsLoading(LoadingProcess.LoadingType.Room)));
            return Shown();
        }

        /// <summary>
        /// Counts only active item templates, since inactive ones are not on screen, and names each
        /// by its themeTitle text.
        /// </summary>
        static string[] Shown() => Page.Context.Select("#playListCanvas .itemContainer .itemTemplate").Where(e => e.gameObject.activeSelf)
            .Select(e => e.SelectFirst("themeTitle").GetAttributeOrNull("text")).ToArray();

        [Fact]
        public void QuizList_ByThemeAndCategory_ThenThePlayPopupSpendsSixTickets()
        {
            Open<Pages_Contents_CloudGame_PlayList>("/Pages/Contents/MiniGame/PlayList");
            // The list opens on one game. Category 2 of the first theme is empty, the second
            // theme's tab shows another single game, and category 0 lists one game again.
            Assert.Equal(new[] { "동물" }, Games());
            Tap("#category2");
            Assert.Empty(Games());
            Tap("#themeTab Theme1");
            Assert.Equal(new[] { "음식" }, Games());
            Tap("#category3");
            Assert.Empty(Games());
            Tap("#category0");
            Assert.Single(Games());
            var before = Tickets();
            // Taps the last item in the container to open its play popup.
            Assert.True(EngineHost.Tap(Page.Context.Select("#playListCanvas .itemContainer .item").Last().gameObject));
            Assert.True(Until(() => Find("#playListCanvas popup").gameObject.activeSelf));
            Assert.Equal($"{before}/6", Text("#playListCanvas popup .cost"));
            Assert.Equal("제작자 - Seltevel", Text("#gameMaker"));
            Tap("#playListCanvas popup .play");
            Assert.True(Until(() => Page is Pages_Contents_MiniGame_Play page && page.isReady));
            Assert.Equal(before - 6, Tickets());
        }

        [Fact]
        public void QuizMaking_FiveAnswersChosen_SubjectWritten_PublishedUnderMine()
        {
            Open<Pages_Contents_CloudGame_PlayList>("/Pages/Contents/MiniGame/PlayList");
            var before = Tickets();
            Tap("#playListCanvas ToMake");
            Tap("#makeItem");
            Assert.True(Until(() => Text("#makeListCanvas popup .cost") == $"{before}/6"));
            // Making also costs 6 tickets, taken when the popup's Make button is tapped.
            Tap("#makeListCanvas popup Make");
            Assert.True(Until(() => Page is Pages_Contents_MiniGame_Make page && page.isReady));
            var make = (Pages_Contents_MiniGame_Make)Page;
            Assert.Equal(before - 6, Tickets());

            var pictures = Page.Context.Select("#Type0 btn").ToArray();
            // Each picture's first class name is its number. The first five are tapped in order,
            // so answer slots 0 to 4 must carry those numbers in that order.
            var chosen = pictures.Take(5).Select(p => int.Parse(p.GetClassName(0))).ToArray();
            foreach (var picture in pictures.Take(5)) Assert.True(EngineHost.Tap(picture.gameObject));
            // Once five answers are chosen, the commit button and the save popup are shown.
            Assert.True(Find("#commitButton").gameObject.activeSelf);
            Assert.True(Find("#popup .save").gameObject.activeSelf);
            Assert.Equal(chosen.Select(i => i.ToString()), Enumerable.Range(0, 5).Select(i => Find("#answer" + i).GetClassName(0)));

            Tap("#save");
            Assert.True(Until(() => Page is Pages_Contents_MiniGame_EditSubject page && page.isReady));
            // The make page held from before the navigation still has the chosen numbers in
            // data.m_AnswerList, in tap order.
            Assert.Equal(chosen, make.data.m_AnswerList);
            Tap("#word0");
            // The first word is written into the subject after a leading space.
            Assert.Equal(" 동물", Text("#subject"));
            Tap("#commit");
            Assert.True(Until(() => Page is Pages_Contents_CloudGame_PlayList page && page.isReady));
            Assert.Equal(new[] { "동물" }, Games());
            // After the commit, the list returns with Category3On active and shows the one game.
            Assert.True(Find("#categoryTab Category3On").gameObject.activeSelf);
        }

        [Fact]
        public void QuizPlay_ById_HitsAMissTheClearAndTheResult()
        {
            // Looks up the game's id through the document API, searching the first 100 "gameText"
            // documents for the subject.
            var games = Wait(RApp.DefaultInstance.Document.GetList("gameText", 0, 100)).Result.result;
            var id = games.First(d => d.Subject == "동물 찾기").Id;
            var play = Open<Pages_Contents_MiniGame_Play>("/Pages/Contents/MiniGame/Play?gameId=" + id);
            // The cell element whose class is the picture's number.
            Element Picture(int n) => Find("Cell ." + n);

            Assert.True(EngineHost.Tap(Picture(10).gameObject));
            // A wrong pick marks its cell "wrong" and opens no popup.
            Assert.True(Picture(10).Parent.HasClassName("wrong"));
            Assert.False(Find("#popup .right").gameObject.activeSelf);
            // These five numbers are the game's answers. Each hit marks both the cell and its
            // answer slot "correct" and opens the right popup, which #rightOk must close before
            // the next tap.
            foreach (var n in new[] { 0, 20, 40, 60, 80 })
            {
                Assert.True(EngineHost.Tap(Picture(n).gameObject));
                Assert.True(Picture(n).Parent.HasClassName("correct"));
                Assert.True(Find($".AnswerList .{n} answer").HasClassName("correct"));
                Assert.True(Find("#popup .right").gameObject.activeSelf);
                Tap("#rightOk");
                Assert.False(Find("#popup .right").gameObject.activeSelf);
            }
            // The fifth hit opens the clear popup at once. The result popup follows within Until's
            // limit of 5, with the count, the "great" badge and the seconds taken.
            Assert.True(Find("#popup .clear").gameObject.activeSelf);
            Assert.True(Until(() => Find("#popup .result").gameObject.activeSelf, 5));
            Assert.Equal("5 / 5", Text("#result"));
            Assert.Equal("5개 맞았어요!", Text("#countMessage"));
            Assert.True(Find("#popup .result .great").gameObject.activeSelf);
            Assert.Matches("^<size=96>[0-9]+</size>초 걸렸어요!$", Text("#timeMessage"));
            Assert.NotNull(Page.transform.Find("Model").GetComponentInChildren<AvatarBehaviour>());
        }

        /// <summary>
        /// Uses the first furniture of that name on the current map. First throws when there is
        /// none.
        /// </summary>
        static FurnitureInstance OnMap(string name) => ItemManager.main.CurrentMap.Children.OfType<FurnitureInstance>().First(f => f.Name.Value == name);

        /// <summary>A stroke over the model's first paintable renderer; its texture.</summary>
        static Texture2D Stroke(Pages_Contents_Paint paint)
        {
            // Puts one finger down on the preview where the preview camera sees the first
            // paintable texture's object, holds it for two frames, then lifts it. Returns that
            // texture so the caller can read its pixels.
            var cam = paint.transform.Find("PreviewCam").GetComponent<Camera>();
            var body = paint.transform.Find("PaintObject").GetComponentsInChildren<PaintIn3D.P3dPaintableTexture>().First();
            EngineHost.FingerDown(paint.transform.Find("Preview").gameObject, 0, cam.WorldToScreenPoint(body.transform.position));
            EngineHost.Frames(2);
            EngineHost.FingerUp(0);
            return body.Texture;
        }

        [Fact]
        public void Paint_ARoomItemWithAPen_AStroke_UndoAndRedo()
        {
            var paint = Open<Pages_Contents_Paint>("/Pages/Contents/Paint?item=" + OnMap("Chair").Id);
            // The page starts with a red brush. Pen 1 makes the brush and the colour button blue
            // and activates only the second of the three pen markers.
            Assert.Equal(Color.red, paint.GetComponent<PaintIn3D.P3dPaintSphere>().Color);
            Tap("#pen1");
            Assert.Equal(Color.blue, paint.GetComponent<PaintIn3D.P3dPaintSphere>().Color);
            Assert.Equal(Color.blue, Find("#colorBtn").GetComponent<Image>().color);
            Assert.Equal(new[] { false, true, false }, Page.Context.Select("#pens .active").Select(e => e.gameObject.activeSelf));

            var texture = Stroke(paint);
            // The centre pixel, for example (256, 256) on a 512×512 texture.
            var middle = new Vector2Int(texture.width / 2, texture.height / 2);
            Assert.Equal(Color.blue, texture.GetPixel(middle.x, middle.y));
            Tap("#undo");
            // Undo and redo act on the same Texture2D object, so the reference held from Stroke
            // shows each change.
            Assert.NotEqual(Color.blue, texture.GetPixel(middle.x, middle.y));
            Tap("#redo");
            Assert.Equal(Color.blue, texture.GetPixel(middle.x, middle.y));
        }

        [Fact]
        public void Paint_FromTheHubTakesAFurniture_SaveUploadsAndTheRoomShowsTheNewTexture_ThenTheReward()
        {
            Go("/");
            Assert.IsType<Pages_InGame>(Page);
            // From the hub the page picks its own item. The private field "item" is read by
            // reflection to learn which one, so renaming that field breaks this test.
            Tap("#paint");
            Assert.True(Until(() => Page is Pages_Contents_Paint page && page.isReady));
            var paint = (Pages_Contents_Paint)Page;
            var item = (ItemInstance)typeof(Pages_Contents_Paint).GetField("item", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(paint);
            Assert.IsType<FurnitureInstance>(item);
            Stroke(paint);
            Tap("#save");
            Assert.True(Until(() => Page is Pages_Contents_Reward));
            var texture = item.Children.OfType<TextureInstance>().First();
            // After saving, the item's first texture child must get an AssetPath under the user's
            // host "Files/" and load as a Texture2D.
            Assert.True(Until(() => texture.AssetPath.Value.StartsWith(UserManager.main.ActiveUser.MinezaApp.Host + "Files/") && texture.UnityObject.Value is Texture2D));
            var target = ((GameObject)item.UnityObject.Value).transform.Find(texture.Target.Value).GetComponent<Renderer>();
            // The renderer at the texture's Target path in the placed furniture must use that very
            // texture as its main texture.
            Assert.Same(texture.UnityObject.Value, target.material.mainTexture);
        }

        [Fact]
        public void Paint_WithAnIdNotFound_SaysSoAndGoesBack()
        {
            Open<Pages_Contents_Video_Search>("/Pages/Contents/Video/Search");
            // An id the test expects to match no item. The page must show the "def" message box
            // with "Not found item" and return to the search page.
            Go("/Pages/Contents/Paint?item=424242");
            var box = UIMessageBox.main.FindBox("def");
            Assert.True(Until(() => box.gameObject.activeSelf && Page is Pages_Contents_Video_Search));
            Assert.Equal("Not found item", box.GetComponentsInChildren<Text>().Select(t => t.text).First(t => t.StartsWith("Not")));
        }

        [Fact]
        public void TextIncludeLString_PutsTheLocalizedKeyInItsText_AndLeavesAClosingBracketAlone()
        {
            // the app's texts, as the start adds them (another test may have put its own database in their place)
            Localize.AddDatabase(((LocalizeDatabaseAsset)EngineHost.assetLoader(Path.Combine(Root, "010_Seltevel/src/Assets/Resources/Localize.json"), typeof(LocalizeDatabaseAsset))).database);
            var go = new GameObject("Title", typeof(Text), typeof(TextIncludeLString));
            try
            {
                var text = go.GetComponent<TextIncludeLString>();
                // A bracketed key is replaced by its localized value, and the text after it is
                // kept as it is.
                text.Text = "[QUEST_TITLE] 1";
                Assert.Equal(Localize.Get<string>("QUEST_TITLE").value + " 1", go.GetComponent<Text>().text);
                Assert.NotEqual("[QUEST_TITLE] 1", go.GetComponent<Text>().text);
                // A lone "[" with nothing after it is left unchanged.
                text.Text = "3 [";
                Assert.Equal("3 [", go.GetComponent<Text>().text);
            }
            finally { UnityEngine.Object.DestroyImmediate(go); }
        }

        [Fact]
        public void ScrollRectDelegateParent_TheVideoRowsDragTheListTheyAreIn()
        {
            Open<Pages_Contents_Video_Select>("/Pages/Contents/Video/Select");
            var list = Find("#itemContainer").GetComponent<ScrollRect>();
            var row = Find("#itemContainer #lineTemplate").gameObject;
            var before = list.content.anchoredPosition;
            // The drag is given to the row, yet the list's content must move by the same 120
            // units, so the row hands its drag to the ScrollRect above it.
            Assert.True(EngineHost.Drag(row, new Vector2(0, 120)));
            Assert.Equal(before + new Vector2(0, 120), list.content.anchoredPosition);
        }

        [Fact]
        public void RawImageFromCamera_ThePaintPreviewShowsTheCamerasTexture_TwoFingersTurnTheModel()
        {
            var paint = Open<Pages_Contents_Paint>("/Pages/Contents/Paint?item=" + OnMap("Lamp").Id);
            var preview = paint.transform.Find("Preview").gameObject;
            var cam = paint.transform.Find("PreviewCam").GetComponent<Camera>();
            var rt = (RenderTexture)preview.GetComponent<RawImage>().texture;
            // The preview shows the camera's own target texture, which is 1080×1080.
            Assert.Same(rt, cam.targetTexture);
            Assert.Equal((1080, 1080), (rt.width, rt.height));

            var model = paint.transform.Find("PaintObject");
            EngineHost.Frames(20); // the page's turn to its first side ends
            var side = model.localRotation;
            // Two fingers 200 units apart move right together in steps of 40, from x = 0 to 400,
            // one frame per step.
            EngineHost.FingerDown(preview, 0, new Vector2(100, 900));
            EngineHost.FingerDown(preview, 1, new Vector2(300, 900));
            EngineHost.Frame();
            for (int x = 0; x <= 400; x += 40)
            {
                EngineHost.FingerMove(0, new Vector2(100 + x, 900));
                EngineHost.FingerMove(1, new Vector2(300 + x, 900));
                EngineHost.Frame();
            }
            EngineHost.FingerUp(0);
            EngineHost.FingerUp(1);
            EngineHost.Frame();
            var turn = (Quaternion.Inverse(side) * model.localRotation).eulerAngles;
            // A turn.y of 359.5 gives -0.5, in range. The model must turn by between 0.05° and 1°
            // toward negative y, and not at all about x.
            Assert.InRange(turn.y - 360, -1f, -0.05f);
            Assert.Equal(0f, turn.x, 3);
        }

        [Fact]
        public void Video_WithNoBoardGiven_SaysTheDocumentIsNotFoundAndGoesBack()
        {
            Open<Pages_Contents_Video_Search>("/Pages/Contents/Video/Search");
            // Without a board, the play page reports an error titled "Error" and navigation
            // returns to the search page once the task has completed.
            var go = Navigator.Go("/Pages/Contents/Video/Play?doc=missing", EPageNavigationFlags.LockCanvas);
            var box = UIMessageBox.main.FindBox("def");
            Assert.True(Until(() => go.IsCompleted && box.gameObject.activeSelf && Page is Pages_Contents_Video_Search page && page.isReady));
            Assert.Equal("Error", box.titleText.text);
        }

        [Fact]
        public void MakeList_ItsPopupLeadsToMakingWithoutSpendingTickets()
        {
            Open<Pages_Contents_CloudGame_MakeList>("/Pages/Contents/CloudGame/MakeList");
            var tickets = Tickets();
            Assert.False(Find("#popup").gameObject.activeSelf);
            Tap("#open");
            Tap("#make");
            Assert.True(Until(() => Page is Pages_Contents_MiniGame_Make page && page.isReady));
            Assert.Equal(tickets, Tickets());
        }
    }
}
