/*
 * Replaces the inertia velocity of a ScrollRect once per LateUpdate. While a left-button drag is
 * active, velocity is the content's movement since the previous frame, optionally raised to a
 * power per axis, divided by unscaled frame time. After release, any axis slower than a DPI-scaled
 * threshold is zeroed. prevPosition is refreshed at the end of every LateUpdate so the next delta
 * is measured from it. SetNormalizedPosition is wrapped so a near-zero move does not cancel
 * ongoing velocity.
 */
namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Norreto Scroll Rect", 37)]
    [SelectionBase]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RwScrollRect : ScrollRect
    {
        /// <summary>
        /// Multiplied by Screen.dpi: at 400 dpi, 0.2 gives 80 units per second, below which an axis
        /// stops.
        /// </summary>
        [SerializeField]
        [Tooltip("velocity를 0으로 만들어 스크롤 flying을 멈추게하는데 사용하는 임계값입니다. Screen.DPI와 곱연산하여 사용됩니다. 0에 가까울수록 스크롤은 멈추지않고 계속 연산됩니다. 숫자가 커질수록 뚝뚝끊기는 모습으로 멈춥니다.")]
        private float m_StopVelocityThresholdDPI = 0.2f;

        /// <summary>
        /// An exponent of 1 skips the power step entirely.
        /// </summary>
        [SerializeField]
        [Tooltip("Flying상태로 만들었을때의 최초 velocity 값과 pow연산됩니다.")]
        private float m_VelocityPow = 1;

        protected override void OnDisable() {
            base.OnDisable();
            isDragging = false; // the end of a drag cut short by disabling never arrives
        }

        private bool isDragging;

        public Events.UnityEvent onStartDragEvent;

        private Vector2 prevPosition = Vector2.zero;

        public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData) {
            if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                return;
            // Returning before isDragging is set keeps an inactive component from tracking drag
            // velocity.
            if (!IsActive())
                return;
            base.OnBeginDrag(eventData);
            onStartDragEvent?.Invoke();
            isDragging = true;
        }

        public override void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData) {
            if (eventData.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                return;
            base.OnEndDrag(eventData);
            isDragging = false;
        }

        protected override void LateUpdate() {
            base.LateUpdate();
            if (inertia) {
                // Unscaled time keeps the velocity measurement working when Time.timeScale is 0.
                float dt = UnityEngine.Time.unscaledDeltaTime;

                Vector2 velocity = this.velocity;
                if (!isDragging)
                {
                    for (int i = 0; i < 2; i++) {
                        if (Mathf.Abs(velocity[i]) < Screen.dpi * m_StopVelocityThresholdDPI)
                        {
                            velocity[i] = 0;
                        }
                    }
                }
                else
                {
                    // Example: a 10 unit move in a 0.016 s frame gives 625 per second, or 6250
                    // with an exponent of 2.
                    Vector2 newVelocity = content.anchoredPosition - prevPosition;
                    if(m_VelocityPow != 1)
                    {
                        if (horizontal)
                            newVelocity.x = SafePow(newVelocity.x, m_VelocityPow);
                        if (vertical)
                            newVelocity.y = SafePow(newVelocity.y, m_VelocityPow);
                    }
                    newVelocity /= dt;
                    velocity = newVelocity;
                }

                this.velocity = velocity;
            }
            // Without content, the next delta is measured from the origin.
            if (content == null) {
                prevPosition = Vector2.zero;
            } else {
                prevPosition = content.anchoredPosition;
            }
        }

        /// <summary>
        /// Keeps the sign, so -8 with exponent 1/3 gives -2 instead of NaN.
        /// </summary>
        float SafePow(float a, float b) {
            if(a < 0)
            {
                return -Mathf.Pow(-(a), b);
            }
            return Mathf.Pow(a, b);
        }

        protected override void SetNormalizedPosition(float value, int axis) {
            Vector3 prevLocalPos = content.localPosition;
            Vector2 prevVelocity = velocity;
            base.SetNormalizedPosition(value, axis);
            Vector3 afterLocalPos = content.localPosition;
            Vector2 afterVelocity = velocity;
            // The previous velocity comes back only if the base call zeroed it and the content
            // moved less than the threshold. The threshold is at least 0.01, or a millionth of the
            // content size, e.g. 0.05 for 50000 units.
            if(prevVelocity[axis] != 0 && afterVelocity[axis] == 0)
            {
                float threshold = Mathf.Max(0.01f, m_ContentBounds.size[axis] * 0.000001f);
                if(Mathf.Abs(prevLocalPos[axis] - afterLocalPos[axis]) < threshold)
                {
                    velocity = prevVelocity;
                }
            }
        }
    }
}
