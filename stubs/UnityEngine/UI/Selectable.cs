// Stand-in for uGUI's selectables: Selectable with its ColorBlock, Button, Slider; a tap invokes them as Unity's event system does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            disabledColor = new Color32(200, 200, 200, 128),
            colorMultiplier = 1f
        };
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] protected bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        /// <summary>
        /// Includes interactable in this stub, unlike Unity, whose IsActive ignores it; Unity
        /// checks it in IsInteractable, which also looks at enclosing CanvasGroups.
        /// </summary>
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

    public class Slider : Selectable
    {
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;

        public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
        /// <summary>
        /// Only clamps in this stub, unlike Unity's Slider, which also fires onValueChanged and
        /// rounds the value when wholeNumbers is set.
        /// </summary>
        public virtual float value { get => m_Value; set => m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
        public float normalizedValue
        {
            get => m_MinValue == m_MaxValue ? 0f : (m_Value - m_MinValue) / (m_MaxValue - m_MinValue);
            set => this.value = m_MinValue + (m_MaxValue - m_MinValue) * value;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A scroll bar, which the program imports statically.</summary>
    public class Scrollbar : Selectable
    {
    }
}
