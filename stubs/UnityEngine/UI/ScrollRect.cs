// Stand-in for UnityEngine.UI.ScrollRect: dragging moves the content, inertia carries it on and slows it by the deceleration rate; the view and content are plain boxes from their sizes (no elastic edges, no scrollbars).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : Events.UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_Elasticity = 0.1f;
        [SerializeField] float m_DecelerationRate = 0.135f;
        /// <summary>
        /// Kept but unused: this stub handles no scroll-wheel events, unlike Unity's ScrollRect,
        /// which implements IScrollHandler.
        /// </summary>
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] float m_HorizontalScrollbarSpacing;
        [SerializeField] float m_VerticalScrollbarSpacing;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        protected Bounds m_ContentBounds;
        Bounds m_ViewBounds;
        Vector2 m_Velocity;
        bool m_Dragging;
        Vector2 m_PointerStartPosition;
        Vector2 m_ContentStartPosition;
        Vector2 m_PrevPosition;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public float horizontalScrollbarSpacing { get => m_HorizontalScrollbarSpacing; set => m_HorizontalScrollbarSpacing = value; }
        public float verticalScrollbarSpacing { get => m_VerticalScrollbarSpacing; set => m_VerticalScrollbarSpacing = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        /// <summary>Raised in LateUpdate when the content has moved since the last frame, with the normalized position.</summary>
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        /// <summary>The view spans its size from the origin; the content spans its size from its anchored position.</summary>
        void UpdateBounds()
        {
            var view = m_Viewport ? m_Viewport : (RectTransform)transform;
            m_ViewBounds = new Bounds((Vector3)(view.sizeDelta * 0.5f), view.sizeDelta);
            m_ContentBounds = m_Content ? new Bounds((Vector3)(m_Content.anchoredPosition + m_Content.sizeDelta * 0.5f), m_Content.sizeDelta) : new Bounds();
        }

        float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            // When the content fits inside the view, this stub gives 0, unlike Unity, which gives
            // 1 if the view's lower edge lies past the content's.
            return hidden <= 0f ? 0f : (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / hidden;
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            UpdateBounds();
            float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float contentMin = m_ViewBounds.min[axis] - value * hidden;
            Vector2 position = m_Content.anchoredPosition;
            float newPosition = position[axis] + contentMin - m_ContentBounds.min[axis];
            if (Mathf.Abs(position[axis] - newPosition) > 0.01f)
            {
                position[axis] = newPosition;
                m_Content.anchoredPosition = position;
                m_Velocity[axis] = 0f;
                UpdateBounds();
            }
        }

        /// <summary>
        /// The class does not declare IInitializePotentialDragHandler, so an event system does not
        /// call this here, unlike Unity's ScrollRect, which implements that interface.
        /// </summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_PointerStartPosition = eventData.position;
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            // Moves the content by the raw screen-pixel delta in this stub, unlike Unity, which
            // maps the pointer into the viewport's local space and damps or clamps moves past the
            // content's edges.
            Vector2 position = m_ContentStartPosition + (eventData.position - m_PointerStartPosition);
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            m_Content.anchoredPosition = position;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (!m_Content) return;
            float dt = Time.unscaledDeltaTime;
            if (!m_Dragging && m_Velocity != Vector2.zero)
            {
                Vector2 position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_Inertia)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(m_Velocity[axis]) < 1f) m_Velocity[axis] = 0f;
                        position[axis] += m_Velocity[axis] * dt;
                    }
                    else m_Velocity[axis] = 0f;
                }
                m_Content.anchoredPosition = position;
            }
            if (m_Dragging && m_Inertia && dt > 0f)
            {
                Vector2 newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / dt;
                m_Velocity = m_Velocity + (newVelocity - m_Velocity) * Mathf.Clamp01(dt * 10f);
            }
            if (m_Content.anchoredPosition != m_PrevPosition) m_OnValueChanged.Invoke(normalizedPosition);
            m_PrevPosition = m_Content.anchoredPosition;
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }
    }
}
