// Stand-in for uGUI's selectables: Selectable, Button, Toggle, InputField; a tap invokes them as Unity's event system does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] protected bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public override bool IsActive() => base.IsActive() && m_Interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] protected ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive()) m_OnClick.Invoke();
        }
    }
}
