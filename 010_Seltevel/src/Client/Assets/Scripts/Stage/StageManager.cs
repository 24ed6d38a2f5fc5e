/*
 * Drives the client's session: when the active user changes, it fetches join info, opens a
 * ClientConnection, and clears the active user if the join or the connection fails or stops. It
 * also forwards every page change to the server as an "@UI" action. BeginLoading runs a coroutine
 * that freezes a snapshot of the stage camera behind a fader. The snapshot stays until EndLoading
 * is called and connecting progress reaches 1.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using LoadingProcess;
using Seltevel;
using Seltevel.NetPack;
using MINEZA;
using static MINEZA.RGameController;
using MINEZA.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
    public class StageManager : SingletonBehaviour<StageManager>, ISingletonFindOpt
    {
        const string TAG = "StageManager";

        /// <summary>
        /// Static copy of unitFactor, set in Awake, so other code can read the scale without
        /// holding the instance.
        /// </summary>
        public static float UnitFactor;

        public float unitFactor = 0.1f;

        public string editorJoinRoomTestId;
        public Animator stageFader;
        public RawImage stageCamImage;

        private AppUser user;
        private ClientConnection conn;

        private Coroutine mapLoading;
        private bool mapLoadingComplete;

        /// <summary>
        /// True before any connection exists, and also while the room loads or the loading
        /// coroutine still holds its handle.
        /// </summary>
        public bool IsLoading => conn == null || conn.IsRoomLoading || mapLoading != null;
        public float LoadingProgress => conn == null ? 0 : (conn.RoomLoadingProgress);

        public ClientConnection Connection { get => conn; set => conn = value; }

        protected override void Awake()
        {
            base.Awake();

            UnitFactor = unitFactor;

            // The fader stays hidden until LoadingProcess turns it on.
            this.stageFader.gameObject.SetActive(false);
        }
        private void Start()
        {
            // These subscriptions need the UserManager and UIManager singletons to exist by Start;
            // OnDestroy removes only the user handler.
            UserManager.main.onChangedActiveUser += OnChangedActiveUser;

            UIManager.main.navigator.OnChangedCurrentPage += OnChangedCurrentPage;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (UserManager.main)
            {
                UserManager.main.onChangedActiveUser -= OnChangedActiveUser;
            }
        }

        /// <summary>
        /// A non-null user starts JoinRoom without awaiting it; a null user sends the navigator
        /// back to the root page as the top page.
        /// </summary>
        void OnChangedActiveUser(UserManager manager, AppUser before, AppUser user)
        {
            this.user = user;

            if (user != null)
            {
                JoinRoom(user).ContinueLogException();
            }
            else
            {
                UIManager.main.navigator.Go("/", EPageNavigationFlags.Top).ContinueLogException();
            }
        }
        private void OnChangedCurrentPage(PageNavigator sender, BasePage before, BasePage next)
        {
            // The page URI is prefixed with "@UI" and sent through Action, which drops it while
            // there is no connection or the room is loading.
            Action("@UI" + next.Uri.RelativeUri.FixStart('/'));

        }
        /// <summary>
        /// Runs in two phases, each reported through a LoadingProcessSystem token that is disposed
        /// at the end of its using block, including on early return.
        /// </summary>
        public async Task JoinRoom(AppUser user)
        {
            MinezaResponse<ServerJoinInfo> result;

            using (LoadingProcessSystem.Take(LoadingType.GetEntry, this, nameof(JoinRoom), "GetEntry"))
            {
                result = await user.MinezaApp.Game.JoinAsync("me", editorJoinRoomTestId);

                // The test room id is used for only one attempt; later joins pass an empty id.
                editorJoinRoomTestId = "";

                // On a failed response, the active user is cleared and the server message is
                // shown, and no connection is created.
                if (!result)
                {
                    UserManager.main.ActiveUser = null;

                    UIManager.main.WarningMessage(result.Message);
                    return;
                }
            }

            using (LoadingProcessSystem.Take(LoadingType.Connecting, this, nameof(JoinRoom), "Connect"))
            {
                conn = new ClientConnection();
                conn.AccessToken = result.Result.AccessToken;
                conn.UserId = user.Id;

                // If connecting fails, conn is reset to null before the user is cleared, so
                // IsLoading and Send see no connection.
                if (!(await conn.TryConnectAsync(result.Result.ServerIp, result.Result.ServerPort)))
                {
                    UIManager.main.WarningMessage("접속 불가");
                    conn = null;
                    UserManager.main.ActiveUser = null;

                    return;
                }

                // onStop is hooked only after a successful connect.
                conn.onStop += OnStop;
            }
        }

        private void OnStop(ClientConnection conn)
        {
            // The identity check ignores stop events from a connection that has already been
            // replaced by a newer join.
            if (this.conn == conn)
            {
                this.conn = null;
                AlvoVel.CoroutineHelper.Run(() => UserManager.main.ActiveUser = null).ContinueLogException(); // onStop comes on the connection's threads
            }
        }

        [Button]
        public void JoinTest()
        {
            // Drops the current connection, then rejoins with the cached user.
            if (conn != null)
            {
                conn.Disconnect();
            }
            JoinRoom(user).ContinueLogException();
        }
        [Button]
        public void Disconnect()
        {
            if (conn != null)
            {
                conn.Disconnect();

                // Also destroys all spawned items locally.
                ItemManager.main.DestroyAllItems();
            }
            else
            {
                OnStop(conn);
            }
        }

        public void Send(SWriter packet)
        {
            // Packets are dropped silently when there is no connection.
            if (conn != null)
            {
                conn.Send(packet);
            }
        }

        public void BeginLoading()
        {
            // The coroutine handle is kept in mapLoading, so IsLoading stays true until the
            // coroutine clears it at the end.
            this.RestartCoroutine(ref this.mapLoading, LoadingProcess());
        }
        IEnumerator LoadingProcess()
        {
            // Sequence: snapshot the stage, show the loading UI, wait for EndLoading and
            // connecting, move the camera, then wait for the fader to leave its state before
            // cleaning up.
            using var loading = LoadingProcessSystem.Take(LoadingType.Loading, this, nameof(LoadingProcess));

            mapLoadingComplete = false;

            stageFader.SetBool("Complete", false);
            stageFader.gameObject.SetActive(true);
            // Rebind plus Update(0) resets the Animator to its entry state at once, so the fader
            // starts from the beginning with Complete false.
            stageFader.Rebind();
            stageFader.Update(0);

            // 캡쳐
            var tex = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);

            // Clearing to black first means any part the camera leaves undrawn shows black, not
            // stale texture data.
            Graphics.Blit(Texture2D.blackTexture, tex);

            // The camera renders once into the temporary texture and then gets its old target
            // back, giving a frozen frame shown on stageCamImage.
            var cam = StageCamera.main.cam;
            var old = cam.targetTexture;
            cam.targetTexture = tex;
            cam.Render();
            cam.targetTexture = old;

            stageCamImage.texture = tex;
            stageCamImage.color = Color.white;

            // 로딩 페이지 개시

            UIManager.main.BeginLoading();
            yield return Waits.Wait(0.5f);

            // This state is captured after half a second; the close wait below loops until the
            // Animator leaves it.
            var el = stageFader.GetCurrentAnimatorStateInfo(0);

            // EndLoading sets this flag; the flag is reset at the start, so an EndLoading call
            // made before BeginLoading does not count.
            while (!mapLoadingComplete)
            {
                yield return null;
            }

            // Polled every 0.1 seconds until the Connecting loading progress reaches 1.
            while(LoadingProcessSystem.GetProgress(LoadingType.Connecting) < 1.0f)
            {
                yield return Waits.Wait(0.1f);
            }

            StageCamera.main.MoveToAwesomePose();


            yield return Waits.Wait(0.5f);

            stageFader.SetBool("Complete", true);

            // wait for close
            while (stageFader.GetCurrentAnimatorStateInfo(0).shortNameHash == el.shortNameHash)
            {
                yield return null;
            }
            stageCamImage.texture = null;
            stageCamImage.color = Color.clear;

            // The texture is released only after the image no longer references it.
            RenderTexture.ReleaseTemporary(tex);

            UIManager.main.EndLoading();

            // Clearing the handle lets IsLoading turn false once the connection has finished room
            // loading.
            mapLoading = null;
        }

        public void EndLoading()
        {
            // Releases the first wait loop in LoadingProcess.
            mapLoadingComplete = true;
        }

        public void Action(string uri, string argument = null)
        {
            // Sent with the Default request type; dropped with no connection or while the room is
            // loading.
            if (conn != null && !conn.IsRoomLoading)
            {
                conn.Send(C_ActionPacket.Take((byte)EActionRequestType.Default, uri, argument));
            }
        }
    }
}
