/*
 * Eases an Image's fill toward Value every frame at a rate set by Speed. On enable the fill snaps
 * straight to Value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
    [RequireComponent(typeof(Image))]
    public class UISmoothProgress : SMonoBehaviour
    {
        [SerializeField] private float speed = 1.5f;
        [SerializeField] private float value;
        Image image;
        public float Value 
        { 
            get 
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
        public float Speed 
        { 
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }

        private void Awake()
        {
            image = GetComponent<Image>();
        }
        private void OnEnable()
        {
            // Snapping on enable avoids an animation from a stale fill amount when the object
            // reappears.
            image.fillAmount = Value;
        }

        private void Update()
        {
            // Each frame closes a fraction of the gap equal to deltaTime times Speed. At 60 fps
            // with speed 1.5 that fraction is 0.025. Mathf.Lerp clamps any fraction above 1, so
            // the fill then jumps to Value.
            image.fillAmount = Mathf.Lerp(image.fillAmount, Value, Time.deltaTime * Speed);
        }
    }
}
