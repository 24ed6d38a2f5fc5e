/*
 * Shows localized text on a Text component, formatted with runtime or serialized default
 * arguments, or a forced string in its place, and picks the font of the country the text came
 * from. OnRefresh decides whether to rebuild the text from the raw template it last applied, the
 * arguments' dirty flag and the force request. It raises onChanged once when the text or font
 * changed. LocalizeTextExtension sets format arguments on one or many components.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{

    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [RequireComponent( typeof( Text ) )]
    public class LocalizeText : BaseLocalizeComponent
    {
        const string TAG = "LocalizeText";

        public event Action<LocalizeText> onChanged;

        [SerializeField]
        private string[] defaultArguments;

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

        private object[] arguments;
        public object[] Arguments
        {
            get { return this.arguments; }
            set
            {
                // Marking dirty makes the refresh rebuild even when the template is unchanged or
                // the same array is assigned again.
                this.arguments = value;
                this.dirtyArguments = true;
                this.OnRefresh( true );
            }
        }

        /// <summary>
        /// The raw localized template last used to build the text, so a changed template, for
        /// example after a language change, triggers a rebuild without a force.
        /// </summary>
        string beforeLocalizeText;
        string forceText;
        public string ForceText
        {
            get { return this.forceText; }
            set
            {
                if (this.forceText != value)
                {
                    this.forceText = value;
                    this.OnRefresh( true );
                }
            }
        }

        /// <summary>
        /// True at start, so the first refresh formats the text.
        /// </summary>
        bool dirtyArguments = true;

        protected override void Reset()
        {
            base.Reset();

            var component = base.GetComponent<Text>();
            if (component)
            {
                // Treats the Text's current content as localized text and looks up its key; if
                // none is found, the content itself becomes the key.
                this.Key = Localize.FindKey( component.text );
                if (!this.Key.IsValid())
                {
                    this.Key = component.text;
                }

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

            if (!this.Key.IsValid())
            {
                if (!string.IsNullOrEmpty( this.Component.text ) || this.Component.font != null)
                {
                    // An empty or unknown key blanks both text and font, and returning false keeps
                    // the component uninitialized.
                    this.Component.text = null;
                    this.Component.font = null;
                    if (this.onChanged != null)
                    {
                        this.onChanged( this );
                    }
                }

                return false;
            }

            LocalizeItem<string> item = Localize.Get<string>( this.Key.Key );
            if (item == null)
            {
                if (!string.IsNullOrEmpty( this.Component.text ) || this.Component.font != null)
                {
                    this.Component.text = null;
                    this.Component.font = null;
                    if (this.onChanged != null)
                    {
                        this.onChanged( this );
                    }
                }

                return false;
            }

            var dirtyChanged = false;
            // Example: with template Score {0} and arguments 5, the first refresh builds Score 5
            // because dirtyArguments is set. A later refresh with the same template, no force and
            // clean arguments skips formatting.
            if (this.forceText.IsEmpty() && (forceUpdate || this.dirtyArguments || item.value != this.beforeLocalizeText))
            {
                string text;
                if (this.arguments.IsExists())
                {
                    text = string.Format( item.value, this.arguments );
                }
                else if (this.defaultArguments.IsExists())
                {
                    text = string.Format( item.value, this.defaultArguments );
                }
                else
                {
                    text = item.value;
                }

                this.dirtyArguments = false;

                // beforeLocalizeText is stored only when the shown text differs, so a template
                // whose output equals the current text is reconsidered on the next refresh.
                if (this.Component.text != text)
                {
                    this.beforeLocalizeText = item.value;
                    this.Component.text = text;
                    dirtyChanged = true;
                }
            }
            else if (!this.forceText.IsEmpty() && this.Component.text != this.forceText)
            {
                this.Component.text = this.forceText;
                dirtyChanged = true;
            }

            // The font comes from the country that supplied the text, falling back to the first
            // country with a font; if neither has one, the Text font is set to null.
            var font = item.GetFont( this.IsBold );
            if (!font)
            {
                font = Localize.GetFont( this.IsBold );
            }

            if (font != this.Component.font)
            {
                this.Component.font = font;
                dirtyChanged = true;
            }

            if (dirtyChanged)
            {
                if (this.onChanged != null)
                {
                    this.onChanged( this );
                }
            }

            return true;
        }

        public override void OnInit() { }

        public override void OnDeinit() { }
    }

    public static class LocalizeTextExtension
    {
        public static void SetFormats(this LocalizeText[] texts, params object[] args)
        {
            // All components share the same args array instance, and each assignment refreshes
            // that component.
            for (int i = 0; i < texts.Length; ++i)
            {
                texts[i].Arguments = args;
            }
        }

        public static void TrySetFormat(this LocalizeText text, params object[] args)
        {
            // Unity's null check also skips a destroyed component.
            if (text == null)
                return;

            text.Arguments = args;
        }
    }
}
