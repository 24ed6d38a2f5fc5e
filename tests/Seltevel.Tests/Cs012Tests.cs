/*
 * Exercises RwScrollRect by calling its drag handlers directly with hand-built PointerEventData
 * and stepping frames with EngineHost. Each test gets a fresh 100×100 view with a content child,
 * which Dispose destroys. The first test covers which button may drag, the velocity taken from the
 * content's movement, and the low velocity cut to zero; the second covers when a position change
 * clears the velocity.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Seltevel.Tests
{
    /// <summary>012_Cs: RwScrollRect's drag and velocity rules, run through the engine's frame loop.</summary>
    [Collection("Engine")]
    public class Cs012Tests : IDisposable
    {
        readonly GameObject view = new GameObject("view");
        readonly RwScrollRect scroll;

        public Cs012Tests()
        {
            // Activated only after its content is set, so the component is enabled with its
            // content in place.
            view.SetActive(false);
            scroll = view.AddComponent<RwScrollRect>();
            ((RectTransform)view.transform).sizeDelta = new Vector2(100f, 100f);
            scroll.content = new GameObject("content", typeof(RectTransform)).GetComponent<RectTransform>();
            scroll.content.SetParent(view.transform, false);
            view.SetActive(true);
        }

        public void Dispose() => Object.DestroyImmediate(view);

        static PointerEventData Pointer(float y, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
            => new PointerEventData(null) { position = new Vector2(0f, y), button = button };

        [Fact]
        public void RwScrollRect_DragsWithTheLeftButtonAndTakesItsVelocityFromTheContent()
        {
            scroll.content.sizeDelta = new Vector2(100f, 1000f);
            int started = 0;
            scroll.onStartDragEvent.AddListener(() => started++);
            EngineHost.Frame();
            // A right-button drag start is ignored and raises no start event.
            scroll.OnBeginDrag(Pointer(0f, PointerEventData.InputButton.Right));
            Assert.Equal(0, started);
            scroll.OnBeginDrag(Pointer(0f));
            scroll.OnDrag(Pointer(30f));
            EngineHost.Frame();
            Assert.Equal(1, started);
            // About 1800: the 30-unit move divided by the frame's time.
            Assert.InRange(scroll.velocity.y, 1799f, 1801f);

            scroll.OnEndDrag(Pointer(30f, PointerEventData.InputButton.Right));
            EngineHost.Frame();
            // The right-button end still clears the velocity on the next frame.
            Assert.Equal(0f, scroll.velocity.y);
            scroll.OnDrag(Pointer(60f));
            EngineHost.Frame();
            scroll.OnEndDrag(Pointer(60f));
            EngineHost.Frame();
            // The drag carries on; the left-button end leaves some inertia, so the content moves
            // on past 60.
            Assert.InRange(scroll.velocity.y, 1700f, 1799f);
            Assert.True(scroll.content.anchoredPosition.y > 60f);

            // Just under Screen.dpi × 0.2, and cut to zero on the next frame.
            scroll.velocity = new Vector2(0f, Screen.dpi * 0.2f - 3f);
            EngineHost.Frame();
            Assert.Equal(Vector2.zero, scroll.velocity);
        }

        [Fact]
        public void RwScrollRect_KeepsItsVelocityWhenAPositionChangeIsUnderItsThreshold()
        {
            scroll.content.sizeDelta = new Vector2(100f, 200100f);
            scroll.velocity = new Vector2(0f, 500f);
            // The view is 100 high and the content 200100, so the scroll range is 200000. This
            // position moves the content 0.1 units, which is under the threshold, so the velocity
            // of 500 is kept.
            scroll.verticalNormalizedPosition = 0.1f / 200000f;
            Assert.InRange(scroll.content.anchoredPosition.y, -0.11f, -0.09f);
            Assert.Equal(500f, scroll.velocity.y);
            // Halfway, -100000, is a real move and clears the velocity.
            scroll.verticalNormalizedPosition = 0.5f;
            Assert.Equal(-100000f, scroll.content.anchoredPosition.y, 1);
            Assert.Equal(0f, scroll.velocity.y);
        }
    }
}
