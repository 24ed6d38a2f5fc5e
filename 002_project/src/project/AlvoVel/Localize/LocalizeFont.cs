/*
 * Keeps a Text component's font in line with the selected language, taking the regular or bold
 * font from the first matching country. Works in edit mode as well, and raises onChanged only when
 * it actually swaps the font.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{

    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [RequireComponent( typeof( Text ) )]
    public class LocalizeFont : BaseLocalizeComponent
    {
        const string TAG = "LocalizeFont";

        public event Action<LocalizeFont> onChanged;

        private Text targetText;
        public Text Component
        {
            get
            {
                if (this.targetText == null)
                {
                    this.targetText = base.GetComponent<Text>();
                }
                return this.targetText;
            }
        }

        protected override void Reset()
        {
            base.Reset();

            var component = base.GetComponent<Text>();
            if (component)
            {
                // A font whose name contains bold in any letter case marks the component bold; the
                // IsBold setter refreshes at once.
                if (component.font && component.font.name.ToLower().Contains( "bold" ))
                {
                    this.IsBold = true;
                }
            }
        }

        public override bool OnRefresh(bool forceUpdate)
        {
            if (!this.Component)
                return false;

            var font = Localize.GetFont( this.IsBold );
            // With no font for the language, the current font is kept.
            if (font != null && font != this.Component.font)
            {
                this.Component.font = font;

                if (this.onChanged != null)
                {
                    this.onChanged( this );
                }
            }

            // Success depends only on the Text being present, so initialization completes even
            // without a font.
            return true;
        }

        public override void OnInit() { }

        public override void OnDeinit() { }
    }
}
