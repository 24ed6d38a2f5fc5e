/*
 * Video search page: the search button reads the keyword text and calls Search, which does
 * nothing. The voice button starts a coroutine that shows voiceInputObject after one second.
 */
using System.Collections;
using System.Threading.Tasks;
using ElementManagement;
using UnityEngine;
using Element = ElementManagement.Element;

namespace Seltevel
{
    /// <summary>
    /// 가상 교육의 비디오 선택 화면 처리
    /// </summary>
    public class Pages_Contents_Video_Search : BasePage
    {
        private const string TAG = nameof(Pages_Contents_Video_Search);
        
        [SerializeField]
        private GameObject voiceInputObject;
        
        protected override Task OnReady()
        {
            Context.Select("#search").SetOnClick(() =>
            {
                var keyword = Select("#keyword").GetAttributeOrNull("text");
                
                Search();
            });
            
            Context.Select("#voiceSearch").SetOnClick(async () =>
            {
                StartCoroutine(VoiceInput());
            });
            
            return base.OnReady();
        }

        public void Search()
        {
            // 검색은 아직 구현되지 않음.
        }

        IEnumerator VoiceInput()
        {
            // WaitForSeconds uses scaled time, so the one-second delay stretches or stops with
            // Time.timeScale.
            yield return new WaitForSeconds(1);
            voiceInputObject.SetActive(true);
        }

        /// <summary>
        /// Reads the "#target" field's text each time the input changes.
        /// </summary>
        public void OnChangedInputField()
        {
            var keyword = Select("#target").GetAttributeOrNull("text");
        }
    }
}
