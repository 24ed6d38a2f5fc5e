// Stand-in for UnityEngine.EventSystems: the event system, the pointer handlers, and the taps the host sends through them.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable() { current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        /// <summary>The object the last tap selected.</summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }

    /// <summary>What the pointer's ray hit.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector2 screenPosition { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class BaseRaycaster : UIBehaviour
    {
    }

    /// <summary>Hits the world's colliders for the event system, through the camera it sits on.</summary>
    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
    }
}

namespace UnityEngine
{
    using System;
    using System.Collections.Generic;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public static partial class EngineHost
    {
        /// <summary>
        /// A tap on the object, as Unity's event system delivers it: pointer down, up and click go to the first object,
        /// from the target up its parents, that handles clicks; nothing is reached when the target is hidden or its
        /// canvas does not take raycasts (a disabled GraphicRaycaster, a CanvasGroup that blocks nothing or is not
        /// interactable). Says whether a handler got the click.
        /// </summary>
        public static bool Tap(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            for (var t = target.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && (!group.blocksRaycasts || !group.interactable)) return false;
                var raycaster = t.GetComponent<GraphicRaycaster>();
                if (raycaster != null && t.GetComponent<Canvas>() != null && !raycaster.enabled) return false;
            }
            var clicked = HandlerOf<IPointerClickHandler>(target);
            if (clicked == null) return false;
            var data = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(clicked.gameObject);
            foreach (var down in clicked.GetComponents<IPointerDownHandler>()) down.OnPointerDown(data);
            foreach (var up in clicked.GetComponents<IPointerUpHandler>()) up.OnPointerUp(data);
            foreach (var handler in clicked.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
            return true;
        }

        /// <summary>The first object, from the target up its parents, with a handler of the kind; null when none has one.</summary>
        static Transform HandlerOf<T>(GameObject target)
        {
            var t = target != null ? target.transform : null;
            while (t != null && t.GetComponents<T>().Length == 0) t = t.parent;
            return t;
        }

        static readonly Dictionary<int, (GameObject target, PointerEventData data)> s_Drags = new Dictionary<int, (GameObject, PointerEventData)>();

        /// <summary>A finger put down on the object: Input holds it, and the first object from the target up that handles drags gets the potential drag and the drag's begin.</summary>
        public static void FingerDown(GameObject target, int finger, Vector2 position)
        {
            Input.SetFinger(finger, position);
            var data = new PointerEventData(null) { button = PointerEventData.InputButton.Left, pointerId = finger, position = position, pressPosition = position };
            var t = HandlerOf<IBeginDragHandler>(target);
            s_Drags[finger] = (t != null ? t.gameObject : null, data);
            if (t == null) return;
            foreach (var h in t.GetComponents<IInitializePotentialDragHandler>()) h.OnInitializePotentialDrag(data);
            foreach (var h in t.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        }

        /// <summary>The finger moved: the object its drag began on gets the drag.</summary>
        public static void FingerMove(int finger, Vector2 position)
        {
            Input.SetFinger(finger, position);
            if (!s_Drags.TryGetValue(finger, out var drag) || drag.target == null) return;
            drag.data.position = position;
            foreach (var h in drag.target.GetComponents<IDragHandler>()) h.OnDrag(drag.data);
        }

        /// <summary>The finger lifted: the drag ends.</summary>
        public static void FingerUp(int finger)
        {
            Input.SetFinger(finger, null);
            if (!s_Drags.TryGetValue(finger, out var drag)) return;
            s_Drags.Remove(finger);
            if (drag.target == null) return;
            foreach (var h in drag.target.GetComponents<IEndDragHandler>()) h.OnEndDrag(drag.data);
        }

        static readonly Queue<Action> s_Touch = new Queue<Action>();

        /// <summary>
        /// A touch on the screen reaching the world, as the physics raycaster and the event system deliver it, a step a
        /// frame from the next one: each enabled PhysicsRaycaster's camera casts the ray through the point; the object hit,
        /// or its first parent with handlers, gets pointer down at the first point, begin drag and drag at the next ones,
        /// then pointer up and (when it did not move) a click. Says whether something with handlers is under the first point.
        /// </summary>
        public static bool Touch(params Vector2[] points)
        {
            GameObject Hit(Vector2 point, out RaycastResult result)
            {
                result = new RaycastResult { screenPosition = point };
                foreach (var raycaster in FindObjects<PhysicsRaycaster>(false))
                    if (Physics.Raycast(raycaster.GetComponent<Camera>().ScreenPointToRay(point), out var hit, float.PositiveInfinity, -1))
                        return result.gameObject = hit.collider.gameObject;
                return null;
            }
            T[] Handlers<T>(GameObject go) => HandlerOf<T>(go) is Transform t ? t.GetComponents<T>() : new T[0];
            PointerEventData data = null;
            GameObject pressed = null;
            s_Touch.Enqueue(() =>
            {
                pressed = Hit(points[0], out var first);
                data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = points[0], pointerCurrentRaycast = first };
                if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null); // a press on the world selects nothing
                foreach (var down in Handlers<IPointerDownHandler>(pressed)) down.OnPointerDown(data);
            });
            for (int i = 1; i < points.Length; i++)
            {
                var point = points[i];
                var begin = i == 1;
                s_Touch.Enqueue(() =>
                {
                    Hit(point, out var now);
                    (data.position, data.pointerCurrentRaycast) = (point, now);
                    if (begin) foreach (var handler in Handlers<IBeginDragHandler>(pressed)) handler.OnBeginDrag(data);
                    foreach (var drag in Handlers<IDragHandler>(pressed)) drag.OnDrag(data);
                });
            }
            s_Touch.Enqueue(() =>
            {
                foreach (var up in Handlers<IPointerUpHandler>(pressed)) up.OnPointerUp(data);
                if (points.Length == 1) foreach (var click in Handlers<IPointerClickHandler>(pressed)) click.OnPointerClick(data);
            });
            var under = Hit(points[0], out _);
            return Handlers<IPointerDownHandler>(under).Length + Handlers<IPointerClickHandler>(under).Length > 0;
        }

        /// <summary>The next step of the touches under way, at the start of a frame.</summary>
        static void NextTouch()
        {
            if (s_Touch.Count > 0) s_Touch.Dequeue()();
        }

        /// <summary>
        /// A drag by the delta (in pixels) within one frame, as the event system delivers it: begin, drag and end go
        /// to the first object, from the target up its parents, that handles drags. Says whether one got it.
        /// </summary>
        public static bool Drag(GameObject target, Vector2 delta)
        {
            if (target == null || !target.activeInHierarchy) return false;
            var t = HandlerOf<IDragHandler>(target);
            if (t == null) return false;
            var data = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
            foreach (var begin in t.GetComponents<IBeginDragHandler>()) begin.OnBeginDrag(data);
            data.position += delta;
            foreach (var handler in t.GetComponents<IDragHandler>()) handler.OnDrag(data);
            foreach (var end in t.GetComponents<IEndDragHandler>()) end.OnEndDrag(data);
            return true;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
}
