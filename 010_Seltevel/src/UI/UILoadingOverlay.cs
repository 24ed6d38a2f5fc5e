using UnityEngine;

namespace Seltevel
{
    /// <summary>A screen-wide blocker shown while a page's transition plays, so that nothing is tapped mid-way.</summary>
    public class UILoadingOverlay : SingletonBehaviour<UILoadingOverlay>, ISingletonFindOpt
    {
        public GameObject blocker;

        bool isPlayingTransition;

        public bool IsPlayingTransition
        {
            get => isPlayingTransition;
            set
            {
                isPlayingTransition = value;
                if (blocker != null) blocker.SetActive(value);
            }
        }
    }
}
