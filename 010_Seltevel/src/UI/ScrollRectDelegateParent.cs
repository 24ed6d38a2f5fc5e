/*
 * Forwards every drag event this object receives to a ScrollRect, so a drag starting here still
 * scrolls that ScrollRect. If none is assigned, Awake takes the nearest ScrollRect from this
 * object or its parents.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltevel
{
    public class ScrollRectDelegateParent : UIBehaviour
    , IInitializePotentialDragHandler
    , IBeginDragHandler
    , IEndDragHandler
    , IDragHandler
    {
        const string TAG = nameof(UiToCameraObjectController);
        public ScrollRect parent;

        protected override void Awake()
        {
            // GetComponentInParent also searches this GameObject, so a ScrollRect on the same
            // object is picked up.
            if (parent == null) parent = GetComponentInParent<ScrollRect>();
            if (parent == this) parent = null;
        }
        /// <summary>
        /// parent must be non-null by now; each forward calls it directly.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            parent.OnBeginDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            parent.OnEndDrag(eventData);
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            parent.OnInitializePotentialDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            parent.OnDrag(eventData);
        }
    }
}
