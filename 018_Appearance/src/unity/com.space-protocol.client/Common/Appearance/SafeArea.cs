/*
 * Fits this RectTransform to the device safe area, converted from screen pixels into the size of
 * the parent canvas. Awake pins the pivot and anchors to the bottom-left corner, so Update can
 * write the scaled safe-area origin straight into anchoredPosition and its scaled size into
 * sizeDelta.
 */
using AlvoVel;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
    [ExecuteInEditMode]
    public class SafeArea : SMonoBehaviour
    {
        private const string TAG = nameof(SafeArea);
        Rect prevSafeArea;
        CanvasScaler _canvasScaler = null;
        RectTransform _canvasTransform = null;

        CanvasScaler canvasScaler
        {
            get
            {
                return _canvasScaler != null ? _canvasScaler : _canvasScaler = GetComponentInParent<CanvasScaler>();
            }
        }

        RectTransform canvasTransform
        {
            get
            {
                return _canvasTransform != null ? _canvasTransform : _canvasTransform = canvasScaler.transform as RectTransform;
            }
        }

        void Awake()
        {
            SetupTransform();
        }

        void OnEnable()
        {
            // Applies the layout at once on enable instead of waiting for the next frame's Update.
            Update();
        }

        [Button]
        void SetupTransform()
        {
            var rectTransform = this.rectTransform;
            rectTransform.pivot = Vector2.zero;
            rectTransform.anchorMin = rectTransform.anchorMax = Vector2.zero;
        }
        void Update()
        {
            if (prevSafeArea != Screen.safeArea)
            {
                var area = Screen.safeArea;

                var canvasSize = new Vector2(Screen.width, Screen.height);
                var scaleSize = canvasTransform.rect.size;

                // Each axis is scaled by canvas size over screen size; e.g. screen 2000x1000 with
                // canvas 1000x500 turns safe area (100, 0, 1800, 1000) into (50, 0, 900, 500).
                area.x *= scaleSize.x / canvasSize.x;
                area.y *= scaleSize.y / canvasSize.y;
                area.width *= scaleSize.x / canvasSize.x;
                area.height *= scaleSize.y / canvasSize.y;

                rectTransform.anchoredPosition = new Vector2(area.x, area.y);
                rectTransform.sizeDelta = area.size;
            }
        }
    }
}
