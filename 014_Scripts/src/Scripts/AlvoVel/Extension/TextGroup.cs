using UnityEngine;
using UnityEngine.UI;

namespace AlvoVel
{
    /// <summary>One text shown by every Text under this object (a message with its shadow or outline copies).</summary>
    public class TextGroup : SMonoBehaviour
    {
        public string text
        {
            get
            {
                var first = GetComponentInChildren<Text>(true);
                return first != null ? first.text : null;
            }
            set
            {
                foreach (var t in GetComponentsInChildren<Text>(true)) t.text = value;
            }
        }
    }
}
