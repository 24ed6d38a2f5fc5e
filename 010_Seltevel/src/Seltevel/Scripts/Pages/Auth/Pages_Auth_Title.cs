/*
 * Title page of the sign-up flow: each time it is enabled it turns on the shared start animation
 * object under UIManager.main, and readiness is left to the base page.
 */
using BeautifyEffect;
using MINEZA;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static MINEZA.RApp;
using Color = UnityEngine.Color;

namespace Seltevel
{
    public class Pages_Auth_Title : BasePage
    {
        private const string TAG = nameof(Pages_Auth_Title);

        protected override void OnEnable()
        {
            base.OnEnable();

            // Only switches it on when it is off; the welcome page turns the same object off once
            // its transition starts.
            if (UIManager.main.startAnimation.activeSelf == false)
                UIManager.main.startAnimation.SetActive(true);
        }

        protected override Task OnReady()
        {
            return base.OnReady();
        }
    }
}
