/*
 * Drives a sign-up consent screen with three consent flags (service, privacy, advertising) and a
 * master row, showing each as an ".agree" or ".disAgree" element. OnReady hides both terms popups
 * and resets every flag to false. Pressing next sets a commit flag and opens the terms popup for
 * the first missing required item instead of navigating. Closing a popup counts as consent to that
 * item, and during a next attempt a missing privacy consent opens its popup straight after.
 * Navigation to the info page happens only once service and privacy are both true.
 */
using System.Threading.Tasks;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;


// Element
using ElementManagement;
using System;
using System.Linq;
using UnityEngine.UI;
using LitJson;
using MINEZA;
using MINEZA.Utils;


namespace Seltevel
{
    public class Pages_Auth_SignUp_Agreement : BasePage
    {
        private const string TAG = nameof(Pages_Auth_SignUp_Agreement);
        bool isMasterAgree = false;
        bool isServiceAgree = false;
        bool isPrivacyAgree = false;
        bool isAdvertiseAgree = false;
        /// <summary>
        /// Set by OnClickNext so ExitPopup knows the popup was opened by a next attempt; cleared
        /// after one popup close, or once both required checks pass.
        /// </summary>
        bool isCommitProcess = false;
        Element servicePopup;
        Element privacyPopup;


        protected override Task OnReady()
        {
            // 팝업 모두 닫기
            servicePopup = Context.SelectFirst<Element>("#servicePopup");
            privacyPopup = Context.SelectFirst<Element>("#privacyPopup");
            servicePopup.SetActive(false);
            privacyPopup.SetActive(false);

            // Resets all three flags and shows every .disAgree marker under Body.
            AgreeAllOrNot("false");

            return base.OnReady();
        }

        // . disAgree(전체 동의, 문구는 다른 컴포넌트)
        public void AgreeAllOrNot(string value)
        {
            // The flag arrives as a string and is converted here, e.g. "false" gives b = false.
            bool b = value.ToBool();

            // 전체 동의
            Body.Select(".agree").SetActive(b);
            Body.Select(".disAgree").SetActive(!b);

            // 아이템별 동의
            isServiceAgree = b;
            isPrivacyAgree = b;
            isAdvertiseAgree = b;
        }

        public void AgreeItem(string item)
        {
            Context.SelectFirst($"#{item} .agree").SetActive(true);
            Context.SelectFirst($"#{item} .disAgree").SetActive(false);
            // Stores the flag and recomputes the master row from all three flags.
            SetItemContext(item, true);
        }

        public void DisagreeItem(string item)
        {
            Body.SelectFirst($"#{item} .disAgree").SetActive(true);
            Body.SelectFirst($"#{item} .agree").SetActive(false);
            SetItemContext(item, false);
        }

        public void OpenPopup(string str)
        {
            // Any argument other than "openService" opens the privacy popup.
            if (str.Equals("openService"))
            {
                servicePopup.SetActive(true);
            }
            else
            {
                privacyPopup.SetActive(true);
            }
        }

        public void ExitPopup(string str)
        {
            // Closing counts as consent: "exitService" marks service agreed, and any other string
            // marks privacy agreed.
            if (str.Equals("exitService"))
            {
                AgreeItem("service");
                servicePopup.SetActive(false);
            }
            else
            {
                AgreeItem("privacy");
                privacyPopup.SetActive(false);
            }

            // Chains popups: when the service popup closes during a next attempt with privacy
            // still false, the privacy popup opens immediately.
            if(isCommitProcess && !isPrivacyAgree)
            {
                OpenPopup("openPrivacy");
            }

            // Cleared so later popup closes outside a next attempt do not chain.
            isCommitProcess = false;
            
            
        }

        // 다음으로 진행(checked)
        public async void OnClickNext()
        {
            isCommitProcess = true;

            // Checks run in order, service first, and only the first missing item opens a popup.
            if (!isServiceAgree)
            {
                OpenPopup("openService");
                return;
            }

            if (!isPrivacyAgree)
            {
                OpenPopup("openPrivacy");
                return;
            }

            // Advertising consent is not required to continue.
            isCommitProcess = false;

            await UIManager.main.navigator.Go("/Pages/Auth/SignUp/Info", EPageNavigationFlags.LockCanvas);

        }

        /// <summary>
        /// Any id other than "service" or "privacy" updates the advertising flag.
        /// </summary>
        private void SetItemContext(string id, bool value)
        {
            // 아이템별 동의
            if (id.Equals("service"))
            {
                isServiceAgree = value;
            }
            else if (id.Equals("privacy"))
            {
                isPrivacyAgree = value;
            }
            else
            {
                isAdvertiseAgree = value;
            }
            

            // The master row shows agreed only when all three are true; e.g. service and privacy
            // true with advertising false leaves master on disAgree.
            if(isServiceAgree && isPrivacyAgree && isAdvertiseAgree)
            {
                Context.SelectFirst("#master .agree").SetActive(true);
                Context.SelectFirst("#master .disAgree").SetActive(false);
            }
            else
            {
                Context.SelectFirst("#master .disAgree").SetActive(true);
                Context.SelectFirst("#master .agree").SetActive(false);
            }
        }
    }
}
