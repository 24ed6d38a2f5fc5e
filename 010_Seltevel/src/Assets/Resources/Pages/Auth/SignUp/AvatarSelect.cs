/*
 * Avatar customization page. OnEnable places the shared character under characterModel once
 * InitItemManager has initialized, and OnDisable unlocates it. OnReady reads rawData, hides every
 * .select marker and shows the first body and header layout. Part buttons pass a numeric code that
 * is split into a color flag, a category and a selection index, and then routed to the skin color,
 * item color or item setter. CompleteSelectAvatar moves on to AvatarCheck with a "src" parameter,
 * which makes that page recolor itself.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElementManagement;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using MINEZA;
using MINEZA.Utils;
using UniRx;

namespace Seltevel
{
    public class Pages_Auth_SignUp_AvatarSelect : BasePage
    {
        private const string TAG = nameof(Pages_Auth_SignUp_AvatarSelect);

        /// <summary>
        /// Assigned in the Inspector; the character is placed under and removed from this
        /// transform.
        /// </summary>
        [SerializeField]
        private Transform characterModel;

        private UserData data;

        /// <summary>
        /// Unparsed string kept for forwarding to the next page.
        /// </summary>
        private string rawData;

        protected override void OnEnable ()
        {
            base.OnEnable ();
            
            LoadCharacter ();
        }

        private void OnDisable()
        {
            InitItemManager.main.UnlocateCharacter (characterModel);
        }

        private async void LoadCharacter()
        {
            try
            {
                while (!InitItemManager.main.Inited)
                {
                    await Task.Yield();
                    // Stops polling if the component was destroyed or disabled before
                    // initialization finished.
                    if (!this || !enabled)
                        return;
                }
                InitItemManager.main.LocateCharacter(characterModel);
            }
            catch (Exception e)
            {
                SLog.Exception(TAG, e);
            }
        }

        protected override Task OnReady ()
        {
            // The field stays null when the parameter is absent; navigation then forwards an empty
            // string.
            Parameters.TryGetValue ("rawData", out rawData);

            // 초기화
            Body.Select<Element>(".select").SetGameObjectActive(false);

            // 초기 상태 세팅
            this.SelectRadioItem(0);
            return base.OnReady ();
        }
        
        public override Task OnLoad()
        {
            // The local rawData shadows the field; only the parsed copy is stored here.
            if (Parameters.TryGetValue("rawData", out var rawData) && rawData.IsExists())
            {
                data = JsonMapper.ToObject<UserData>(rawData);
            }

            return base.OnLoad();
        }

        #region Button

        public async Task RandomAvatar()
        {
            // Skipped when the manager is not initialized or still busy; otherwise a loading
            // handle is held for the randomization.
            if (!InitItemManager.main.Inited)
                return;

            if (InitItemManager.main.IsProcessing)
                return;
            
            using (LoadingProcess.LoadingHandle loading = LoadingProcess.LoadingProcessSystem.Take(LoadingProcess.LoadingType.ObjectProcess, this, nameof(RandomAvatar)))
            {
                await InitItemManager.main.RandomAvatar(true);
            }
        }

        public async Task SelectAvatarParts(string catIdWithSelectIdx)
        {
            if (InitItemManager.main.IsProcessing)
                return;
            
            using (LoadingProcess.LoadingHandle loading = LoadingProcess.LoadingProcessSystem.Take(LoadingProcess.LoadingType.ObjectProcess, this, nameof(SelectAvatarParts)))
            {
                // The code packs three parts: thousands digit 1 means color, the hundreds digit is
                // the category, and the last two digits are the selection. E.g. "1203" gives
                // SetItemColor(2, 3), "305" gives SetItem(3, 5); with "2305", 2305/1000 is 2, so
                // isColor is false.
                int catIdWithSelectIdxNum = catIdWithSelectIdx.ToInt();
                bool isColor = catIdWithSelectIdxNum / 1000 == 1;
                int catId = (catIdWithSelectIdxNum / 100) % 10;
                int selectIdx = catIdWithSelectIdxNum % 100;
                // Category 4 always goes to SetSkinColor whatever the color flag, e.g. 412 and
                // 1412 both call SetSkinColor(4, 12).
                if(catId == 4)
                {
                    await InitItemManager.main.SetSkinColor(catId, selectIdx);
                    // Returning inside the using block still disposes the loading handle.
                    return;
                }

                if(isColor)
                {
                    await InitItemManager.main.SetItemColor(catId, selectIdx);
                }
                else
                {
                    await InitItemManager.main.SetItem(catId, selectIdx);
                }
                return;
            }
        }

        public async Task SelectAvatarParts(Element elem)
        {
            if (InitItemManager.main.IsProcessing)
                return;
            
            using (LoadingProcess.LoadingHandle loading = LoadingProcess.LoadingProcessSystem.Take(LoadingProcess.LoadingType.ObjectProcess, this, nameof(SelectAvatarParts)))
            {
                // Hides the .select markers on all elements under the tapped element's parent,
                // then marks the tapped one.
                elem.transform.parent.GetComponent<Element>().Select<Element>(".select").SetGameObjectActive(false);
                elem.SelectFirst<Element>(".select").SetActive(true);

                // Same encoding as the string overload, read from the element's first class name,
                // e.g. class "1203".
                int catIdWithSelectIdxNum = elem.GetClassName(0).ToInt(0);
                bool isColor = catIdWithSelectIdxNum / 1000 == 1;
                int catId = (catIdWithSelectIdxNum / 100) % 10;
                int selectIdx = catIdWithSelectIdxNum % 100;
                if(catId == 4)
                {
                    await InitItemManager.main.SetSkinColor(catId, selectIdx);
                    return;
                }

                if(isColor)
                {
                    await InitItemManager.main.SetItemColor(catId, selectIdx);
                }
                else
                {
                    await InitItemManager.main.SetItem(catId, selectIdx);
                }
                return;
            }
        }

        public void SelectRadioItem (int index)
        {
            this.SelectBodyLayout(index);
            this.SelectHeaderLayout(index);
        }

        public void SelectBodyLayout(int index)
        {
            // Shows the .bodyLayout at the given index.
            Context.Select<Element>(".bodyLayout").SetGameObjectActive(index, true);
        }

        public void SelectHeaderLayout (int index)
        {
            Context.Select<Element>(".headerLayout").SetGameObjectActive(index, true);
        }

        public async Task CompleteSelectAvatar()
        {
            if (RApp.DefaultInstance.IsAuthenticated)
            {
                // Authenticated users carry rawData plus src=avatarSelect; the other branch sends
                // only src=AvatarSelect. AvatarCheck tests only that "src" is present, so both
                // recolor it.
                await UIManager.main.navigator.Go(
                    $"/Pages/Auth/SignUp/AvatarCheck?rawData={System.Uri.EscapeDataString(rawData ?? "")}&src=avatarSelect", 
                    EPageNavigationFlags.LockCanvas);
            }
            else
            {
                await UIManager.main.navigator.Go("/Pages/Auth/SignUp/AvatarCheck?src=AvatarSelect", EPageNavigationFlags.LockCanvas);
            }
        }
        #endregion
    }
}
