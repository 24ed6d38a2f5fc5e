using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltevel
{
    /// <summary>
    /// Takes the page's back (Escape or BasePage.Back) while shown: it registers on its page's backStacks when
    /// enabled, and its back presses its button and runs onBack.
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

        /// <summary>Presses its button as a tap would (the button's click and its element's href), then runs onBack.</summary>
        public void OnBack()
        {
            var press = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            foreach (var handler in GetComponents<IPointerClickHandler>()) handler.OnPointerClick(press);
            onBack.Invoke();
        }
    }
}
