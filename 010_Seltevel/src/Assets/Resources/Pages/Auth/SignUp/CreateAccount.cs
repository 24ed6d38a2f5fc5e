using System.Threading.Tasks;
using LoadingProcess;
using MINEZA;
using MINEZA.Utils;

namespace Seltevel
{
    /// <summary>
    /// Makes the account that Info's data names (?userName=…&amp;password=…; the id is the e-mail) with the MINEZA SDK and
    /// goes on as that signed-in user; a refusal is shown with its reason and the page goes back to Info.
    /// </summary>
    public class Pages_Auth_SignUp_CreateAccount : BasePage
    {
        private const string TAG = nameof(Pages_Auth_SignUp_CreateAccount);

        protected override async Task OnReady()
        {
            await base.OnReady();
            var userName = GetParameter("userName", "");
            MinezaResponse response;
            using (LoadingProcessSystem.Take(LoadingType.BlockLayer, this, nameof(OnReady)))
            {
                response = await RApp.DefaultInstance.User.SignUpAsync(false, userName, GetParameter("password", ""), userName, null);
                if (response)
                {
                    await RApp.DefaultInstance.UpdateAll();
                    await UIManager.main.navigator.Go("/", EPageNavigationFlags.LockCanvas);
                    return;
                }
            }
            SLog.Warn(TAG, $"SignUp {userName}: {response.Status}");
            UIMessageBox.Alert("계정 생성 실패", response.Status.ToString());
            await Back();
        }
    }
}
