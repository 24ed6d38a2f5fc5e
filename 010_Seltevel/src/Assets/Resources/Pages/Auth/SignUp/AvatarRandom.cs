/*
 * Runs an intro popup for random avatar creation, then lets the user randomize the avatar by
 * shaking the device. OnReady waits for InitItemManager, caches elements, shows the first popup
 * item and records a baseline acceleration. ToNextPopup advances selectedIndex: step 1 moves the
 * shake animation to its stage, places the character and enables shake detection; step 2 moves the
 * customize button into the last popup item; a tap on the last item restores the button and closes
 * the popup. Update compares live acceleration against a smoothed baseline and calls RandomAvatar,
 * with a three-second cooldown. Customize and Next navigate on, forwarding rawData when
 * authenticated.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using ElementManagement;
using LitJson;
using MINEZA;
using AlvoVel;
using UnityEngine;
using UnityEngine.UI;

#region Element

using UnityEngine.Assertions;

#endregion

namespace Seltevel
{
    public class Pages_Auth_SignUp_AvatarRandom : BasePage
    {

        private const string TAG = nameof(Pages_Auth_SignUp_AvatarRandom);

        Transform model;

        Transform btnParent;
        Transform modelStage;
        Transform shakeStage;
        
        Element popup;
        PList<Element> popupItems;
        Element customBtn;
        Element headerTxt;
        Element shakeAnim;
        Element tutoringFinger;
        Element temp;
        
        /// <summary>
        /// Filled from the "rawData" parameter in OnReady; may be null, in which case an empty
        /// string is forwarded.
        /// </summary>
        string rawData;
        
        /// <summary>
        /// Index of the popup step currently shown; starts at 0.
        /// </summary>
        int selectedIndex = 0;

        bool isModelLoaded = false;
        bool isPopupEnd = false;
        /// <summary>
        /// Smoothed accelerometer baseline that Update pulls toward the live reading each frame.
        /// </summary>
        Vector3 start;
        /// <summary>
        /// False until popup step 1, and cleared during each shake cooldown.
        /// </summary>
        private bool canShake; 

        protected override void OnEnable()
        {
            base.OnEnable();
            // Only re-places the character when it was placed before, i.e. when the page is shown
            // again; the first placement comes from ToNextPopup.
            if (isModelLoaded)
                LoadCharacter();
        }

        protected override async Task OnReady()
        {
            while (!InitItemManager.main.Inited)
                await Task.Yield();
            
            if (isModelLoaded)
                LoadCharacter();

            modelStage = Context.SelectFirst<Element>("#modelStage").transform;
            shakeStage = Context.SelectFirst<Element>("#shakeStage").transform;
            
            popup = Context.SelectFirst<Element>("#popup");
            popupItems = Context.Select<Element>("#popup .popupItem");
            customBtn = Context.SelectFirst<Element>("#customBtn");
            shakeAnim = Context.SelectFirst<Element>("#shakeAnim");
            tutoringFinger = Context.SelectFirst<Element>("#tutoringFinger");
            headerTxt = Context.SelectFirst<Element>("#header");
            
            headerTxt.SetActive(false);
            // TryGetValue also stores the value in the rawData field used later by navigation.
            if (Parameters.TryGetValue("rawData", out rawData))
            {
                headerTxt.GetComponent<Text>().text = "아이가 원하는 캐릭터를 만들 수 있게 도와주세요!";
            }
            
            // Shows the popup item at selectedIndex, which is 0 on first ready.
            popupItems.SetGameObjectActive(this.selectedIndex, true);
            shakeAnim.AddClassName("shake");
            tutoringFinger.SetActive(false);
            // Seeds the baseline so the first frames do not register as a shake.
            start = Input.acceleration;

            await base.OnReady();
        }
        
        private void OnDisable()
        {
            InitItemManager.main.UnlocateCharacter(InitItemManager.main.gameObject.transform);
        }
        
        private async void Update()
        {
            if(canShake){
                Vector3 end = Input.acceleration;
                // Lerp by deltaTime moves the baseline a small fraction of the gap per frame,
                // about 1/60 at 60 fps, so slow tilts are absorbed while a sudden jerk leaves a
                // large difference.
                start = Vector3.Lerp(start, end, Time.deltaTime);
                // Squared magnitude avoids a square root; a threshold of 10 means a difference of
                // about 3.16 in acceleration units.
                if((end - start).sqrMagnitude >= 10f)
                {
                    // Cleared before the await so later frames cannot start another randomization;
                    // Invoke finds MakeShakePossible by name after 3 s, so renaming that method
                    // breaks the cooldown.
                    canShake = false;
                    Invoke("MakeShakePossible", 3.0f);
                    await Shake();
                }
            }
        }

        private void MakeShakePossible(){
            canShake = true;
        }

        public void ToNextPopup()
        {
            if (isPopupEnd)
                return;

            // Count - 1 is the last step; e.g. with 3 items, taps move to 1 and 2, and the next
            // tap closes the popup.
            if (this.selectedIndex < popupItems.Count - 1)
            {
                this.selectedIndex++;
                popupItems.SetGameObjectActive(this.selectedIndex, true);

                switch (this.selectedIndex)
                {
                    case 1:
                        shakeAnim.RemoveClassName("shake");
                        shakeAnim.transform.SetParent(shakeStage,false);
                        LoadCharacter ();
                        
                        canShake = true;
                        break;
                    case 2:
                        popup.transform.localPosition = new Vector3(0, 0, -1000); // 상자 이미지가 안보인 상태에서 클릭방지
                        customBtn.GetComponent<Button>().enabled = false; // 상자 이미지가 안보인 상태에서 클릭방지
                        // The original parent is saved so the final step can put the button back.
                        btnParent = customBtn.transform.parent;

                        // worldPositionStays keeps its on-screen position, and first sibling draws
                        // it behind the item's other children.
                        customBtn.transform.SetParent(popupItems.GetLast().transform, true);
                        customBtn.transform.SetAsFirstSibling();
                        break;
                }
            }
            else
            {
                headerTxt.SetActive(true);
                customBtn.transform.SetParent(btnParent, true);
                customBtn.GetComponent<Button>().enabled = true;
                shakeAnim.AddClassName("shake");
                if (isModelLoaded)
                    model = modelStage.GetChildren().First();

                popup.SetActive(false);
                isPopupEnd = true;
            }

            // The hint finger is hidden after every tap.
            tutoringFinger.SetActive(false);
        }

        private async void LoadCharacter ()
        {
            try
            {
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

        public async Task Shake()
        {
            // Ignored while the manager is not ready or still busy, so rapid shakes do not
            // overlap.
            if (!InitItemManager.main.Inited)
                return;

            if (InitItemManager.main.IsProcessing)
                return;

            await InitItemManager.main.RandomAvatar(true);
        }

        public async Task OnClickCustomize()
        {
            if (RApp.DefaultInstance.IsAuthenticated)
            {
                await UIManager.main.navigator.Go(
                    $"/Pages/Auth/SignUp/AvatarSelect?rawData={System.Uri.EscapeDataString(rawData ?? "")}", 
                    EPageNavigationFlags.LockCanvas);
            }
            else
            {
                await UIManager.main.navigator.Go("/Pages/Auth/SignUp/AvatarSelect", EPageNavigationFlags.LockCanvas);
            }
        }

        public async void Next()
        {
            if (RApp.DefaultInstance.IsAuthenticated)
            {
                await UIManager.main.navigator.Go(
                    $"/Pages/Auth/SignUp/AvatarCheck?rawData={System.Uri.EscapeDataString(rawData ?? "")}", 
                    EPageNavigationFlags.LockCanvas);
            }
            else
            {
                await UIManager.main.navigator.Go("/Pages/Auth/SignUp/AvatarCheck", EPageNavigationFlags.LockCanvas);
            }
        }

        /// <summary>
        /// Every 4 seconds, shows the hint finger if selectedIndex did not change during the wait;
        /// the loop ends once the popup has finished.
        /// </summary>
        private IEnumerator ActivateTutoringFinger()
        {
            const float AWAIT_TIME = 4;
            do
            {
                int selectedIndex = this.selectedIndex;

                yield return new WaitForSeconds(AWAIT_TIME);

                if (this.selectedIndex == selectedIndex)
                {
                    tutoringFinger.SetActive(true);
                }

            } while (!isPopupEnd);
        }
    }
}
