// Stand-in for the Beautify asset's post-effect component (a third-party Asset Store asset, not in the repo): the settings scripts set are kept; no image effect runs.
using UnityEngine;

namespace BeautifyEffect
{
    [RequireComponent(typeof(Camera))]
    public class Beautify : MonoBehaviour
    {
        public Transform depthOfFieldTargetFocus;
    }
}
