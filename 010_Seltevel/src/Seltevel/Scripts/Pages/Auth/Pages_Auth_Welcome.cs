/*
 * Welcome carousel that steps through parallel header, body and footer element lists by one shared
 * index. OnReady resets the index to 0, writes the empty userID and userPW into the two fields,
 * gathers the three groups and passes slot 0 to each group's SetGameObjectActive. Next and Return
 * move the index and refresh all three groups the same way. Stepping past the last body item
 * navigates to the random avatar sign-up page instead. Starting the page transition hides the
 * start animation that the title page turned on.
 */
using ElementManagement;
using AlvoVel;
using System.Threading.Tasks;
using UnityEngine;

namespace Seltevel
{
    public class Pages_Auth_Welcome : BasePage
    {
        private const string TAG = nameof(Pages_Auth_Welcome);


        private string userID = "";
        private string userPW = "";

        public int selectIndex = 0;
        private PList<Element> headerGroup;
        private PList<Element> bodyGroup;
        private PList<Element> footerGroup;

        public override async Task OnTransitionStart()
        {            
            await base.OnTransitionStart();
            UIManager.main.startAnimation.SetActive(false);
        }

        protected override Task OnReady()
        {
            selectIndex = 0;

            Select("#userID").SetAttribute("text", userID);
            Select("#userPW").SetAttribute("text", userPW);

            headerGroup = Context.Select("#headerGroup shadowText");
            bodyGroup = Context.Select("#bodyGroup welcomeImage");
            footerGroup = Context.Select("#footerGroup footerImage");

            SetObjectActive(selectIndex);

            return base.OnReady();
        }

        public void SetObjectActive(int index)
        {
            headerGroup.SetGameObjectActive(index);
            bodyGroup.SetGameObjectActive(index);
            footerGroup.SetGameObjectActive(index);
        }

        public void Next()
        {
            // The bound comes from bodyGroup alone. With 3 body items, Next from index 2 navigates
            // rather than advancing, so header and footer lists are expected to have the same
            // count.
            if (selectIndex < bodyGroup.Count - 1)
            {
                selectIndex += 1;
                SetObjectActive(selectIndex);
            }
            else
            {
                UIManager.main.navigator.Go("/Pages/Auth/SignUp/AvatarRandom", EPageNavigationFlags.Top);
            }
        }

        public void Return()
        {
            // Stops at 0, so Return on the first slide does nothing.
            if (selectIndex > 0)
            {
                selectIndex -= 1;
                SetObjectActive(selectIndex);
            }
        }
    }
}
