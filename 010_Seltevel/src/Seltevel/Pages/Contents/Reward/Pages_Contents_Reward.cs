/*
 * Reward page with no behaviour of its own; OnReady only awaits the base page's ready step.
 */
using System.Threading.Tasks;
using MINEZA.Utils;
using UnityEngine;
using UnityEngine.UI;
using ElementManagement;
using MINEZA;

namespace Seltevel
{
    public class Pages_Contents_Reward : BasePage
    {
        private const string TAG = nameof(Pages_Contents_Reward);

        protected override async Task OnReady()
        {
            await base.OnReady();
        }
    }
}
