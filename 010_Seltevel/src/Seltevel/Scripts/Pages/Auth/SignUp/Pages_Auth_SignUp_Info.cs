/*
 * Sign-up form for an email id, a password and its confirmation. Each input's onValueChanged runs
 * a validator that rewrites the matching guide text and colour, sets or clears one bit in
 * currentSuccessByte and raises OnValidated. OnValidated enables the commit button only when those
 * bits equal targetSuccessByte. Commit stores the inputs as cookies and asks the user service
 * whether the email can be used, then either navigates to account creation or records the rejected
 * id and widens the target so the duplicate bit is also required. The inputs are saved to cookies
 * on commit and on back, and written back into the fields after the page is enabled and ready.
 */
using ElementManagement;
using LoadingProcess;
using MINEZA;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using static MINEZA.RApp;

namespace Seltevel
{
    public class Pages_Auth_SignUp_Info : BasePage
    {
        private const string TAG = nameof(Pages_Auth_SignUp_Info);

        private Element idInput;
        private Element pwInput;
        private Element pwCheckInput;
        private Element commitBtn;

        private Text idGuide;
        private Text pwGuide;
        private Text pwCheckGuide;

        private string originIdGuide;
        private string originPwGuide;
        private string originPwCheckGuide;

        private string id;
        private string pw;
        private string pwCheck;
        private string tempPw;

        private string duplicateId;
        /// <summary>
        /// Subscribed with OnChangeBtnColor in OnReady and raised by every validator, so the button
        /// state follows each edit.
        /// </summary>
        public event Action OnValidated;

        private byte currentSuccessByte = 0b0000;
        // 중복확인 성공할 때 | 8
        // 아이디 검증 성공할 때 | 1
        // 비번 검증 성공할 때 | 2
        // 비번체크 검증 성공할 때 | 4
        // targetSuccessByte와 같아야 가입하기 버튼을 누를 수 있음
        private byte targetSuccessByte = 0b0111;
        /// <summary>
        /// Grey is used for the untouched guide text of an empty field, red for failed rules and
        /// green for passed ones.
        /// </summary>
        private readonly Color originColor = new Color(165f / 255f, 167f / 255f, 170f / 255f);
        private readonly Color warningColor = new Color(233f / 255f, 139f / 255f, 141f / 255f);
        private readonly Color correctColor = new Color(140f / 255f, 212f / 255f, 54f / 255);

        /// <summary>
        /// async void that yields one frame at a time until isReady is true, so the cookie values
        /// are written into the inputs only after the page is ready.
        /// </summary>
        protected async override void OnEnable()
        {
            base.OnEnable();

            while (isReady == false)
                await Task.Yield();

            LoadCookie();
        }

        protected override async Task OnReady()
        {
            idInput = Context.SelectFirst("#idInput");
            pwInput = Context.SelectFirst("#pwInput");
            pwCheckInput = Context.SelectFirst("#pwCheckInput");
            
            idGuide = Context.SelectFirst("#idGuide").GetComponent<Text>();
            pwGuide = Context.SelectFirst("#pwGuide").GetComponent<Text>();
            pwCheckGuide = Context.SelectFirst("#pwCheckGuide").GetComponent<Text>();

            // Keeps the authored guide texts so the validators can restore them when a field is
            // emptied.
            originIdGuide = idGuide.text;
            originPwGuide = pwGuide.text;
            originPwCheckGuide = pwCheckGuide.text;

            commitBtn = Context.SelectFirst("#commit");

            // Invoking once while currentSuccessByte is 0 disables the commit button before any
            // input arrives.
            OnValidated += OnChangeBtnColor;
            OnValidated?.Invoke();

            idInput.GetComponent<InputField>().onValueChanged.AddListener(ValidateId);
            pwInput.GetComponent<InputField>().onValueChanged.AddListener(ValidatePw);
            pwCheckInput.GetComponent<InputField>().onValueChanged.AddListener(ValidatePwCheck);

            await base.OnReady();
        }

        void ValidateId(string args)
        {
            var validIdAddress = new Regex(@"^([0-9a-zA-Z]+)@([0-9a-zA-Z]+)(\.[0-9a-zA-Z]+){1,}$");
            var startsWithChAlphabet = new Regex(@"^[a-zA-Z]$");
            StringBuilder summaryResult = new StringBuilder();

            // A single space marks an empty field. Every error message is longer than one
            // character, so length 1 later means empty, length 0 means no errors, and anything
            // longer is a message.
            if (args.IsEmpty())
            {
                summaryResult.Append(' ');
            }
            else
            {
                if (args.Length < 5 || args.Length > 64)
                    summaryResult.Append("5~64자");

                // The input is non-empty here, so Substring(0, 1) takes its first character.
                if (startsWithChAlphabet.IsMatch(args.Substring(0, 1)) == false)
                {
                    // Joins the failed rules with commas. Tracing "ab": it is shorter than 5 and
                    // fails the address pattern, so the guide reads "5~64자, 이메일 주소를 사용해 주세요.".
                    if (summaryResult.Length > 0)
                        summaryResult.Append(", ");

                    summaryResult.Append("시작은 영문자");
                }

                if (validIdAddress.IsMatch(args) == false)
                {
                    if (summaryResult.Length > 0)
                        summaryResult.Append(", ");

                    summaryResult.Append("이메일 주소");
                }
            }

            // Both the empty case and the error case clear bit 1; only a fully passing id sets it.
            if (summaryResult.Length == 1)
            {
                idGuide.text = originIdGuide;
                idGuide.color = originColor;

                currentSuccessByte = (byte)(currentSuccessByte & ~0b0001);
            }
            else if (summaryResult.Length > 0)
            {
                summaryResult.Append("를 사용해 주세요.");
                idGuide.text = summaryResult.ToString();
                idGuide.color = warningColor;

                currentSuccessByte = (byte)(currentSuccessByte & ~0b0001);
            }
            else
            {
                idGuide.text = "사용 가능한 이메일이에요.";
                idGuide.color = correctColor;

                currentSuccessByte |= 0b0001;
            }

            // Only applies after a rejected Commit has set duplicateId. Typing that same id shows
            // the duplicate warning and clears bit 8; any other id sets bit 8, even while other id
            // rules fail.
            if (duplicateId.IsNullOrWhiteSpace() == false)
            {
                if (args.Equals(duplicateId))
                {
                    idGuide.text = "중복된 아이디 입니다.";
                    idGuide.color = warningColor;
                    currentSuccessByte = (byte)(currentSuccessByte & ~0b1000);
                }
                else
                    currentSuccessByte |= 0b1000;
            }
                

            OnValidated?.Invoke();
        }

        void ValidatePw(string args)
        {
            // Each pattern matches anywhere in the input. containEspChar is satisfied by any
            // character other than an ASCII letter, a digit or a Hangul syllable.
            var startWithLowercase = new Regex(@"[a-z]");
            var containNumber = new Regex(@"[0-9]");
            var containEspChar = new Regex(@"[^a-zA-Z0-9가-힣]");
            StringBuilder summary = new StringBuilder();

            if (args.IsEmpty())
            {
                summary.Append(' ');
            }
            else
            {
                // Tracing "abcd1234": the length is 8, and it has a lowercase letter and a digit
                // but no special character, so the guide reads "특수문자를 사용해 주세요." and bit 2 stays
                // clear.
                if (args.Length < 8 || args.Length > 16)
                    summary.Append("8~16자");

                if (startWithLowercase.IsMatch(args) == false)
                {
                    if (summary.Length > 0)
                        summary.Append(", ");

                    summary.Append("소문자");
                }

                if (containNumber.IsMatch(args) == false)
                {
                    if (summary.Length > 0)
                        summary.Append(", ");

                    summary.Append("숫자");
                }

                if (containEspChar.IsMatch(args) == false)
                {
                    if (summary.Length > 0)
                        summary.Append(", ");

                    summary.Append("특수문자");
                }

            }

            if (summary.Length == 1)
            {
                pwGuide.text = originPwGuide;
                pwGuide.color = originColor;

                currentSuccessByte = (byte)(currentSuccessByte & ~0b0010);
            }
            else if (summary.Length > 0)
            {
                if (summary.ToString().IsNullOrWhiteSpace() == false)
                    summary.Append("를 사용해 주세요.");

                pwGuide.text = summary.ToString();
                pwGuide.color = warningColor;

                currentSuccessByte = (byte)(currentSuccessByte & ~0b0010);
            }
            else
            {
                pwGuide.text = "사용 가능한 비밀번호예요.";
                pwGuide.color = correctColor;

                currentSuccessByte |= 0b0010;
            }

            // Stores the password for ValidatePwCheck, then re-checks the current confirm text
            // against it. Editing the password therefore updates the match state without touching
            // the confirm field.
            tempPw = args;
            ValidatePwCheck(pwCheck = pwCheckInput.GetAttributeOrNull("text"));
            OnValidated?.Invoke();
        }

        void ValidatePwCheck(string args)
        {
            // An empty confirm field resets its guide and clears bit 4. Otherwise bit 4 is set
            // only when the text is an exact ordinal match for tempPw.
            if (args.IsEmpty())
            {
                pwCheckGuide.text = originPwCheckGuide;
                pwCheckGuide.color = originColor;

                currentSuccessByte = (byte)(currentSuccessByte & ~0b0100);
            }
            else if(args.Equals(tempPw) == false)
            {
                pwCheckGuide.text = "비밀번호가 일치하지 않아요.";
                pwCheckGuide.color = warningColor;

                currentSuccessByte = (byte)(currentSuccessByte & ~0b0100);
            }
            else
            {
                pwCheckGuide.text = "비밀번호가 일치해요.";
                pwCheckGuide.color = correctColor;

                currentSuccessByte |= 0b0100;
            }

            OnValidated?.Invoke();
        }

        /// <summary>
        /// Needs exact equality. While the target is 0b0111, bit 8 is never set, so valid id,
        /// password and confirm enable the button. After a rejection the target becomes 0b1111, and
        /// bit 8 must also come from typing a different id.
        /// </summary>
        void OnChangeBtnColor()
        {
            //Commit 판별로직 currentSuccessByte가 targetSuccessByte와 같아야만 Commit을 사용할 수 있음
            if (currentSuccessByte != targetSuccessByte)
            {
                commitBtn.GetComponent<Button>().interactable = false;
                
            }
            else
            {
                commitBtn.GetComponent<Button>().interactable = true;
            }
        }

        /// <summary>
        /// The loading layer from LoadingProcessSystem.Take blocks the page until the using scope
        /// ends. The password is escaped with Uri.EscapeDataString before it goes into the query
        /// string, while the id is inserted as it stands.
        /// </summary>
        public async Task Commit()
        {
            using var loading = LoadingProcessSystem.Take(LoadingType.BlockLayer, this, nameof(Commit));

            id = this.idInput.GetAttributeOrNull("text");
            pw = this.pwInput.GetAttributeOrNull("text");
            pwCheck = this.pwCheckInput.GetAttributeOrNull("text");

            SaveCookie();

            try
            {
                if (await DefaultInstance.User.ValidEmailAsync(id) == false)
                    throw new System.Exception("중복된 아이디입니다.");
                else
                    await UIManager.main.navigator.Go($"/Pages/Auth/SignUp/CreateAccount?userName={id}&password={System.Uri.EscapeDataString(pw)}", EPageNavigationFlags.LockCanvas);
            }
            catch (Exception e)
            {
                //중복체크 실패시
                idGuide.color = warningColor;
                // Any exception from the email check or the navigation lands here, and its message
                // is shown as the id guide.
                idGuide.text = e.Message;
                // ValidateId compares edits against this id. The button state is recomputed only
                // on the next validator call, not here.
                duplicateId = id;

                targetSuccessByte = 0b1111;
            }
        }

        public override async Task Back()
        {
            // Saves the inputs before leaving so LoadCookie can put them back when the page is
            // enabled again.
            SaveCookie();
            await base.Back();
        }

        private void SaveCookie()
        {
            id = idInput.GetAttributeOrNull("text");
            pw = pwInput.GetAttributeOrNull("text");
            pwCheck = pwCheckInput.GetAttributeOrNull("text");

            cookies["id"] = id;
            cookies["pw"] = pw;
            cookies["pwCheck"] = pwCheck;
        }

        private void LoadCookie()
        {
            // Each key is restored only if it is present, and its value is written through
            // ToString into the input's text attribute.
            if (cookies.ContainsKey("id"))
            {
                SetElementAttribute("#idInput", "text", cookies["id"].ToString());
            }

            if (cookies.ContainsKey("pw"))
            {
                SetElementAttribute("#pwInput", "text", cookies["pw"].ToString());
            }

            if (cookies.ContainsKey("pwCheck"))
            {
                SetElementAttribute("#pwCheckInput", "text", cookies["pwCheck"].ToString());
            }
        }
    }
}
