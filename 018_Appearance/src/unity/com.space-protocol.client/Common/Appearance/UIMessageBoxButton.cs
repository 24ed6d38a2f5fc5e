/*
 * Marks a dialog button as positive or not; UIMessageBehaviour reads Result on click, getting Yes
 * when positive and No otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
    [RequireComponent(typeof(Button))]
    public class UIMessageBoxButton : SMonoBehaviour
    {
        public bool positive;
        public UIMessageBoxStatus Result
        {
            get
            {
                if (positive) return UIMessageBoxStatus.Yes;
                else return UIMessageBoxStatus.No;
            }
        }
    }
}
