using LitJson;
using System.Threading.Tasks;

namespace Seltevel {

    /// <summary>
    /// Offers sign-up options. Three handlers go to the agreement page through GoPage with a
    /// relative path. The remaining one opens the NPC message page, passing two message keys as a
    /// JSON array in the query string.
    /// </summary>
    public class Pages_Auth_SignUp : BasePage
    {
        const string TAG = "Pages_Auth_SignUp";


        protected override Task OnReady()
        {
            return base.OnReady();
        }

        #region Callbacks
        public async Task UseKakaoAPI()
        {
            await this.GoPage("Auth/SignUp/Agreement", EPageNavigationFlags.LockCanvas);
        }

        public async Task UseNaverAPI()
        {
            string[] messages = { "FIRST_GREETING1_HI1_BOX1", "FIRST_GREETING1_HI1_BOX2" };

            // The query value is the JSON text. For example, the two keys become
            // ["FIRST_GREETING1_HI1_BOX1","FIRST_GREETING1_HI1_BOX2"] after messages=.
            await UIManager.main.navigator.Go("/Pages/NPC/Message?messages=" + JsonMapper.ToJson(messages, false), EPageNavigationFlags.LockCanvas);
        }

        public async Task UseAppleAPI()
        {
            await this.GoPage("Auth/SignUp/Agreement", EPageNavigationFlags.LockCanvas);
        }

        public async Task UseGoogleAPI()
        {
            await this.GoPage("Auth/SignUp/Agreement", EPageNavigationFlags.LockCanvas);
        }
        #endregion
    }
}
