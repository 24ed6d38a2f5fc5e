using ElementManagement;
using System.Threading.Tasks;
using LoadingProcess;
using UnityEngine;
using Cursor = ElementManagement.Cursor;

namespace Seltevel
{
    public class Pages_InGame : BasePage
    {
        private const string TAG = nameof(Pages_InGame);

        protected override Task OnReady()
        {
            return base.OnReady();
        }

        public async Task OnClickPaint()
        {
            await GoPage("Contents/Paint?path=Assets/Tests/Y_Draw_Test_MultiMat.fbx", EPageNavigationFlags.LockCanvas); 
        }

        // 준비중 팝업
        public void OnClickQuickStart()
        {
            UIMessageBox.Show("준비중입니다.", "해당 항목은 아직 준비중인 기능입니다.", null, "확인");
        }

        public void OnCLickMiniGame()
        {
            
        }
    }
}
