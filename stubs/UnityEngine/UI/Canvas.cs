// Stand-in for uGUI's CanvasGroup and GraphicRaycaster, whose state decides what a tap reaches.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Empty here, while uGUI's raycaster hits the canvas's graphics.
    /// </summary>
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
