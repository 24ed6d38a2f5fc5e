/*
 * Puts a string into the sibling UI Text after replacing its first [key] with the matching entry
 * from Localize. The Text setter converts the value and applies it at once. It ignores blank
 * values and values equal to the stored one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
    public class TextIncludeLString : SMonoBehaviour
    {
        Text m_Component;

        string m_text;
        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                // m_text holds the converted string, so setting the same raw input that contains a
                // key converts it again.
                if (!value.IsNullOrWhiteSpace()
                    && value != m_text)
                {
                    m_text = Convert(value);
                    ApplyResource();
                }
            }
        }

        void EnsureComponent()
        {
            if (m_Component == null) m_Component = GetComponent<Text>();
        }

        public string Convert(string value)
        {
            EnsureComponent();
            var re = "";

            // Only the first bracket pair is replaced: "Hi [greet]!" becomes "Hi " +
            // Localize("greet") + "!". A doubled "[[" is left unchanged, as is any text without a
            // ']'.
            if (value.Contains("[") && value.IndexOf("[") + 1 < value.Length && value[value.IndexOf("[") + 1] != '[' && value.Contains("]"))
            {
                int p = value.IndexOf("[");
                int close = value.IndexOf("]");
                re += value.Substring(0, p);
                var l = value.Substring(p + 1, close - p - 1);
                re += Localize.Get<string>(l).value;
                re += value.Substring(close).Remove(0, 1);

                return re;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// m_Component has been set by the call to EnsureComponent inside Convert, which the setter
        /// runs first.
        /// </summary>
        private void ApplyResource()
        {
            m_Component.text = m_text;
        }
    }
}
