/*
 * Resizes a LocalizeText's RectTransform to the preferred size of its current text along the
 * enabled axes. After initializing the text component, it subscribes to onChanged and resizes once
 * right away, so every later text or font change resizes again. It also answers Unity's layout
 * calls as an ILayoutSelfController. The tracker marks the driven size so the editor locks it, and
 * it is cleared when the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{

    [ExecuteInEditMode]
    [RequireComponent( typeof( LocalizeText ) )]
    public class LocalizeTextSizeFitter : SMonoBehaviour, ILayoutSelfController
    {
        const string TAG = "LocalizeTextSizeFitter";

        public bool horizontal;
        public bool vertical;
        bool prevHorizontal;
        bool prevVertical;

        DrivenRectTransformTracker m_Tracker = new DrivenRectTransformTracker();

        LocalizeText _localizeText;
        LocalizeText localizeText
        {
            get { return this._localizeText != null ? this._localizeText : this._localizeText = GetComponent<LocalizeText>(); }
        }

        private void Start()
        {
            Initialize();
        }

        private void OnDisable()
        {
            this.m_Tracker.Clear();
        }

        void Initialize()
        {
            // Initializes first, so the text already holds localized content before the first
            // measure.
            this.localizeText.Initialize();

            this.localizeText.onChanged += OnChanged;
            OnChanged( this.localizeText );
        }

        void OnChanged(LocalizeText lt)
        {
            if (this.horizontal)
                this.SetLayoutHorizontal();

            if (this.vertical)
                this.SetLayoutVertical();
        }

        public void SetLayoutHorizontal()
        {
            if (this.localizeText == null)
                Initialize();

            if (this.horizontal)
                this.m_Tracker.Add( this, this.rectTransform, DrivenTransformProperties.SizeDeltaX );
            else
                this.m_Tracker.Add( this, this.rectTransform, DrivenTransformProperties.None );

            var component = this.localizeText.Component;
            var target = component.rectTransform;

            var generationSettings = component.GetGenerationSettings( Vector2.zero );
            // Measured without bounds and converted to units; for example, 200 pixels of preferred
            // width at pixelsPerUnit 2 gives 100.
            var width = component.cachedTextGeneratorForLayout.GetPreferredWidth( this.localizeText.Component.text, generationSettings ) / component.pixelsPerUnit;
            target.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, width );
        }

        public void SetLayoutVertical()
        {
            if (this.localizeText == null)
                Initialize();

            if (this.vertical)
                this.m_Tracker.Add( this, this.rectTransform, DrivenTransformProperties.SizeDeltaY );
            else
                this.m_Tracker.Add( this, this.rectTransform, DrivenTransformProperties.None );

            var component = this.localizeText.Component;
            var target = component.rectTransform;

            // The width constraint is the current pixel-adjusted width, so wrapped text grows in
            // height to fit.
            var generationSettings = component.GetGenerationSettings( new Vector2( component.GetPixelAdjustedRect().size.x, 0 ) );
            var height = component.cachedTextGeneratorForLayout.GetPreferredHeight( this.localizeText.Component.text, generationSettings ) / component.pixelsPerUnit;
            target.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, height );
        }
    }
}
