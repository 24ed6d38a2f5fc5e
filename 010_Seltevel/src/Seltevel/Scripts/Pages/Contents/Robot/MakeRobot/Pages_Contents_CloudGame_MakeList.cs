/*
 * Game list page with a theme tab and a popup. OnReady hides the popup and selects the first tab,
 * ActivePopup shows or hides the popup from a string flag, and MakeGame opens the mini-game make
 * page with the canvas locked.
 */
using ElementManagement;
using AlvoVel;
using System.Threading.Tasks;
using UnityEngine;

namespace Seltevel
{
    public class Pages_Contents_CloudGame_MakeList : BasePage
    {
        private const string TAG = nameof(Pages_Contents_CloudGame_MakeList);

        RadioGroup themeTab;

        Element popup;

        protected override Task OnReady()
        {
            themeTab = Body.Select("#themeTab").GetComponent<RadioGroup>();
            popup = Body.SelectFirst("#popup");

            popup.SetActive(false);
            themeTab.SelectedIndex = 0;

            return base.OnReady();
        }

        public void ActivePopup(string value)
        {
            // The flag arrives as text and is converted with ToBool before it toggles the popup.
            var _value = value.ToBool();
            popup.SetActive(_value);
        }

        public async Task MakeGame()
        {
            await this.GoPage("Contents/MiniGame/Make", EPageNavigationFlags.LockCanvas);
        }
    }
}
