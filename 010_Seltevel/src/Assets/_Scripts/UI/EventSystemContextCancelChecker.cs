using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltevel
{
    /// <summary>
    /// Closes a context menu: once a tap selects something outside the menu (other than what opened it), the
    /// callback runs, once.
    /// </summary>
    public class EventSystemContextCancelChecker : MonoBehaviour
    {
        Action onCancel;
        GameObject opener;

        public static void StartCancelCheck(GameObject menu, Action onCancel)
        {
            var checker = menu.GetComponentOrAdd<EventSystemContextCancelChecker>();
            checker.onCancel = onCancel;
            checker.opener = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        }

        void LateUpdate()
        {
            var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (onCancel == null || selected == null || selected == opener || selected.transform.IsChildOf(transform)) return;
            var cancel = onCancel;
            onCancel = null;
            cancel();
        }
    }
}
