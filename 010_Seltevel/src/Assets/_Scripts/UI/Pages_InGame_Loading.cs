/*
 * Keeps the loading page up until stage loading and error-dialog loading are done, then goes to
 * the root page and opens the queued follow-up pages in order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using AlvoVel;
using LoadingProcess;
using System.Threading.Tasks;

namespace Seltevel
{
    public class Pages_InGame_Loading : BasePage
    {
        private const string TAG = "Pages_InGame_Loading";
        /// <summary>
        /// Static and shared across instances; AddAfterLoadPage locks it, and CheckLoading reads it
        /// through a locked enumeration.
        /// </summary>
        static List<string> AfterLoadPage = new List<string>();

        public static void AddAfterLoadPage(string uri)
        {
            lock( AfterLoadPage )
            {
                AfterLoadPage.Add(uri);
            }
        }

        protected override Task OnReady()
        {
            CheckLoading().ContinueLogException();

            return base.OnReady();
        }

        public async Task CheckLoading()
        {
            // Clearing first drops any pages queued before this check started.
            AfterLoadPage.Clear();
            do
            {
                // Polls every 100 ms; the delay comes before the first check.
                await Task.Delay(100);
            }
            while( StageManager.main.IsLoading || LoadingProcessSystem.IsLoading(LoadingType.ErrorDialog) );
            await UIManager.main.navigator.Go("/");

            foreach( var page in AfterLoadPage.ToListPoolLockEnumerable() )
            {
                await UIManager.main.navigator.Go(page);
            }
        }

    }
}
