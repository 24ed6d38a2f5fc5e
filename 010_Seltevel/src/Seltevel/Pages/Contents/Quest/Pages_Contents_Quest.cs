/*
 * Quest page whose OnReady wires the back button to the navigator and a test button that logs
 * userId.
 */
using System.Threading.Tasks;
using UnityEngine;
using ElementManagement;
using LitJson;
using MINEZA;
using MINEZA.Utils;

namespace Seltevel
{
    /// <summary>
    /// 내부 컨텐츠 화면의 퀘스트 처리
    /// </summary>
    public class Pages_Contents_Quest : BasePage
    {
        private const string TAG = nameof(Pages_Contents_Quest);
        private string userId = "";
        private string userPassword = "";

        protected override Task OnReady()
        {
            Select("#backBtn").SetOnClick(async () => await UIManager.main.navigator.Back());

            Select("#test").SetOnClick(() =>
            {
                SLog.Debug(userId);
            });
            return base.OnReady();
        }
    }
}
