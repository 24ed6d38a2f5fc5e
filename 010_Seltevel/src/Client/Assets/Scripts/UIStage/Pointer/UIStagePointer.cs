/*
 * Destroys its own GameObject one second after Awake, so each instance is short-lived.
 */
using Seltevel;
using UnityEngine;

namespace Seltevel
{
    public class UIStagePointer : SMonoBehaviour
    {
        const string TAG = "UIStagePointer";

        private void Awake()
        {
            GameObject.Destroy(gameObject, 1);
        }
    }
}
