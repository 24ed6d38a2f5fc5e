/*
 * Shows modal message boxes chosen by key and returns a handle for each showing. Static helpers
 * such as Alert, Confirm and the progress variants pick a key and texts and call Show. Show
 * resolves a UIMessageBox context (main by default), optionally hides the other boxes, finds the
 * UIMessageBehaviour whose key matches and opens it. The UIMessageBoxResult handle pairs that box
 * with the Id from its Show, so callers can poll Status, yield the handle in a coroutine, await
 * it, or update progress and text while the box is open. Once the box is shown again, the old
 * handle reads No.
 */
using AlvoVel;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
    /// <summary>
    /// An IEnumerator so a coroutine can yield it: MoveNext stays true while the box waits, and a
    /// null Current makes each step last one frame.
    /// </summary>
    public struct UIMessageBoxResult : IEnumerator
    {
        int id;
        UIMessageBehaviour behaviour;
        public UIMessageBoxResult(int id, UIMessageBehaviour behaviour)
        {
            this.id = id;
            this.behaviour = behaviour;
        }
        public float Progress
        {
            get => MsgBox != null ? MsgBox.Progress : 0;
            set
            {
                if (MsgBox != null)
                    MsgBox.Progress = value;
            }
        }
        public string Message
        {
            get => MsgBox != null ? MsgBox.Message : string.Empty;
            set
            {
                if (MsgBox != null)
                    MsgBox.Message = value;
            }
        }
        /// <summary>
        /// An id of 0 means no box was found, so the status reads as closed at once and the null
        /// behaviour is never touched.
        /// </summary>
        public UIMessageBoxStatus Status => id == 0 ? UIMessageBoxStatus.No : behaviour.GetStatus(id);
        /// <summary>
        /// Gives the box only while this showing still waits, so Progress and Message writes
        /// through an old or closed handle are ignored.
        /// </summary>
        public UIMessageBehaviour MsgBox => !(id == 0 || Status != UIMessageBoxStatus.Wait) ? behaviour : null;
        public bool Hide() => id != 0 && behaviour.Hide(id);
       

        /// <summary>
        /// Exposes the id for the static GetStatus and Hide overloads that take an int.
        /// </summary>
        public static implicit operator int(UIMessageBoxResult rst)
        {
            return rst.id;
        }

        public object Current => null;

        public bool MoveNext() => Status == UIMessageBoxStatus.Wait;
        public void Reset()
        {
        }

        public async Task<UIMessageBoxStatus> WaitAsync()
        {
            // Re-checks after each Task.Yield until the status leaves Wait, then returns Yes or
            // No.
            while (MoveNext())
            {
                await Task.Yield();
            }
            return Status;
        }
    }
    public class UIMessageBox : SingletonBehaviour<UIMessageBox>
    {
        const string TAG = nameof(UIMessageBox);
        public bool isStatic = true;
        public static string DEFAULT_POSITIVE = "Ok";
        public static string DEFAULT_NEGATIVE = "No";
        public static string DEFAULT_TITLE = "Message";
        public static string DEFAULT_KEY = "def";
        public static string DEFAULT_ALERT_KEY = "def";
        public static string DEFAULT_CONFIRM_KEY = "confirm";
        public static string DEFAULT_PROGRESS_KEY = "progress";
        public static string DEFAULT_PROGRESS_CANCELLABLE_KEY = "progressCancellable";
        public static string DEFAULT_PROGRESS_BAR_KEY = "progressBar";
        public static string DEFAULT_PROGRESS_BAR_CONFIRM_KEY = "progressBarConfirm";
        public static string DEFAULT_PROGRESS_BAR_CANCELLABLE_KEY = "progressBarCancellable";
        public UIMessageBehaviour[] messages;

        bool inited;

        /// <summary>
        /// Alert fills only the positive text, while ProgressCancellable below puts its button text
        /// in the negative slot.
        /// </summary>
        public static UIMessageBoxResult Alert(string title, string message, string btn = null, bool hideAll = true, UIMessageBox context = null)
        {
            return Show(title, message, DEFAULT_ALERT_KEY, btn, null, hideAll, context);
        }
        public static UIMessageBoxResult Confirm(string title, string message, string ok = null, string no = null, bool hideAll = true, UIMessageBox context = null)
        {
            return Show(title, message, DEFAULT_CONFIRM_KEY, ok, no, hideAll, context);
        }

        public static UIMessageBoxResult Progress(string title, string message, bool hideAll = true, UIMessageBox context = null)
        {
            return Show(title, message, DEFAULT_PROGRESS_KEY, null, null, hideAll, context);
        }
        public static UIMessageBoxResult ProgressCancellable(string title, string message, string btn = null, bool hideAll = true, UIMessageBox context = null)
        {
            return Show(title, message, DEFAULT_PROGRESS_CANCELLABLE_KEY, null, btn, hideAll, context);
        }
        public static UIMessageBoxResult ProgressBar(string title, string message, float progress = 0f, bool hideAll = true, UIMessageBox context = null)
        {
            var result = Show(title, message, DEFAULT_PROGRESS_BAR_KEY, null, null, hideAll, context);
            // Written through the handle after Show has put the box in Wait; if no box was found,
            // the value is dropped.
            result.Progress = progress;
            return result;
        }
        public static UIMessageBoxResult ProgressBarCancellable(string title, string message, float progress = 0f, string btn = null, bool hideAll = true, UIMessageBox context = null)
        {
            var result = Show(title, message, DEFAULT_PROGRESS_BAR_CANCELLABLE_KEY, null, btn, hideAll, context);
            result.Progress = progress;
            return result;
        }
        public static UIMessageBoxResult ConfirmProgressBar(string title, string message, float progress = 0f, string ok = null, string no = null, bool hideAll = true, UIMessageBox context = null)
        {
            var result = Show(title, message, DEFAULT_PROGRESS_BAR_CONFIRM_KEY, ok, no, hideAll, context);
            result.Progress = progress;
            return result;
        }

        public static void ShowAndEvent(MonoBehaviour mono, string title, string message, Action<UIMessageBoxStatus> onCallback, string key = null, string ok = null, string  no= null, bool hideAll = true, UIMessageBox context = null)
        {
            var rst = Show(title, message, key, ok, no, hideAll, context);
            mono.StartCoroutine(WaitAndCallback());
            IEnumerator WaitAndCallback()
            {
                // Resumes once the status leaves Wait; for a handle with id 0 that happens
                // immediately, and the callback gets No.
                yield return rst;
                onCallback?.Invoke(rst.Status);
            }
        }

        public static UIMessageBoxResult Show(string title, string message, string key = null, string ok = null, string no = null, bool hideAll = true, UIMessageBox context = null)
        {
            if (context == null) context = main;
            // With no context and no main, or with no box for the key, the caller gets an id 0
            // handle that reads No.
            if (context == null) return new UIMessageBoxResult(0, null);

            if (key == null) key = DEFAULT_KEY;
            // Closes the other boxes first, except those with hideDenine set; a closed box that
            // was waiting then reports No.
            if (hideAll)
                HideAll();

            var box = context.FindBox(key);
            if (box != null)
            {
                box.Show(title, message, ok, no);
                return new UIMessageBoxResult(box.Id, box);
            }
            return new UIMessageBoxResult(0, null);
        }

        public static UIMessageBoxStatus GetStatus(int id, string key = "def", UIMessageBox context = null)
        {
            if (context == null) context = main;
            if (context == null) return UIMessageBoxStatus.No;

            var box = context.FindBox(key);
            if (box != null)
            {
                return box.GetStatus(id);
            }
            return UIMessageBoxStatus.No;
        }

        public static bool Hide(int id, string key = "def", UIMessageBox context = null)
        {
            if (context == null) context = main;
            if (context == null) return false;

            var box = context.FindBox(key);
            if (box != null)
            {
                // Hides only while the given id is the box's current showing and it still waits,
                // whereas Hide(string) below closes the box in any state.
                if (box.GetStatus(id) == UIMessageBoxStatus.Wait)
                {
                    box.Hide();
                    return true;
                }
            }
            return false;
        }
        public static bool Hide(string key, UIMessageBox context = null)
        {
            if (context == null) context = main;
            if (context == null) return false;

            var box = context.FindBox(key);
            if (box != null)
            {
                box.Hide();
                return true;
            }
            return false;
        }
        public static void HideAll(UIMessageBox context = null)
        {
            if (context == null) context = main;
            if (context == null) return;

            foreach (var msg in context.messages)
            {
                if (!msg.hideDenine)
                    msg.Hide();
            }
        }

        protected override void Awake()
        {
            // Only a static instance runs the base Awake; Init runs either way.
            if (isStatic)
            {
                base.Awake();
            }

            Init();
        }
        void OnDisable()
        {
        }

        void Init()
        {
            if (inited) return;

            inited = true;
            for (int i = 0; i < messages.Length; i++)
            {
                // Every box starts inactive and runs its own Init, so button listeners exist
                // before the first Show.
                messages[i].gameObject.SetActive(false);
                messages[i].Init();
            }

            // In the editor or on a single display, all child canvases, including inactive ones,
            // render to display 0.
            if (Application.isEditor || Display.displays.Length == 1)
            {
                foreach (var c in GetComponentsInChildren<Canvas>(true))
                {
                    c.targetDisplay = 0;
                }
            }
        }
        public UIMessageBehaviour FindBox(string key)
        {
            if (key != null)
            {
                // Running Init here lets a static call find boxes even before this component's
                // Awake has run.
                Init();
                foreach (var m in messages)
                {
                    // The first box whose key matches wins; a null key returns null without
                    // logging.
                    if (m.key == key) return m;
                }
                SLog.Error(TAG, "Not found MessageBox from '" + key + "'");
            }
            return null;
        }
        public bool IsAnyOpened()
        {
            for (int i = 0; i < messages.Length; i++)
            {
                // A box counts as open while its own object is active.
                if (messages[i].gameObject.activeSelf)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
