// Stand-in for uGUI's RawImage and CanvasScaler: the texture and the scaling settings kept; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] protected Texture m_Texture;

        /// <summary>
        /// Only stores; uGUI's setter also marks the graphic dirty.
        /// </summary>
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class CanvasScaler : UIBehaviour
    {
    }
}
