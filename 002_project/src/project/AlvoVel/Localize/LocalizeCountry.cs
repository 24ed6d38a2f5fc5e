/*
 * Holds one language's entries: text and sprite items, the fonts to draw them with, and the codes
 * it answers to. Init builds a key dictionary and sets each item's Parent. Until then every lookup
 * scans the serialized arrays; afterwards lookups use the dictionary, which Add and Remove keep in
 * step. Items link back to their country through Parent, so a caller holding only an item can
 * still reach the country's fonts. The generic LocalizeItem types below are the serialized
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seltevel
{
    [Serializable]
    public class LocalizeCountry
    {
        const string TAG = "LocalizeCountry";

        [SerializeField, Tooltip("해당 언어의 이름입니다. 해당 언어로 작성해주세요.")]
        private string name;

        /// <summary>
        /// Compared case-sensitively by IsMatch, hence the lowercase rule; LocalizeDatabase
        /// lowercases it for its own lookups.
        /// </summary>
        [SerializeField, Tooltip("해당 언어의 코드입니다. ISO-639x를 따르며 소문자로 작성할 것. https://docs.microsoft.com/en-us/previous-versions/commerce-server/ee825488(v=cs.20)?redirectedfrom=MSDN")]
        private string code;

        /// <summary>
        /// Extra language codes this country also answers to in IsMatch.
        /// </summary>
        [SerializeField, Tooltip("호환되는 언어 코드입니다. ISO-639x를 따르며 소문자로 작성할 것. https://docs.microsoft.com/en-us/previous-versions/commerce-server/ee825488(v=cs.20)?redirectedfrom=MSDN")]
        private string[] supportCodes;

        [Space]
        [Tooltip("일반 폰트")]
        [SerializeField]
        private Font normalFont;

        [Tooltip("굵은 폰트")]
        [SerializeField]
        private Font boldFont;

        [Space, SerializeField]
        private LocalizeItemString[] texts;
        [SerializeField]
        private LocalizeItemSprite[] sprites;

        public string Code { get => code; set => code = value; }
        public string Name { get => name; set => name = value; }
        public Font NormalFont { get => normalFont; set => normalFont = value; }
        public Font BoldFont { get => boldFont; set => boldFont = value; }

        /// <summary>
        /// Null until Init; each method that reads it checks for that and falls back to the arrays.
        /// </summary>
        private Dictionary<string, LocalizeItem> dictionary;

        public void Init()
        {
            // A new dictionary is made on each call, so repeated calls rebuild it from the arrays.
            // A key used twice across texts and sprites makes Add throw ArgumentException.
            dictionary = new Dictionary<string, LocalizeItem>();

            foreach (var i in this.GetItemEnumerables())
            {
                i.Parent = this;

                dictionary.Add( i.key, i );
            }
        }

        /// <summary>
        /// Yields all texts, then all sprites; a null array is skipped.
        /// </summary>
        public IEnumerable<LocalizeItem> GetItemEnumerables()
        {
            if (this.texts != null)
            {
                for (int i = 0; i < this.texts.Length; ++i)
                {
                    yield return this.texts[i];
                }
            }

            if (this.sprites != null)
            {
                for (int i = 0; i < sprites.Length; ++i)
                {
                    yield return this.sprites[i];
                }
            }
        }

        public IEnumerable<string> GetAllKeys()
        {
            IEnumerable<LocalizeItem> items;
            // Before Init the keys come from the arrays, which may hold duplicates; after Init
            // each key appears once.
            if (dictionary != null)
            {
                items = dictionary.Values;
            }
            else
            {
                items = this.GetItemEnumerables();
            }

            foreach (var item in items)
            {
                yield return item.key;
            }
        }

        public Font GetFont(bool isBold)
        {
            return isBold ? this.BoldFont : this.NormalFont;
        }

        public string GetKey<T>(T value)
            where T : class
        {
            IEnumerable<LocalizeItem> items;
            if (dictionary != null)
            {
                items = dictionary.Values;
            }
            else
            {
                items = this.GetItemEnumerables();
            }

            foreach (var item in items)
            {
                if (item is LocalizeItem<T>)
                {
                    var insItem = (LocalizeItem<T>)item;
                    // object.Equals compares strings by content. The first match found wins, so a
                    // value stored under two keys yields only one of them.
                    if (Equals( insItem.value, value ))
                    {
                        return insItem.key;
                    }
                }
            }

            return null;
        }

        public LocalizeItem<T> Get<T>(string key)
            where T : class
        {
            // An item stored under the key but of another type yields null.
            return this.Get( key ) as LocalizeItem<T>;
        }

        public LocalizeItem Get(string key)
        {
            if (this.dictionary != null)
            {
                dictionary.TryGetValue( key, out var item );
                if (item != null)
                {
                    // Parent is reassigned on every hit because it is not serialized, and items
                    // reached only through the arrays have none yet.
                    item.Parent = this;
                    return item;
                }
            }
            else
            {
                foreach (var item in this.GetItemEnumerables())
                {
                    if (item.key == key)
                    {
                        item.Parent = this;
                        return item;
                    }
                }
            }

            return null;
        }

        public void Add(LocalizeItem item)
        {
            // Duplicate keys are refused across both arrays, whatever the item type.
            if (this.Get( item.key ) != null)
            {
                throw new System.ArgumentException( "Already exists key." );
            }

            item.Parent = this;

            if (item is LocalizeItem<string>)
            {
                texts = texts.Add( (LocalizeItemString)item );
            }
            else if (item is LocalizeItem<Sprite>)
            {
                sprites = sprites.Add( (LocalizeItemSprite)item );
            }
            else
            {
                throw new System.NotImplementedException( "Can't defined type." );
            }

            // Only an already-built dictionary is updated; before Init the arrays alone hold the
            // item.
            dictionary?.Add( item.key, item );
        }

        public void Remove(string key)
        {
            for (int i = 0; i < this.texts.Length; ++i)
            {
                if (this.texts[i].key == key)
                {
                    // The post-decrement revisits the same index after the array shrinks, so
                    // adjacent duplicates are all removed. Both arrays must be non-null here.
                    this.texts = this.texts.RemoveAt( i-- );
                }
            }

            for (int i = 0; i < this.sprites.Length; ++i)
            {
                if (this.sprites[i].key == key)
                {
                    this.sprites = this.sprites.RemoveAt( i-- );
                }
            }

            dictionary?.Remove( key );
        }

        /// <summary>
        /// Exact, case-sensitive comparison against code and then each support code. For example,
        /// code en-us with support code en matches a selected en but not EN.
        /// </summary>
        public bool IsMatch(string selectLanguageCode)
        {
            if (this.code == selectLanguageCode)
                return true;

            if (this.supportCodes != null)
            {
                for (int i = 0; i < this.supportCodes.Length; ++i)
                {
                    if (this.supportCodes[i] == selectLanguageCode)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    [Serializable]
    public class LocalizeItemString : LocalizeItem<string> { }

    [Serializable]
    public class LocalizeItemSprite : LocalizeItem<Sprite> { }

    [Serializable]
    public class LocalizeItem<T> : LocalizeItem
        where T : class
    {
        /// <summary>
        /// The localized payload. LocalizeItemString and LocalizeItemSprite close it over string
        /// and Sprite so Unity can serialize them.
        /// </summary>
        public T value;
    }

    [Serializable]
    public class LocalizeItem
    {
        public string key;

        /// <summary>
        /// Kept out of serialization; set at runtime by Init, Get and Add.
        /// </summary>
        [System.NonSerialized]
        private LocalizeCountry parent;
        public LocalizeCountry Parent { get => parent; internal set => parent = value; }

        public Font GetFont(bool isBold)
        {
            // Null when no country has been attached yet.
            return this.Parent?.GetFont( isBold );
        }
    }
}
