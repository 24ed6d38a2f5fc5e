/*
 * Shows the sprite stored under the component's key on an Image, or a sprite forced by code in its
 * place. OnRefresh clears the image when the key is empty or unknown. Otherwise it applies the
 * forced sprite or, on an update request, the localized one, and raises onChanged only when the
 * displayed sprite changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [RequireComponent( typeof( Image ) )]
    public class LocalizeImage : BaseLocalizeComponent
    {
        public event Action<LocalizeImage> onChanged;

        private Image targetImage;
        public Image Component
        {
            get
            {
                if (this.targetImage == null)
                {
                    this.targetImage = base.GetComponent<Image>();
                }
                return this.targetImage;
            }
        }

        Sprite forceSprite;
        public Sprite ForceSprite
        {
            get { return this.forceSprite; }
            set
            {
                if (this.forceSprite != value)
                {
                    this.forceSprite = value;
                    // Setting a different sprite refreshes with updateValue true, so setting null
                    // returns to the localized sprite at once.
                    this.OnRefresh( true );
                }
            }
        }

        protected override void Reset()
        {
            base.Reset();

            if (this.Component && this.Component.sprite)
            {
                // The reverse lookup searches only the selected language; without a match, the
                // sprite's own name becomes the key. Each Key assignment refreshes.
                this.Key = Localize.FindKey( this.Component.sprite );
                if ((string)this.Key == null)
                {
                    this.Key = this.Component.sprite.name;
                }
            }
        }

        public override bool OnRefresh(bool updateValue)
        {
            if (!this.Component)
                return false;

            if (!this.Key.IsValid())
            {
                if (this.Component.sprite)
                {
                    this.Component.sprite = null;
                    if (this.onChanged != null)
                    {
                        this.onChanged( this );
                    }
                }

                // Returning false keeps Initialize from completing, so a later enable or Start
                // tries again.
                return false;
            }

            // Get logs an error for a missing key before returning null.
            LocalizeItem<Sprite> item = Localize.Get<Sprite>( this.Key );
            if (item == null)
            {
                if (this.Component.sprite)
                {
                    this.Component.sprite = null;
                    if (this.onChanged != null)
                    {
                        this.onChanged( this );
                    }
                }

                return false;
            }

            bool dirtyChanged = false;
            // The localized sprite is applied only when updateValue is true. A refresh with false,
            // such as from the Key or IsBold setters, leaves the current sprite in place unless a
            // sprite is forced.
            if (this.forceSprite == null && updateValue)
            {
                if (item.value != this.Component.sprite)
                {
                    this.Component.sprite = item.value;
                    dirtyChanged = true;
                }
            }
            else if (this.forceSprite != null && this.forceSprite != this.Component.sprite)
            {
                this.Component.sprite = this.forceSprite;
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
}
