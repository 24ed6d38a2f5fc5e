/*
 * Holds a serialized text and font size, a reference to an IncludePrefab, and an Apply method
 * exposed through the Button attribute.
 */
using AlvoVel;
using UnityEngine;
using UnityEngine.U2D;

namespace Seltevel
{
    public class IncludePrefabButton : SMonoBehaviour
    {
        private const string TAG = "IncludePrefabButton";

        [SerializeField]
        string m_Text;
        [SerializeField]
        int m_FontSize;

        private IncludePrefab current;

        private void OnEnable()
        {

        }
        [Button]
        public void Apply()
        {
        }
    }
}
