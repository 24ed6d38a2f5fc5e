/*
 * Runs the tween engine and the script components through the engine's frame loop, one feature per
 * test. Each test builds objects with SceneTest's Make, often inactive so it can be set up before
 * enabling. It then advances time with EngineHost.Frame, Frames or RunUntil and asserts the
 * resulting state. The timing figures assume about 60 frames per second, as the fps test measures,
 * so 15 frames are about 0.25 s of a 0.5 s tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlvoVel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Seltevel.Tests
{
    /// <summary>014_Scripts: the tween engine and the components, run through the engine's frame loop.</summary>
    [Collection("Engine")]
    public class Components014Tests : SceneTest
    {
        // ---- tweens -------------------------------------------------------------------------------------

        class Knobs
        {
            /// <summary>
            /// The plain field and the auto-property let the test check that a tween can write
            /// either kind of member by name.
            /// </summary>
            public float speed;
            public Vector3 Offset { get; set; }
        }

        [Fact]
        public void Tweens_EaseValuesTransformsColoursAndFieldsToTheirEndsThenComplete()
        {
            var go = Make("tweened");
            var label = Make("label", go.transform).AddComponent<Text>();
            var selectable = go.AddComponent<Selectable>();
            var knobs = new Knobs();
            var pending = Make("pending", go.transform);
            float value = -1f;
            bool done = false;
            // InQuad at half time gives 10 × 0.5² = 2.5, which is what the 15-frame check expects.
            STween.value(0f, 10f, 0.5f, v => value = v).SetEasing(SEasingType.InQuad).SetOnComplete(() => done = true);
            var turn = go.transform.twnRotateLocalQ(Quaternion.Euler(0f, 90f, 0f), 0.5f).SetEasing(SEasingType.OutBack);
            STween.alpha(go, 0f, 0.5f);
            selectable.twnNormalColor(Color.red, 0.5f);
            knobs.twnFloatField("speed", 4f, 0.5f);
            knobs.twnVector3Field("Offset", Vector3.one, 0.5f);
            // After 0.25 s the delegater runs and sets pending inactive.
            STween.delayCall(0.25f).SetDelegater(new TweenActivator(pending, false));
            // The value is already at its start right after the tween is created, before any frame
            // runs.
            Assert.Equal(0f, value);

            EngineHost.Frames(15);
            Assert.InRange(value, 2.4f, 2.6f);
            // Alpha, with no easing set, is about half way at half time.
            Assert.InRange(label.color.a, 0.45f, 0.55f);
            Assert.True(turn.IsPlaying);
            // 90 × 1.088 ≈ 97.9 degrees.
            Assert.InRange(go.transform.localEulerAngles.y, 97f, 99f); // OutBack's overshoot at half time, 1.088
            Assert.True(EngineHost.RunUntil(() => done, 60));
            Assert.Equal(10f, value);
            Assert.False(turn.IsPlaying);
            Assert.True(go.transform.localRotation == Quaternion.Euler(0f, 90f, 0f));
            Assert.Equal(0f, label.color.a);
            Assert.Equal(Color.red, selectable.colors.normalColor);
            Assert.Equal(4f, knobs.speed);
            Assert.Equal(Vector3.one, knobs.Offset);
            Assert.False(pending.activeSelf);
            // A member name that doesn't exist throws at the call.
            Assert.Throws<EntryPointNotFoundException>(() => knobs.twnFloatField("missing", 1f, 1f));
        }

        [Fact]
        public void Tweens_StopWhereTheyAreOrAtTheirEndWithoutCompleting()
        {
            // A default handle isn't playing, and stopping it, or TryStop on a null state, must
            // not throw.
            STweenCK none = default;
            Assert.False(none.IsPlaying);
            none.Stop(true);
            ((STweenState)null).TryStop();
            float a = 0f, b = 0f;
            int completed = 0;
            var first = STween.value(0f, 1f, 1f, v => a = v).SetOnComplete(() => completed++);
            STweenCK second = STween.value(0f, 1f, 1f, v => b = v).SetOnComplete(() => completed++);
            var go = Make("fading");
            go.AddComponent<Text>();
            var fade = STween.alpha(go, 0f, 1f);
            EngineHost.Frames(30);
            // TryStop leaves the value where it is, about 0.5 after 30 frames. Stop(true) jumps to
            // the end value, 1. Neither runs OnComplete, so completed stays 0.
            first.TryStop();
            second.Stop(true);
            // Destroying the faded object also stops its tween, as the fade.IsPlaying check shows.
            Object.DestroyImmediate(go);
            float stoppedAt = a;
            EngineHost.Frames(60);
            Assert.InRange(stoppedAt, 0.45f, 0.55f);
            Assert.Equal(stoppedAt, a);
            Assert.Equal(1f, b);
            Assert.False(second.IsPlaying);
            Assert.False(fade.IsPlaying);
            Assert.Equal(0, completed);
        }

        [Fact]
        public void EasingImage_DrawsTheCurveBetweenItsLimitLines()
        {
            var linear = EasingImage.Get(SEasingType.Linear);
            var outQuad = EasingImage.Get(SEasingType.OutQuad);
            // Images are cached per easing type, so a second Get returns the same texture.
            Assert.Same(linear, EasingImage.Get(SEasingType.Linear));
            Assert.Equal((100, 100), (linear.width, linear.height));
            Color grey = new Color(0.5f, 0.5f, 0.5f), limit = new Color(0.6f, 0.6f, 0.6f);
            // Limit lines sit on rows 20 and 80, leaving 60 rows for the curve. Linear at x = 50
            // reaches 20 + 0.5 × 60 = 50, so row 49 is cyan.
            Assert.Equal(limit, linear.GetPixel(50, 20));
            Assert.Equal(limit, linear.GetPixel(50, 80));
            Assert.Equal(grey, linear.GetPixel(50, 70));
            Assert.Equal(Color.cyan, linear.GetPixel(50, 49));
            // OutQuad at 0.5 gives 0.75, and 20 + 0.75 × 60 = 65, so row 64 is cyan while row 49
            // shows the grey background.
            Assert.Equal(Color.cyan, outQuad.GetPixel(50, 64));
            Assert.Equal(grey, outQuad.GetPixel(50, 49));
        }

        // ---- activation and timing ----------------------------------------------------------------------

        [Fact]
        public void DelayAndActiveEvents_FireAfterTheirDelays()
        {
            // The root starts inactive, so the delays are set before any component is enabled.
            var root = Make("timing", active: false);
            var later = Make("later", root.transform);
            var delayAction = root.AddComponent<DelayAction>();
            delayAction.delay = 0.5f;
            int fired = 0;
            delayAction.action.AddListener(() => fired++);
            var delayActive = root.AddComponent<DelayActive>();
            delayActive.delay = 0.25f;
            delayActive.objects = new[] { later };
            var events = root.AddComponent<ActiveEvent>();
            events.onStartDelay = 0.5f;
            var log = new List<string>();
            events.onStart.AddListener(() => log.Add("start"));
            events.onEnable.AddListener(() => log.Add("enable"));
            events.onDisable.AddListener(() => log.Add("disable"));

            root.SetActive(true);
            Assert.False(later.activeSelf);
            // 20 frames ≈ 0.33 s: past DelayActive's 0.25 s but before the 0.5 s delays, so only
            // later and the enable event have happened.
            EngineHost.Frames(20);
            Assert.True(later.activeSelf);
            Assert.Equal(0, fired);
            Assert.Equal(new[] { "enable" }, log);
            // 40 frames ≈ 0.67 s, so both 0.5 s delays have now fired once.
            EngineHost.Frames(20);
            Assert.Equal(1, fired);
            Assert.Equal(new[] { "enable", "start" }, log);
            // Deactivating the root turns later off at once and raises disable without waiting for
            // a frame.
            root.SetActive(false);
            Assert.False(later.activeSelf);
            Assert.Equal("disable", log.Last());
        }

        [Fact]
        public void ActivationComponents_MirrorTheirSourcesAndApplyOnAwake()
        {
            var on = Make("on", active: false);
            var off = Make("off");
            var delegation = Make("delegation", active: false);
            var d = delegation.AddComponent<ActiveDelegation>();
            d.activeTarget = new[] { on };
            d.deactiveTarget = new[] { off };
            // On enable the activeTarget objects are switched on and the deactiveTarget objects
            // off; disabling reverses both.
            delegation.SetActive(true);
            Assert.Equal((true, false), (on.activeSelf, off.activeSelf));
            delegation.SetActive(false);
            Assert.Equal((false, true), (on.activeSelf, off.activeSelf));

            var source = Make("source");
            var sourceText = source.AddComponent<Text>();
            var mirror = Make("mirror", active: false);
            var delegator = Make("delegator", active: false).AddComponent<ActiveDelegator>();
            delegator.delegator = new Object[] { source, sourceText };
            delegator.delegatee = new Object[] { mirror };
            delegator.gameObject.SetActive(true);
            EngineHost.Frame();
            Assert.True(mirror.activeSelf);
            // With the default compare, the mirror is on only while every source is active or
            // enabled. Disabling one Text is enough to turn it off, and Or turns it on again with
            // one source left.
            sourceText.enabled = false;
            EngineHost.Frame();
            Assert.False(mirror.activeSelf);
            delegator.compare = ActiveDelegator.CompareType.Or;
            EngineHost.Frame();
            Assert.True(mirror.activeSelf);

            var holder = Make("holder");
            holder.transform.position = new Vector3(10f, 0f, 0f);
            var mover = Make("mover", active: false);
            var move = mover.AddComponent<MoveTransform>();
            move.target = holder.transform;
            move.localPosition = new Vector3(0f, 1f, 0f);
            move.localRotation = new Vector3(0f, 90f, 0f);
            // Enabling reparents the mover under target at its local offset right away: (10, 0, 0)
            // + (0, 1, 0).
            mover.SetActive(true);
            Assert.Same(holder.transform, mover.transform.parent);
            Near(new Vector3(10f, 1f, 0f), mover.transform.position);
            EngineHost.Frame();
            // After a frame the component is gone, so the move is applied only once.
            Assert.Null(mover.GetComponent<MoveTransform>());

            var tinted = Make("tinted", active: false);
            var text = tinted.AddComponent<Text>();
            tinted.AddComponent<AwakeColor>().color = Color.green;
            // The colour is applied when the object is activated, with no frame needed.
            tinted.SetActive(true);
            Assert.Equal(Color.green, text.color);
        }

        // ---- cameras, canvases and dispatch -------------------------------------------------------------

        [Fact]
        public void CanvasesAndDispatchers_FollowTheMainCamera()
        {
            var camera = Make("camera");
            // The components look for the camera tagged MainCamera.
            camera.tag = "MainCamera";
            var main = camera.AddComponent<Camera>();
            var slot = Make("slot", camera.transform);
            camera.AddComponent<CameraDispatchContainer>().container = slot.transform;
            var canvas = Make("canvas").AddComponent<CanvasToMainCamera>().GetComponent<Canvas>();
            var events = Make("events").AddComponent<EventCameraIsMain>().GetComponent<Canvas>();
            EngineHost.Frame();
            Assert.Equal(RenderMode.ScreenSpaceCamera, canvas.renderMode);
            Assert.Same(main, canvas.worldCamera);
            Assert.Same(main, events.worldCamera);
            var other = Make("other", active: false);
            var dummy = other.AddComponent<Camera>();
            // While the dummy camera is active it takes the canvases' worldCamera; once it is
            // deactivated they go back to the main camera.
            other.AddComponent<CanvasToMainCameraDummy>();
            other.SetActive(true);
            EngineHost.Frame();
            Assert.Same(dummy, canvas.worldCamera);
            Assert.Same(dummy, events.worldCamera);
            other.SetActive(false);
            EngineHost.Frame();
            Assert.Same(main, canvas.worldCamera);

            var home = Make("home");
            var item = Make("item", home.transform, active: false);
            item.transform.localPosition = new Vector3(1f, 2f, 3f);
            var dispatcher = item.AddComponent<CameraDispatcher>();
            dispatcher.localPosition = new Vector3(0f, 0f, 5f);
            // With disableCheck set, the item returns home after its original parent is
            // deactivated, within the two frames the test waits.
            dispatcher.disableCheck = true;
            item.SetActive(true);
            EngineHost.Frame();
            Assert.True(dispatcher.IsDispatched);
            // A dispatched item sits under the slot given to CameraDispatchContainer, at the
            // dispatcher's localPosition.
            Assert.Same(slot.transform, item.transform.parent);
            Assert.Equal(new Vector3(0f, 0f, 5f), item.transform.localPosition);
            home.SetActive(false);
            EngineHost.Frames(2);
            Assert.False(dispatcher.IsDispatched);
            Assert.Same(home.transform, item.transform.parent);
            // The local position from before dispatch is restored.
            Near(new Vector3(1f, 2f, 3f), item.transform.localPosition);
        }

        // ---- trackers, rotators -------------------------------------------------------------------------

        [Fact]
        public void Trackers_FollowTheCameraAndRepositionTheirChain()
        {
            var camera = Make("camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            // The camera is pitched 30° and turned 90°, so its heading faces +x.
            camera.transform.SetPositionAndRotation(new Vector3(0f, 10f, 0f), Quaternion.Euler(30f, 90f, 0f));
            var board = Make("board");
            board.transform.position = new Vector3(0f, 10f, 5f);
            var billboard = board.AddComponent<Billboard>();
            var follower = Make("follower", active: false);
            var tracker = follower.AddComponent<CameraPositionTracker>();
            tracker._trackY = false;
            tracker.localPosition = new Vector3(0f, 0f, 2f);
            // With only the heading and no y tracking, the offset (0, 0, 2) is turned to face +x.
            // From a camera at x = 0 that gives (2, 0, 0); after the camera moves to x = 4 it
            // gives (6, 0, 0).
            tracker.useOnlyHeading = true;
            tracker._next = board;
            follower.SetActive(true);
            EngineHost.Frame();
            // The tracker drives its _next billboard, whose own enabled flag ends up false.
            Assert.False(billboard.enabled);
            Near(new Vector3(2f, 0f, 0f), follower.transform.position);
            Assert.True(follower.transform.rotation == Quaternion.Euler(0f, 90f, 0f));
            // The board faces away from the camera: (0, 10, 5) − (0, 10, 0) normalises to (0, 0,
            // 1).
            Near(new Vector3(0f, 0f, 1f), board.transform.forward);

            camera.transform.position = new Vector3(4f, 10f, 0f);
            EngineHost.Frame();
            Near(new Vector3(6f, 0f, 0f), follower.transform.position);
            Near((board.transform.position - camera.transform.position).normalized, board.transform.forward);

            var last = Make("last", at: new Vector3(0f, 10f, 3f)).AddComponent<Billboard>(); // a once chain places itself and its next on enable
            var once = Make("once", active: false).AddComponent<CameraPositionTracker>();
            once._once = true;
            once.rotationOffset = new Vector3(0f, 90f, 0f);
            once._next = last;
            once.gameObject.SetActive(true);
            EngineHost.Frame();
            Assert.True(once.transform.rotation == camera.transform.rotation * Quaternion.Euler(0f, 90f, 0f));
            // From the camera at (4, 10, 0) to last at (0, 10, 3) is (−4, 0, 3)/5 = (−0.8, 0,
            // 0.6).
            Near(new Vector3(-0.8f, 0f, 0.6f), last.transform.forward);
        }

        [Fact]
        public void Rotators_TurnSmoothlyInStepsAndBySpinnerSteps()
        {
            var smooth = Make("smooth");
            smooth.AddComponent<ObjectRotation>();
            var divide = Make("divide");
            divide.AddComponent<ObjectRotationDivide>();
            var spin = Make("spin", active: false);
            spin.AddComponent<SimpleSpinner>().rotateCount = 7;
            spin.SetActive(true);
            // 50 frames ≈ 0.83 s. The smooth rotator shows 75°, about 90° per second, while the
            // divided one shows 60°.
            EngineHost.Frames(50);
            Assert.InRange(smooth.transform.localEulerAngles.y, 74.9f, 75.1f);
            Assert.InRange(divide.transform.localEulerAngles.y, 59.9f, 60.1f);
            // The loop waits for a spinner step of 3 or more, so the rotation checked below isn't
            // the zero step.
            Assert.True(EngineHost.RunUntil(() => (int)(Time.time * 7) % 7 >= 3, 60));
            EngineHost.Frame();
            int step = (int)(Time.time * 7) % 7;
            // With rotateCount 7, the spinner shows step (int)(time × 7) % 7 turned by −360/7
            // degrees per step about z.
            Assert.True(spin.transform.localRotation == Quaternion.Euler(0f, 0f, step * (-360f / 7)));
        }

        [Fact]
        public void CharacterWalker_WalksThroughItsWaypointsToTheEnd()
        {
            EngineHost.Frame(); // its per-frame cache starts keyed to frame 0: a walker is never made on the first frame
            var stage = Make("stage");
            var body = Make("walker", stage.transform, active: false);
            var walker = body.AddComponent<CharacterWalker>();
            foreach (var knob in new[] { "useMoveDirect", "useRotateDirect" })
                Set(walker, knob, true);
            body.SetActive(true);
            walker.AddTargets(new List<Vector3> { new Vector3(0f, 0f, 4f), new Vector3(4f, 0f, 4f) });
            // Targets are taken on the next frame: the walker stays idle until then.
            Assert.True(walker.IsIdle);
            EngineHost.Frame();
            Assert.True(walker.IsWalking);
            // The walker gets up to 900 frames to finish, and must end within 0.5 of its last
            // waypoint.
            Assert.True(EngineHost.RunUntil(() => walker.IsComplete, 900));
            Assert.True((body.transform.position - new Vector3(4f, 0f, 4f)).magnitude < 0.5f, body.transform.position.ToString());
        }

        // ---- animator state machines, materials ---------------------------------------------------------

        [Fact]
        public void StateMachineHelpers_ActWhenTheirStateEnds()
        {
            var end = ScriptableObject.CreateInstance<EndActionStateMachine>();
            end.useLoopEnd = false;
            // The behaviour acts when its state ends and writes actionValue into the integer
            // status.
            end.useStateEnd = true;
            end.actionType = EndActionStateMachine.ActionType.SetInt;
            end.actionValue = 2f;
            var disable = ScriptableObject.CreateInstance<DisableAnimatorStateMachine>();
            disable.withGameObject = false;
            var controller = new RuntimeAnimatorController();
            controller.states.Add(new AnimatorState { name = "Idle", length = 0.5f, behaviours = { end } });
            controller.states.Add(new AnimatorState { name = "Hide", length = 0.25f, behaviours = { disable } });
            var animated = Make("animated");
            var animator = animated.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            EngineHost.Frames(5);
            // Leaving Idle counts as its end, so status is 2 immediately after Play.
            animator.Play("Hide");
            Assert.Equal(2, animator.GetInteger("status"));
            // Hide lasts 0.25 s ≈ 15 frames. At 10 frames the animator is still enabled, and at 20
            // it is disabled, with the object left active because withGameObject is false.
            EngineHost.Frames(10);
            Assert.True(animator.enabled);
            EngineHost.Frames(10);
            Assert.False(animator.enabled);
            Assert.True(animated.activeSelf);

            var effect = Make("effect");
            var once = new RuntimeAnimatorController();
            once.states.Add(new AnimatorState { name = "Play", length = 0.25f, behaviours = { ScriptableObject.CreateInstance<DeactiveStateMachine>() } });
            effect.AddComponent<Animator>().runtimeAnimatorController = once;
            // DeactiveStateMachine turns the whole object off when its 0.25 s state ends.
            Assert.True(EngineHost.RunUntil(() => !effect.activeSelf, 30));

            var loopEnd = ScriptableObject.CreateInstance<EndActionStateMachine>(); // useLoopEnd: once, when the first loop ends
            loopEnd.actionValue = 1f;
            var looped = new RuntimeAnimatorController();
            looped.states.Add(new AnimatorState { name = "Loop", length = 0.25f, behaviours = { loopEnd } });
            var looping = Make("looping").AddComponent<Animator>();
            looping.runtimeAnimatorController = looped;
            Assert.True(EngineHost.RunUntil(() => looping.GetInteger("status") == 1, 30));
            // The status is reset to check that the loop-end action doesn't write it again over
            // the next 10 frames.
            looping.SetInteger("status", 0);
            EngineHost.Frames(10);
            Assert.Equal(0, looping.GetInteger("status"));
        }

        [Fact]
        public void ColorRenderer_SharesOneTintedMaterialPerColour()
        {
            // body is the shared base material; each tint must leave its white colour untouched.
            var body = new Material(Shader.Find("Standard")) { name = "Body" };
            body.SetColor("_Color", Color.white);
            ColorRenderer Tinted(string name, Color color, bool usePool = true)
            {
                var go = Make(name, active: false);
                go.AddComponent<MeshRenderer>().sharedMaterial = body;
                var tint = go.AddComponent<ColorRenderer>();
                tint.usePool = usePool;
                go.SetActive(true);
                // The colour is set after activation, which swaps the renderer's sharedMaterial
                // for a tinted one.
                tint.Color = color;
                return tint;
            }
            Material MaterialOf(ColorRenderer tint) => tint.GetComponent<Renderer>().sharedMaterial;

            var a = Tinted("a", Color.red);
            var b = Tinted("b", Color.red);
            var c = Tinted("c", Color.green);
            var own = Tinted("own", Color.red, usePool: false);
            // Pooled tints with the same base and colour share one material. usePool false gives
            // an object its own material.
            Assert.Same(MaterialOf(a), MaterialOf(b));
            Assert.NotSame(body, MaterialOf(a));
            Assert.NotSame(MaterialOf(a), MaterialOf(c));
            Assert.NotSame(MaterialOf(a), MaterialOf(own));
            Assert.Equal(Color.red, MaterialOf(a).GetColor("_Color"));
            Assert.Equal(Color.green, MaterialOf(c).GetColor("_Color"));
            Assert.Equal(Color.red, MaterialOf(own).GetColor("_Color"));
            Assert.Equal(Color.white, body.GetColor("_Color"));
            // The pooled red and green materials carry these render queues.
            Assert.Equal((2100, 2133), (MaterialOf(a).renderQueue, MaterialOf(c).renderQueue));
            // Take returns the pooled material for a base and colour, and Release hands that
            // reference back.
            var again = ColorRenderer.Take(body, Color.red);
            Assert.Same(MaterialOf(a), again);
            ColorRenderer.Release(again);
            var renderer = a.GetComponent<Renderer>();
            Object.DestroyImmediate(a);
            // Destroying a tint restores the base material on its renderer.
            Assert.Same(body, renderer.sharedMaterial);
            Material red = MaterialOf(b), ownRed = MaterialOf(own); // materials left behind are destroyed
            Object.DestroyImmediate(b);
            own.Color = Color.blue;
            // After a frame, the red material left by b and own's old red material, replaced by
            // blue, are both destroyed.
            EngineHost.Frame();
            Assert.True(red == null);
            Assert.True(ownRed == null);
        }

        // ---- fps, links, pool, radio, coroutine helper --------------------------------------------------

        [Fact]
        public void FpsTrackerUI_WritesTheTrackersFiguresEachSecond()
        {
            var go = Make("fps", active: false);
            var text = go.AddComponent<PreparedText>();
            // Format slots {1} and {2} receive the current and average fps.
            text.text = "{1:f0} fps, average {2:f0}";
            go.AddComponent<FpsTrackerUI>().text = text;
            go.SetActive(true);
            // FpsTrackerUI brings an FpsTracker with it on the same object.
            var tracker = go.GetComponent<FpsTracker>();
            Assert.True(EngineHost.RunUntil(() => tracker.CurrentFPS > 0, 90));
            Assert.InRange(tracker.CurrentFPS, 59f, 61f);
            Assert.Equal($"{tracker.CurrentFPS:f0} fps, average {tracker.AverageFPS:f0}", text.text);
            go.SetActive(false);
            var step = EngineHost.frameStep;
            EngineHost.frameStep = 1f / 30f; // a slow second: its real count is what the figures keep
            try { go.SetActive(true); Assert.True(EngineHost.RunUntil(() => tracker.CurrentFPS > 0, 60)); }
            finally { EngineHost.frameStep = step; }
            // Re-enabling starts the figures afresh, so the one slow second gives the average and
            // the minimum as well; a mixed history would make the average differ.
            Assert.Equal((tracker.CurrentFPS, tracker.CurrentFPS), (tracker.AverageFPS, tracker.MinFPS));
        }

        [Fact]
        public void SendEmailAndOpenMarket_OpenTheirUrls()
        {
            var go = Make("links");
            go.AddComponent<OpenMarket>().Open();
            // EngineHost records opened URLs, so the test reads the last one instead of opening
            // anything.
            Assert.EndsWith("/store/apps/details?id=" + Application.identifier, EngineHost.openedURLs.Last());
            var mail = go.AddComponent<SendEmail>();
            mail.subject = "Report {0}";
            mail.message = "Sent {0:yyyy}";
            mail.Send();
            var url = EngineHost.openedURLs.Last();
            // {0} takes the application identifier in the subject and the current time in the
            // body. Spaces become %20 and line breaks %0D%0A.
            Assert.StartsWith($"mailto:?subject=Report%20{Application.identifier}&body=Sent%20{DateTime.Now.Year}%0D%0A%0D%0A", url);
            Assert.Contains("deviceModel%3A%20" + SystemInfo.deviceModel.Replace(" ", "%20") + "%0D%0A", url);
        }

        /// <summary>
        /// The pool signals objects through OnPoolTake and OnPoolRelease; the counters show how
        /// often each ran.
        /// </summary>
        class PoolReceiver : MonoBehaviour
        {
            public int taken, released;
            void OnPoolTake(GameObjectPool pool) => taken++;
            void OnPoolRelease() => released++;
        }

        [Fact]
        public void GameObjectPool_HandsOutActiveObjectsAndTakesThemBack()
        {
            var holder = Make("pool", active: false);
            var original = Make("bullet", holder.transform);
            original.AddComponent<PoolReceiver>();
            var pool = holder.AddComponent<GameObjectPool>();
            pool.original = original;
            holder.SetActive(true);
            // Enabling the pool deactivates the original, so only copies handed out by Take are
            // active.
            Assert.False(original.activeSelf);

            var first = pool.Take();
            var receiver = first.GetComponent<PoolReceiver>();
            Assert.True(first.activeInHierarchy);
            Assert.Same(holder.transform, first.transform.parent);
            Assert.Equal(1, receiver.taken);
            pool.Release(first);
            Assert.False(first.activeSelf);
            Assert.Equal(1, receiver.released);
            // A released object is handed out again before a new one is made; a second Take while
            // it is out gives a new object.
            Assert.Same(first, pool.Take());
            Assert.Equal(2, receiver.taken);
            Assert.NotSame(first, pool.Take());
        }

        [Fact]
        public void RadioGroup_KeepsOneItemOn()
        {
            var group = Make("group", active: false);
            var items = Enumerable.Range(0, 3).Select(i => Make("item" + i, group.transform).AddComponent<RadioItem>()).ToArray();
            var radio = group.AddComponent<RadioGroup>();
            group.SetActive(true);
            // No item is selected at first, which reads as −1.
            Assert.Equal(-1, radio.SelectedIndex);
            radio.SelectedIndex = 1;
            // Turning item 2 on turns the other items off and moves SelectedIndex to 2.
            items[2].TryOn(true);
            Assert.Equal(new[] { false, false, true }, items.Select(i => i.IsOn));
            Assert.Equal(2, radio.SelectedIndex);
            ((RadioItem)null).TryOn(true);
        }

        [Fact]
        public void CoroutineHelper_RunsWorkFromOtherThreadsOnTheFrameLoop()
        {
            EngineHost.Frame();
            // Init runs after a frame, on the thread that runs the frame loop, which the test
            // records as unityThread.
            CoroutineHelper.Init();
            int unityThread = Thread.CurrentThread.ManagedThreadId;
            int ranOn = 0;
            // Both pieces of work start on pool threads; Run queues its delegate to the frame
            // loop, and FixUnityThreadAsync resumes the await there.
            var ran = Task.Run(() => CoroutineHelper.Run(() => { ranOn = Thread.CurrentThread.ManagedThreadId; }));
            var moved = Task.Run(async () => { await CoroutineHelper.FixUnityThreadAsync(); return Thread.CurrentThread.ManagedThreadId; });
            // Each frame sleeps 2 ms so the pool threads get time to queue their work before the
            // next frame runs it.
            Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(2); return ran.IsCompleted && moved.IsCompleted; }, 1000));
            Assert.Equal(unityThread, ranOn);
            Assert.Equal(unityThread, moved.Result);
        }
    }
}
