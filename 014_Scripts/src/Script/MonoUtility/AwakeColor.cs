/*
 * On Awake, copies the serialized color onto the required Graphic component once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlvoVel
{
    [RequireComponent(typeof(Graphic))]
    public class AwakeColor : SMonoBehaviour
    {
        public Color color;
        void Awake()
        {
            GetComponent<Graphic>().color = color;
        }
    }
}
