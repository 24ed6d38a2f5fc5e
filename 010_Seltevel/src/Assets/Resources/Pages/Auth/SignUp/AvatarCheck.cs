/*
 * Shows the avatar built in the earlier sign-up steps on a model stage and commits it. OnLoad
 * parses an optional "rawData" query parameter into UserData and caches the page elements.
 * OnEnable places the shared character under the stage once InitItemManager has initialized, and
 * recolors the background, pattern and header when a "src" parameter is present. Next either
 * creates a sub-account from the parsed data and then its avatar, or creates the avatar for the
 * signed-in user, and navigates to the root page on success. OnDisable passes UIManager's
 * transform to UnlocateCharacter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LitJson;
using MINEZA;
using MINEZA.Utils;
using UnityEngine;
using UnityEngine.UI;

#region Element

using ElementManagement;
using UnityEngine.Assertions;

#endregion
using Debug = UnityEngine.Debug;

namespace Seltevel
{
    public class Pages_Auth_SignUp_AvatarCheck : BasePage
    {
        private const string TAG = nameof(Pages_Auth_SignUp_AvatarCheck);

        /// <summary>
        /// Used only when arriving with "src"; channels are written as 0–255 values over 255, e.g.
        /// 148/255 ≈ 0.58.
        /// </summary>
        private readonly Color backgroundColor = new Color(148f / 255, 167f / 255, 1f);
        private readonly Color patternColor = new Color(137f / 255, 158f / 255, 253f / 255);
        private readonly Color headerColor = new Color(75f / 255, 84f / 255, 201f / 255);
        
        private Element backgroundImg;
        private Element patternImg;
        private Element headerTxt;

        private Element commitBtn;
        
        private Transform modelStage;

        private UserData data;
        /// <summary>
        /// Set once LocateCharacter has run; OnEnable reads it to decide the first placement
        /// attempt.
        /// </summary>
        private bool isModelLoaded;

        protected override async void OnEnable()
        {
            base.OnEnable();
            if (!isModelLoaded)
                LoadCharacter();

            // Waits for isReady so the element fields assigned in OnLoad exist before they are
            // used below.
            while (!isReady)
                await Task.Yield();
            
            if (Parameters.ContainsKey("src"))
            {
                // Any "src" value triggers the recolor, since only the key's presence is checked.
                backgroundImg.GetComponent<Image>().color = backgroundColor;
                patternImg.GetComponent<RawImage>().color = patternColor;
                headerTxt.GetComponent<RoundOutline>().effectColor = headerColor;
                headerTxt.GetComponent<Shadow>().effectColor = headerColor;
                
            }
            // Runs again after readiness, when modelStage has been assigned by OnLoad.
            LoadCharacter();
        }

        public override Task OnLoad()
        {
            // data stays null when the parameter is missing or fails IsExists.
            if (Parameters.TryGetValue("rawData", out var rawData) && rawData.IsExists())
            {
                data = JsonMapper.ToObject<UserData>(rawData);
            }

            modelStage = Context.SelectFirst<Element>("#modelStage").transform;
            commitBtn = Context.SelectFirst<Element>("#commitBtn");

            backgroundImg = Context.SelectFirst<Element>("#background");
            patternImg = Context.SelectFirst<Element>("#pattern");
            headerTxt = Context.SelectFirst<Element>("#header");

            return base.OnLoad();
        }

        private void OnDisable()
        {
            // Passes UIManager's root transform to UnlocateCharacter whenever this page is
            // disabled.
            InitItemManager.main.UnlocateCharacter(UIManager.main.gameObject.transform);
        }

        private async void LoadCharacter ()
        {
            try
            {
                // Polls once per frame until the manager is initialized, and gives up if this
                // component has been destroyed (Unity's overloaded `!this`) or disabled in the
                // meantime.
                while (!InitItemManager.main.Inited)
                {
                    await Task.Yield();
                    if (!this || !enabled)
                        return;
                }
                
                InitItemManager.main.LocateCharacter (modelStage);
                isModelLoaded = true;
            }
            catch (Exception e)
            {
                SLog.Exception(TAG, e);
            }
        }

        #region REQUEST
        public async Task Next()
        {
            // The loading handle is disposed when the using block exits.
            using (LoadingProcess.LoadingHandle loading = LoadingProcess.LoadingProcessSystem.Take(LoadingProcess.LoadingType.Popup, this, nameof(Next)))
            {
                // Disabled while the requests run, so repeated taps cannot start a second commit.
                commitBtn.GetComponent<Button>().interactable = false;
                await UserManager.main.UpdateUsers(true);
                // With rawData present, a sub-account is created from the name, gender and
                // birthday parsed in OnLoad.
                if (Parameters.TryGetValue("rawData", out string rawData) && rawData.IsExists())
                {
                    var resSubUser = await RApp.DefaultInstance.User.SignUpSubAccountAsync(
                        true,
                        data.displayName,
                        data.isFemale ? GenderType.Female : GenderType.Male,
                        data.birthday);
                    // Success is tested by the result's boolean conversion; Result.Id is the new
                    // account's id that the avatar is created for. On failure an alert shows the
                    // status and the page stays.
                    if (resSubUser)
                    {
                        await InitItemManager.main.CreateAvatar(RApp.DefaultInstance, resSubUser.Result.Id);
                        await UIManager.main.navigator.Go("/", EPageNavigationFlags.LockCanvas);
                    }
                    else
                    {
                        UIMessageBox.Alert("계정 생성 실패", resSubUser.Status.ToString());
                    }
                }
                else
                {
                    // Without rawData the avatar goes to the current user; unauthenticated users
                    // are sent back to sign-up.
                    if (RApp.DefaultInstance.IsAuthenticated)
                    {
                        await InitItemManager.main.CreateAvatar(RApp.DefaultInstance, RApp.DefaultInstance.User.CurrentUser.Id);
                        await UIManager.main.navigator.Go("/", EPageNavigationFlags.LockCanvas);
                    }
                    else
                    {
                        // Go Login
                        await UIManager.main.navigator.Go("/Pages/Auth/SignUp", EPageNavigationFlags.LockCanvas);
                    }
                }
                commitBtn.GetComponent<Button>().interactable = true;
            }
        }
        #endregion
    }
}
