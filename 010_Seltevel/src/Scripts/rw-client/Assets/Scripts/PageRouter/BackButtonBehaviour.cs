using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Seltevel
{
    /// <summary>
    /// Takes the page's back (Escape or BasePage.Back) while shown: it registers on its page's backStacks when
    /// enabled, and its back presses its button or runs onBack.
    /// </summary>
    public class BackButtonBehaviour : SMonoBehaviour
    {
        public UnityEvent onBack = new UnityEvent();

        BasePage page;

        void OnEnable()
        {
            page = GetComponentInParent<BasePage>(true);
            if (page != null && page.backStacks != null) page.backStacks.Add(this);
        }

        void OnDisable()
        {
            if (page != null && page.backStacks != null) page.backStacks.Remove(this);
            page = null;
        }

        public void OnBack()
        {
            var button = GetComponent<Button>();
            if (button != null) button.onClick.Invoke();
            onBack.Invoke();
        }
    }
}
