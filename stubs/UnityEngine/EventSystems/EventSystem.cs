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
}

namespace UnityEngine
{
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
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<IPointerClickHandler>();
                if (handlers.Length == 0) continue;
                var data = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
                if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(t.gameObject);
                foreach (var down in t.GetComponents<IPointerDownHandler>()) down.OnPointerDown(data);
                foreach (var up in t.GetComponents<IPointerUpHandler>()) up.OnPointerUp(data);
                foreach (var handler in handlers) handler.OnPointerClick(data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A drag by the delta (in pixels) within one frame, as the event system delivers it: begin, drag and end go
        /// to the first object, from the target up its parents, that handles drags. Says whether one got it.
        /// </summary>
        public static bool Drag(GameObject target, Vector2 delta)
        {
            if (target == null || !target.activeInHierarchy) return false;
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<IDragHandler>();
                if (handlers.Length == 0) continue;
                var data = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
                foreach (var begin in t.GetComponents<IBeginDragHandler>()) begin.OnBeginDrag(data);
                data.position += delta;
                foreach (var handler in handlers) handler.OnDrag(data);
                foreach (var end in t.GetComponents<IEndDragHandler>()) end.OnEndDrag(data);
                return true;
            }
            return false;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
