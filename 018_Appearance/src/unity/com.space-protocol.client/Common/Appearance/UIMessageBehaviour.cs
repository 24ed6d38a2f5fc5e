/*
 * One dialog box. Init wires each active UIMessageBoxButton to OnResult, and Show gives the box a
 * new Id, fills its texts, sets Status to Wait and opens it. A button press or Hide then closes it
 * and moves Status out of Wait. Hide(id) and GetStatus(id) act only for the Id of the latest Show,
 * so a handle from an earlier showing reads No and cannot close a reused box.
 */
using AlvoVel;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


namespace Seltevel
{
    public enum UIMessageBoxStatus
    {
        Wait, Yes, No
    }

    public class UIMessageBehaviour : SMonoBehaviour
    {
        private const string TAG = nameof(UIMessageBehaviour);
        /// <summary>
        /// Shared by all boxes, so Ids stay distinct across dialogs until the counter wraps.
        /// </summary>
        static int GlobalMsgId;
        public int Id { get; set; }

        public RectTransform[] layoutGroups;
        public TextGroup messageGroup;
        public Text titleText;
        public Text positiveText;
        [FormerlySerializedAs("neagativeText")] public Text negativeText;
        public Image progressBar;
        UITransition transition;
        bool inited;
        public string key = UIMessageBox.DEFAULT_KEY;
        public float duration = 0;
        public bool hideDenine = false;

        UIMessageBoxStatus Status { get; set; } = UIMessageBoxStatus.No;

        public float Progress
        {
            get
            {
                return progressBar ? progressBar.fillAmount : 0;
            }
            set
            {
                if (progressBar)
                {
                    progressBar.fillAmount = value;
                }
            }
        }
        public string Message
        {
            get
            {
                return messageGroup.text;
            }
            set
            {
                messageGroup.text = value;
            }
        }

        new public void Awake()
        {
            Init();
        }
        public void Init()
        {
            // Guards against repeated calls, from Awake and from UIMessageBox.Init, adding a
            // second click listener to each button.
            if (inited) return;

            inited = true;
            transition = GetComponent<UITransition>();
            var btns = GetComponentsInChildren<UIMessageBoxButton>(true);
            for (int i = 0; i < btns.Length; i++)
            {
                var msgBtn = btns[i];
                // Buttons inactive at Init time get no listener, even if they are shown later.
                if (msgBtn.gameObject.activeSelf)
                {
                    var btn = msgBtn.GetComponent<Button>();
                    btn.onClick.AddListener(() =>
                    {
                        // msgBtn is declared inside the loop, so each listener reads its own
                        // button's Result at click time.
                        OnResult(msgBtn.Result);
                    });
                }
            }
        }
        public void OnResult(UIMessageBoxStatus status)
        {
            Status = status;
            Hide();
        }

        public void Show(string title, string message, string positive, string negative)
        {
            // A result handle with id 0 means no box was shown, so the loop draws again if the
            // counter wraps around to 0.
            do
            {
                Id = ++GlobalMsgId;
                //0 은 에러날 확률이 있으니 패스
            } while (0 == Id);

            Status = UIMessageBoxStatus.Wait;
            messageGroup.text = message;
            if (titleText) titleText.text = title ?? UIMessageBox.DEFAULT_TITLE;
            if (positiveText) positiveText.text = positive ?? UIMessageBox.DEFAULT_POSITIVE;
            if (negativeText) negativeText.text = negative ?? UIMessageBox.DEFAULT_NEGATIVE;

            gameObject.SetActive(true);
            if (transition != null) transition.Show();
            // Rebuilt after the texts are set, so the groups size to the new message within this
            // frame.
            foreach (var groupTF in layoutGroups)
            {
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(groupTF);
            }
            if (duration != 0)
            {
                StartCoroutine(WaitOnHide());
            }
        }
        IEnumerator WaitOnHide()
        {
            yield return null;
            // Waits one frame plus 1 + duration seconds; with duration 2 the box hides about three
            // seconds after opening.
            yield return new WaitForSeconds(1f + duration);
            Hide();
        }

        public bool Hide(int id)
        {
            if (Id == id)
            {
                Hide();
                return true;
            }
            else return false;
        }

        public void Hide()
        {
            if (Status == UIMessageBoxStatus.Wait) Status = UIMessageBoxStatus.No; // closed without a button: a wait on it ends
            if (gameObject.activeInHierarchy)
            {
                if (transition != null)
                {
                    // With a transition, closing goes through its Hide, which is skipped while
                    // IsProcess is true; without one the object is simply deactivated.
                    if (!transition.IsProcess) transition.Hide();
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
        public UIMessageBoxStatus GetStatus(int id)
        {
            if (Id == id)
            {
                return Status;
            }
            else return UIMessageBoxStatus.No;
        }
    }

}
