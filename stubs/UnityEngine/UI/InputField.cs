// Stand-in for uGUI's InputField: text the host types in, with its change and end-of-edit events.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected SubmitEvent m_OnEndEdit = new SubmitEvent();

        /// <summary>A new text fires onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                // Stored as given in this stub, unlike Unity, which first strips newlines and tabs
                // from a single-line field (its default).
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
    }
}
