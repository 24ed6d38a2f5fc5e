/*
 * Plays a training video named by a board document. OnLoad reads the board and doc parameters,
 * fetches the document, maps its JSON into a VideoEntity and loads the clip through Addressables,
 * setting isLoad when the clip arrives. Start creates a screen-sized RenderTexture that the player
 * draws into and the RawImage shows. OnReady caches the UI elements and starts a coroutine that
 * waits for isLoad before playing. Update drives the progress bar, the time label and the reward
 * button, and it sends the viewer to the reward page once playback stops past 90 percent.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using ElementManagement;
using LoadingProcess;
using LitJson;
using AlvoVel;
using MINEZA.Utils;
using MINEZA;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using UnityEngine.Video;
using Screen = UnityEngine.Screen;

namespace Seltevel
{
    /// <summary>
    /// 가상 교육의 비디오 플레이 시스템
    /// </summary>
    public class Pages_Contents_Video_Play : BasePage
    {
        private const string TAG = nameof(Pages_Contents_Video_Play);
        private string docId = String.Empty;
        [HeaderAttribute("UI")]
        [SerializeField]
        
        //보상 받는 애니메이션 UI
        private GameObject getRewardUI;

        [HeaderAttribute("System")]
        [SerializeField]
        
        //유니티 제공 비디오 플레이어
        private VideoPlayer videoPlayer;
        
        //비디오플레이어 UI
        [SerializeField] 
        private RawImage videoImage;

        private bool isFullScreen;
        /// <summary>
        /// Reset at the start of OnLoad and set only by a successful clip load; OnStartCoroutine
        /// polls it.
        /// </summary>
        private bool isLoad;
        
        private string boardId;
        private int[] rewards;
        private string thumbnailPath1 = string.Empty;
        private string thumbnailPath2 = string.Empty;
        
        private Coroutine onStartCoroutine;

        //비디오 재생중 UI
        private Element onPlayUI;
        private Element rewardButton;
        private Element exitPopup;

        private Element playImage;
        private Element pauseImage;
        
        private Image progress;
        private Element playTime;
        private Element title;
        
        private VideoEntity video;

        private RenderTexture rt;

        /// <summary>
        /// One-shot guard so the reward page is opened at most once per page instance.
        /// </summary>
        private bool giveReward;

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void Start()
        {
            base.Start();
            // The texture is created once at the screen size current when Start runs, with no
            // depth buffer, and the player and RawImage share it.
            rt = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
            videoPlayer.targetTexture = rt;
            videoImage.texture = rt;
        }

        private void OnDestroy()
        {
            // rt is null if Start never ran, and then there is nothing to release.
            if (rt)
            {
                Destroy(rt);
            }
        }

        public override async Task OnLoad()
        {
            isLoad = false;
            // Both values are URL-unescaped, so "%2F" in a parameter becomes "/".
            boardId = System.Uri.UnescapeDataString(Parameters.Get("board", ""));
            docId = System.Uri.UnescapeDataString(Parameters.Get("doc"));
            isFullScreen = Parameters.Get("isFullScreen", "false").ToBool();
         
            // The loading handle is disposed on the error path or in the clip callback rather than
            // at the end of OnLoad, so the indicator stays up until the clip load finishes.
            var loading = LoadingProcessSystem.Take(LoadingType.Html, this, nameof(OnLoad), Uri.OriginalUriString);
            var response = await RApp.DefaultInstance.Document.GetDocument(boardId, docId);
            if (!response)
            {
                UIMessageBox.Alert("Error", response.Message);
                ForceBack();
                
                loading?.Dispose();
                return;
            }
            
            // The document's Content JSON fills path, cat and label, and the document itself is
            // attached for its Subject.
            video = JsonMapper.ToObject<VideoEntity>(response.Result.Content);
            video.document = response.Result;
            

            // The completion callback can run after OnLoad has returned; OnLoad does not wait for
            // the clip.
            Addressables.LoadAssetAsync<VideoClip>(video.path).Completed += (handler =>
            {
                try
                {
                    // A failed status or any exception counts as failure. isLoad then stays false,
                    // so the start coroutine keeps polling and playback does not begin.
                    if (handler.Status == AsyncOperationStatus.Failed || handler.OperationException != null)
                    {
                        if (handler.OperationException != null)
                        {
                            Debug.LogException(handler.OperationException);
                        }
                        else
                        {
                            Debug.LogError($"Video load unkown exception: {docId}");
                        }
                        
                        return;
                    }

                    videoPlayer.clip = handler.Result;
                    isLoad = true;
                }
                finally
                {
                    // The finally block disposes the loading handle on both the failure and the
                    // success path.
                    loading?.Dispose();
                }
            });
                
            await base.OnLoad();
        }

        protected override Task OnReady()
        {
            ContextBehaviour.IncludeAllElements();
            
            onPlayUI = Body.SelectFirst<Element>("#playUI");
            
            playImage = Body.SelectFirst<Element>("#playButton");
            pauseImage = Body.SelectFirst<Element>("#pauseButton");
            
            exitPopup = Body.SelectFirst<Element>("#exitPopup");
            
            rewardButton = Body.SelectFirst<Element>("#rewardButton");
            progress = Body.SelectFirst<Element>("#progress").GetComponent<Image>();
            playTime = Body.SelectFirst<Element>("#playTime");
            title = Body.SelectFirst<Element>("#title");

            
            title.SetAttribute("text", video.document.Subject);
            
            RestartCoroutine(ref onStartCoroutine, OnStartCoroutine());
            
            // The exit popup and play icon start hidden, and the reward button stays hidden until
            // Update sees playback running.
            exitPopup.SetActive(false);
            playImage.SetActive(false);
            
            Body.SelectFirst<Element>("#rewardButton").SetActive(false);
            
            return base.OnReady();
        }

        private IEnumerator OnStartCoroutine()
        {
            while (!isLoad)
            {
                // Polls every 0.1 seconds until the clip callback sets isLoad.
                yield return Waits.Wait(0.1f);
            }

            videoPlayer.Play();
            // The play overlay stays visible for half a second after playback starts, then hides.
            yield return Waits.Wait(0.5f);
            onPlayUI.SetActive(false);
        }

        private void Update()
        {
            if (videoPlayer.isPlaying)
            {
                // Playback fraction: at 45 s of a 60 s clip the value is 0.75, and the bar's right
                // anchor moves to 75 percent of its parent's width.
                var value = (float)(videoPlayer.time / videoPlayer.length);

                if (progress.transform is RectTransform rt)
                {
                    rt.anchorMax = rt.anchorMax.SetX(value);
                }
                
                // Time is truncated to whole seconds, so 75.6 s shows as "0:01:15" in the "g"
                // format.
                playTime.SetAttribute("text", new TimeSpan((long)videoPlayer.time * TimeSpan.TicksPerSecond).ToString("g"));
                
                if (!rewardButton.gameObject.activeSelf)
                {
                    rewardButton.SetActive(true);
                }
            }
            else
            {
                // Runs whenever the player is stopped or paused; pausing at 55 s of 60 s gives
                // about 0.92, which is enough to trigger the reward.
                if (videoPlayer.time / videoPlayer.length > 0.9f)
                {
                    // Not awaited; the giveReward flag stops repeat calls from later frames.
                    ReceiveReward();
                }
            }
        }

        public void PlayVideo()
        {
        }

        public async Task ReceiveReward()
        {
            // The flag is set before the await, so frames that run during navigation return early.
            if (giveReward) return;
            giveReward = true;

            await GoPage("Contents/RewardGet", EPageNavigationFlags.LockCanvas);
        }

        public void SwapPlayStatus()
        {
            // Icons are set from the state before toggling: a playing video shows the play icon,
            // then pauses.
            playImage.SetActive(videoPlayer.isPlaying);
            pauseImage.SetActive(!videoPlayer.isPlaying);
            
            if (videoPlayer.isPlaying)
            {
                videoPlayer.Pause();
            }
            else
            {
                videoPlayer.Play();
            }
        }
        
        public void OnClickBackground()
        {
            // Toggles the overlay and sets the icons from the current state, which is the reverse
            // of SwapPlayStatus because nothing is toggled here.
            onPlayUI.SetActive(!onPlayUI.gameObject.activeSelf);
            playImage.SetActive(!videoPlayer.isPlaying);
            pauseImage.SetActive(videoPlayer.isPlaying);
        }

        public void ToggleExitPopup(string value)
        {
            // The text is parsed with ToBool, so "true" shows the popup and "false" hides it.
            var active = value.ToBool();
            
            exitPopup.SetActive(active);
        }

        public void SwapScreenMode()
        {
        }
    }
}
