/*
 * Serializable key wrappers that resolve to localized values on demand. LString yields text and
 * LSprite yields a sprite. Each asks Localize for an item of the matching type under its key,
 * which runs Localize's lazy initialization first. Neither caches the result, so each Value call
 * reflects the current language.
 */
using UnityEngine;

namespace Seltevel
{
    [System.Serializable]
    public struct LString : ILocalizeStruct<string>
    {
        [SerializeField]
        private string m_key;

        public LString(string key)
        {
            this.m_key = default;

            this.Key = key;
        }

        public string Key { get => m_key; set => m_key = value; }

        public bool IsValid()
        {
            // A null or empty key is invalid and makes Value return null without touching
            // Localize.
            return this.m_key != null && this.m_key.Length > 0;
        }

        public string Value()
        {
            if (this.IsValid())
            {
                // Returns null both for a missing key and for a key that holds a sprite instead of
                // text.
                var localizeItem = Localize.GetOrNull<string>( this.m_key );
                if (localizeItem != null)
                    return localizeItem.value;
            }

            return null;
        }

        public string ToFormat(object val)
        {
            // When Value is null, string.Format throws ArgumentNullException, so these helpers
            // need a key that resolves to text.
            return string.Format( Value(), val );
        }

        public string ToFormat(params object[] args)
        {
            return string.Format( Value(), args );
        }

        public string ToFormat(object arg0, object arg1)
        {
            return string.Format( Value(), arg0, arg1 );
        }

        public string ToFormat(object arg0, object arg1, object arg2)
        {
            return string.Format( Value(), arg0, arg1, arg2 );
        }

        /// <summary>
        /// Both conversions move only the key: a plain string becomes a key, and converting back
        /// yields the key, not the localized text.
        /// </summary>
        public static implicit operator LString(string txt) { return new LString { m_key = txt }; }

        public static implicit operator string(LString txt) { return txt.Key; }
    }

    [System.Serializable]
    public struct LSprite : ILocalizeStruct<Sprite>
    {
        [SerializeField]
        private string m_key;

        public LSprite(string key)
        {
            this.m_key = default;

            this.Key = key;
        }

        public string Key { get => m_key; set => m_key = value; }

        public bool IsValid()
        {
            return this.m_key != null && this.m_key.Length > 0;
        }

        public Sprite Value()
        {
            if (this.IsValid())
            {
                var localizeItem = Localize.GetOrNull<Sprite>( this.m_key );
                if (localizeItem != null)
                    return localizeItem.value;
            }

            return null;
        }
    }
}
