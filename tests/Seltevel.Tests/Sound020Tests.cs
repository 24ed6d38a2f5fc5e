/*
 * Tests the SoundManager set up the way the boot scene holds it, its RwAudioMixer weights and the
 * Sfx components, plus one check inside the running boot scene. EngineHost.audioPlayed records
 * each play as "clip@source". Every Unity log message that is not a plain Log is collected, so
 * tests assert the order of plays and the errors reported. The constructor hooks both handlers and
 * Dispose removes them before SceneTest disposes. Sound020BootTests runs against AppFixture
 * instead and hooks its own recorder inside a try/finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Seltevel.Tests.Frames;

namespace Seltevel.Tests
{
    /// <summary>020: the SoundManager as the boot scene holds it (Player's Samples.Sound), its mixer, and the Sfx* components.</summary>
    [Collection("Engine")]
    public class Sound020Tests : SceneTest, IDisposable
    {
        readonly List<string> played = new List<string>();
        readonly Action<AudioSource, AudioClip> onPlayed;
        readonly List<string> errors = new List<string>();
        readonly Application.LogCallback onLog;

        public Sound020Tests()
        {
            // clip?.name lets a play with a null clip still be recorded, as "@source".
            onPlayed = (source, clip) => played.Add($"{clip?.name}@{source.name}");
            EngineHost.audioPlayed += onPlayed;
            // Warnings, errors and exceptions are collected; plain Log messages are not.
            onLog = (message, trace, type) => { if (type != LogType.Log) errors.Add(message); };
            Application.logMessageReceived += onLog;
        }

        public new void Dispose()
        {
            EngineHost.audioPlayed -= onPlayed;
            Application.logMessageReceived -= onLog;
            base.Dispose();
        }

        /// <summary>The boot scene's sound object with one more BGM clip, awake.</summary>
        SoundManager Sound()
        {
            // The object starts inactive, so the sample's setup and the extra clip are in place
            // before activation runs Awake.
            var go = Make("Sound", active: false, components: new[] { typeof(SoundManager), typeof(RwAudioMixer) });
            Seltevel.Player.Samples.Sound(go);
            var sound = go.GetComponent<SoundManager>();
            // Worked: 44100 × 20 samples, mono at 44100 Hz, make a 20 s clip.
            sound.clips.Add(new SoundClip { name = "bgm_room", clip = AudioClip.Create("bgm_room", 44100 * 20, 1, 44100, false) });
            go.SetActive(true);
            return sound;
        }

        [Fact]
        public void SoundManager_PlaysSfxAndUiSfxByName_LoopsBgmAndCrossFadesToAnother_AndTheMixerReturnsToDefaultAfterAnSfx()
        {
            var sound = Sound();
            var mixer = sound.GetComponent<RwAudioMixer>().audioMixer;
            Assert.Equal(new[] { 1f, 0f, 0f }, mixer.weights);

            sound.GetComponent<RwAudioMixer>().TransitionNarration();
            // Play with only a name goes to the SFX source; the call through SoundManager.main
            // reaches the same instance and goes to UISFX.
            sound.Play("click");
            SoundManager.main.Play("click", 1, SoundType.SFX_UI);
            Assert.Equal(new[] { "click@SFX", "click@UISFX" }, played);
            // After the narration transition and the two clicks, the weights read 0, 1, 0.
            Assert.Equal(new[] { 0f, 1f, 0f }, mixer.weights);
            EngineHost.Frames(20); // the clip's 0.2 s
            Assert.Equal(new[] { 1f, 0f, 0f }, mixer.weights);

            sound.Play("bgm_title", 0.8f, SoundType.BGM_LOOP);
            // GetbgmSwitch1 returns the BGM source now in use.
            var first = sound.GetbgmSwitch1();
            EngineHost.Frames(120);
            Assert.True(first.isPlaying && first.loop && first.clip.name == "bgm_title");
            // Asking again for the BGM already playing adds no new play, as the next assertion
            // shows.
            sound.Play("bgm_title", 0.8f, SoundType.BGM_LOOP); // the same BGM goes on
            Assert.Equal(new[] { "click@SFX", "click@UISFX", "bgm_title@BGM" }, played);

            sound.Play("bgm_room", 1, SoundType.BGM_LOOP);
            var second = sound.GetbgmSwitch1();
            Assert.NotSame(first, second);
            // The new BGM starts on a second source at its full volume of 1.
            Assert.True(second.isPlaying && second.clip.name == "bgm_room" && second.volume == 1f);
            Assert.True(first.isPlaying);
            EngineHost.Frames(15);
            // 15 frames in, the old source is between silent and its 0.8 start, so it is fading
            // out.
            Assert.True(first.volume > 0f && first.volume < 0.8f, $"fading: {first.volume}");
            EngineHost.Frames(30);
            // 45 frames after the switch, the old source has stopped and only the new one plays.
            Assert.False(first.isPlaying);
            Assert.True(second.isPlaying);
        }

        [Fact]
        public void UnknownClipName_IsReportedAndPlaysNothing()
        {
            var sound = Sound();
            Assert.Null(sound.GetSoundClip("nope"));
            sound.Play("nope");
            new SoundClipLink("nope").Play();
            Assert.Empty(played);
            // Each route logs the not-found message once, so there are exactly 2 errors.
            Assert.Equal(2, errors.Count(e => e.Contains("Not found audio clip : nope")));
        }

        [Fact]
        public void SfxComponents_PlayOnTheirEvents()
        {
            Sound();
            // Inactive until every component's clip link is set.
            var ui = Make("Button", active: false, components: new[] { typeof(SfxButtonClick), typeof(SfxButtonDown), typeof(SfxButtonUp), typeof(SfxButtonHover), typeof(SfxButtonHoverExit) });
            foreach (var sfx in ui.GetComponents<SfxPlay>()) sfx.clip = new SoundClipLink("click");
            ui.SetActive(true);
            // The pointer handlers are called directly with null event data.
            ui.GetComponent<SfxButtonClick>().OnPointerClick(null);
            ui.GetComponent<SfxButtonDown>().OnPointerDown(null);
            ui.GetComponent<SfxButtonUp>().OnPointerUp(null);
            ui.GetComponent<SfxButtonHover>().OnPointerEnter(null);
            ui.GetComponent<SfxButtonHoverExit>().OnPointerExit(null);
            // Each of the five button components plays the click on the UISFX source.
            Assert.Equal(Enumerable.Repeat("click@UISFX", 5), played);
            played.Clear();

            var page = Make("Page", active: false, components: new[] { typeof(SfxEnable), typeof(SfxEnableAndDisable), typeof(SfxDisable), typeof(SfxEnableSolo) });
            var enable = page.GetComponent<SfxEnable>();
            enable.clip = new SoundClipLink("bgm_title");
            enable.type = SoundType.BGM_LOOP;
            var both = page.GetComponent<SfxEnableAndDisable>();
            both.clip = new SoundClipLink("click");
            both.disableClip = new SoundClipLink("bgm_room");
            page.GetComponent<SfxDisable>().clip = new SoundClipLink("click");
            page.GetComponent<SfxEnableSolo>().clip = new SoundClipLink("bgm_room");
            var own = Make("Own", page.transform, components: new[] { typeof(AudioSource) });
            var oneShot = Make("OneShot", page.transform, components: new[] { typeof(SfxPlay) }).GetComponent<SfxPlay>();
            // With src set, SfxPlay plays on that AudioSource, named Own.
            oneShot.src = own.GetComponent<AudioSource>();
            oneShot.clip = new SoundClipLink("click");

            page.SetActive(true);
            Assert.Empty(played); // the Enable kinds wait for Start
            EngineHost.Frames(1);
            // After one frame, SfxEnableAndDisable's click plays on SFX, and SfxEnableSolo's clip
            // plays on the source named Page.
            Assert.Equal(new[] { "click@SFX", "bgm_room@Page" }, played);
            EngineHost.Frames(12); // a frame, then STween's 0.1 s
            Assert.Equal("bgm_title@BGM", played.Last());
            oneShot.Play();
            Assert.Equal("click@Own", played.Last());
            played.Clear();
            page.SetActive(false);
            // Disabling plays the disable clips in this order: SfxEnableAndDisable's bgm_room,
            // then SfxDisable's click.
            Assert.Equal(new[] { "bgm_room@SFX", "click@SFX" }, played);
        }
    }
    /// <summary>020 in the boot scene: a page's BGM and a tapped button's click play through the SoundManager.</summary>
    [Collection("Engine")]
    public class Sound020BootTests : IClassFixture<AppFixture>
    {
        readonly AppFixture app;
        public Sound020BootTests(AppFixture app) { this.app = app; }

        [Fact]
        public void TitlePlaysItsBgm_AndATappedButtonItsClick()
        {
            var played = new List<string>();
            Action<AudioSource, AudioClip> onPlayed = (source, clip) => played.Add($"{clip.name}@{source.name}");
            EngineHost.audioPlayed += onPlayed;
            try
            {
                // Waits for startup and the title page before checking any sound.
                Assert.True(Until(() => app.Startup.IsInitialized && UIManager.main.navigator.CurrentPage is Pages_Auth_Title));
                Assert.True(Until(() => played.Contains("bgm_title@BGM")));
                Assert.True(SoundManager.main.GetbgmSwitch1().isPlaying);
                var signIn = UIManager.main.navigator.CurrentPage.Context.SelectFirst("#signIn").gameObject;
                Assert.True(EngineHost.Tap(signIn));
                // The click is recorded as soon as the tap returns, before the page changes.
                Assert.Equal("click@UISFX", played.Last());
                Assert.True(Until(() => UIManager.main.navigator.CurrentPage is Pages_Auth_SignIn));
            }
            finally
            {
                // The handler is removed even when an assertion fails, so it does not record plays
                // in later tests.
                EngineHost.audioPlayed -= onPlayed;
            }
        }
    }
}
