using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
    public class Components014Tests : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();

        GameObject Make(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            else made.Add(go);
            go.SetActive(active);
            return go;
        }

        public void Dispose()
        {
            foreach (var go in made) Object.DestroyImmediate(go);
        }

        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

        // ---- tweens -------------------------------------------------------------------------------------

        class Knobs
        {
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
            STween.value(0f, 10f, 0.5f, v => value = v).SetEasing(SEasingType.InQuad).SetOnComplete(() => done = true);
            var turn = go.transform.twnRotateLocalQ(Quaternion.Euler(0f, 90f, 0f), 0.5f);
            STween.alpha(go, 0f, 0.5f);
            selectable.twnNormalColor(Color.red, 0.5f);
            knobs.twnFloatField("speed", 4f, 0.5f);
            knobs.twnVector3Field("Offset", Vector3.one, 0.5f);
            STween.delayCall(0.25f).SetDelegater(new TweenActivator(pending, false));
            Assert.Equal(0f, value);

            EngineHost.Frames(15);
            Assert.InRange(value, 2.4f, 2.6f);
            Assert.InRange(label.color.a, 0.45f, 0.55f);
            Assert.True(turn.IsPlaying);
            Assert.True(EngineHost.RunUntil(() => done, 60));
            Assert.Equal(10f, value);
            Assert.False(turn.IsPlaying);
            Assert.True(go.transform.localRotation == Quaternion.Euler(0f, 90f, 0f));
            Assert.Equal(0f, label.color.a);
            Assert.Equal(Color.red, selectable.colors.normalColor);
            Assert.Equal(4f, knobs.speed);
            Assert.Equal(Vector3.one, knobs.Offset);
            Assert.False(pending.activeSelf);
            Assert.Throws<EntryPointNotFoundException>(() => knobs.twnFloatField("missing", 1f, 1f));
        }

        [Fact]
        public void Tweens_StopWhereTheyAreOrAtTheirEndWithoutCompleting()
        {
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
            first.TryStop();
            second.Stop(true);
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
            Assert.Same(linear, EasingImage.Get(SEasingType.Linear));
            Assert.Equal((100, 100), (linear.width, linear.height));
            Color grey = new Color(0.5f, 0.5f, 0.5f), limit = new Color(0.6f, 0.6f, 0.6f);
            Assert.Equal(limit, linear.GetPixel(50, 20));
            Assert.Equal(limit, linear.GetPixel(50, 80));
            Assert.Equal(grey, linear.GetPixel(50, 70));
            Assert.Equal(Color.cyan, linear.GetPixel(50, 49));
            Assert.Equal(Color.cyan, outQuad.GetPixel(50, 64));
            Assert.Equal(grey, outQuad.GetPixel(50, 49));
        }
    }
}
