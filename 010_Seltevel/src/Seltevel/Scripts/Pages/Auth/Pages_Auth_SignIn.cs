/*
 * Drives the sign-in page. OnLoad caches the sign-in button and fills the id field from saved
 * preferences. SignIn disables the button, reads id and password from the page elements, and saves
 * the id. It then calls the user sign-in service; on success it refreshes app data and goes to the
 * root page, which clears history, and on failure it shows the returned status. The other handlers
 * show a not-available message or open the password-recovery page in the browser.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Seltevel {
    public class Pages_Auth_SignIn : BasePage
    {
        const string TAG = "Pages_Auth_SignIn";

        ElementManagement.Element signInBtn;

        public override Task OnLoad()
        {
            // Cached here because SignIn toggles this button's interactable state.
            signInBtn = this.Context.SelectFirst<ElementManagement.Element>("#signInBtn");

            string id;
            if (this.TryGetPrefsString("id", out id))
            {
                this.SetElementAttribute("#id", "text", id);
            }

            return this.OnReady();
        }

        public override async Task OnTransitionStart()
        {
            await base.OnTransitionStart();

            // Hides the start animation only once this page's transition has begun.
            UIManager.main.startAnimation.SetActive(false);
        }

        public async Task SignIn()
        {
            this.signInBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
            // The button is disabled before this call, so a second click cannot start another
            // sign-in while the service call is pending.
            await RwTask.FixMainThread();

            var id = this.GetElementAttribute("#id", "text");
            var pw = this.GetElementAttribute("#pw", "text");

            var elem = this.Context.SelectFirst<ElementManagement.Element>("#id");

            // The id is saved before the attempt, so a failed attempt still prefills it next time.
            this.SetPrefsString("id", id);

            using (var loading = LoadingProcess.LoadingProcessSystem.Take(LoadingProcess.LoadingType.Open, this, "SignIn", id))
            {
                var rtn = await MINEZA.RApp.DefaultInstance.User.SignInAsync(id, pw);
                if (rtn)
                {
                    await MINEZA.RApp.DefaultInstance.UpdateAll();
                    // The root URI clears history, so this page is destroyed on success.
                    await UIManager.main.navigator.Go("/", EPageNavigationFlags.LockCanvas);
                }
                else
                {
                    // The result is tested as a boolean above and here supplies a Status for the
                    // message.
                    UIMessageBox.Alert("FailReason", rtn.Status.ToString());
                }

                this.signInBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
            }   // using loading
        }

        public void OnClickFindId()
        {
            // Shows a fixed message box with a single confirm button and no action.
            UIMessageBox.Show("ID 찾기", "현재 기능이 준비되어있지 않습니다.", null, "확인", null);
        }

        public void OnClickLoginAPI(string apiName)
        {
            // The same fixed notice, with apiName put into the title.
            UIMessageBox.Show(apiName + " API 로그인", "현재 기능이 준비되어있지 않습니다.", null, "확인", null);
        }

        public void OnClickFindPW()
        {
            Application.OpenURL("https://203.0.113.10:22601/Identity/Account/ForgotPassword");
        }
    }
}
