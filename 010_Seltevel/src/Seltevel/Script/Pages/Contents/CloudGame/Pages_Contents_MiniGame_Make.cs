/*
 * Lets the user choose a game's answers. OnReady draws 17 distinct random picture numbers, puts
 * them on the type buttons, and sets up five answer slots. Clicking a picture puts it in the first
 * empty slot or takes it out again; answerList tracks the choices. Once all five are filled, the
 * save popup and commit button appear. Commit goes back, stores a CloudGameInfo in the public data
 * field, and opens EditSubject, which reads that field.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ElementManagement;
using LitJson;
using AlvoVel;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel {
    public class Pages_Contents_MiniGame_Make : BasePage {
        protected override Task OnReady() {
            Body.SetData("popup", Body.Select(".popup"));
            
            // Duplicate draws are thrown away and drawn again, so the loop ends only once there
            // are 17 distinct numbers.
            bool isAdd = false;
            while (!isAdd) {
                var item = RandomExtension.RandomFromZero(190);
                if (!itemList.Contains(item)) {
                    itemList.Add(item);
                }

                if (itemList.Count >= QUESTION_LENGTH) {
                    isAdd = true;
                    break;
                }
            }
        
            
            // The first 17 type buttons each get their picture number as a class name, and
            // OnClickItem reads that number back. Each button's sprite is the cached path at that
            // number.
            var typeButtons = Context.Select<Element>("type btn");
            for (int i = 0; i < QUESTION_LENGTH; i++) {
                var button = typeButtons[i];
                button.AddClassName(itemList[i].ToString());
                button.SetAttribute("href", "OnClickItem(this)");
                button.SelectFirst<Element>(".select").SetActive(false);
                button.SetAttribute("sprite", MiniGameImageCache.main.cachedSpritePaths[itemList[i]]); 
            }

            for (int i = 0; i < ANSWER_LENGTH; i++) {
                var answer = Context.SelectFirst<Element>($"#answer{i}");
                answer.SetAttribute("href", "OnClickAnswer(this)");
                answer.SelectFirst<Element>(".select").SetActive(false);
            }
            Context.Select<Element>(".AnswerList .answer").SetActive(false);
            Context.SelectFirst<Element>("#answer0").SetActive(true);
            
            
            homePopup = Body.SelectFirst<Element>("#popup .home");
            savePopup = Body.SelectFirst<Element>("#popup .save");
            commitButton = Body.SelectFirst<Element>("#commitButton");
            homePopup.SetActive(false);
            savePopup.SetActive(false);
            commitButton.SetActive(false);

            // Highlights the first slot with no class names as the next target. OnClickItem and
            // OnClickAnswer repeat this step after every change.
            var answers = Body.Select(".AnswerList btn");
            Body.Select(".AnswerList .select").SetActive(false);
            for (int i = 0; i < answers.Count; i++) {
                if (answers[i].GetClassNamesCount() == 0) {
                    answers[i].SelectFirst(".select").SetActive(true);
                    break;
                }
            }
            backBeahviour.SetActive(true);
            return base.OnReady();
        }

        protected override void OnEnable() {
            base.OnEnable();
        }

        /// <summary>
        /// Clears both lists and uses the type parameter to choose which entry of typeObjects is
        /// shown. A missing or empty value means layout 0.
        /// </summary>
        public override Task OnLoad() {
            itemList.Clear();
            answerList.Clear();
            layoutType = 0;

            if (Parameters.TryGetValue("type", out string value) && value.IsExists()) {
                layoutType = value.ToInt();
            }
            typeObjects.SetActive(layoutType);
            return base.OnLoad();
        }

        /// <summary>
        /// Reads the picture number from the first class name. Example: on picture 42, the first
        /// empty slot gets class "42" and that picture's sprite, and 42 is added to answerList. A
        /// second click removes 42 from answerList, and any slot holding it shows "?" again. New
        /// picks are ignored once five are chosen.
        /// </summary>
        public void OnClickItem(Element elem) {
            var questionNumber = elem.GetClassName(0).ToInt();
            
            elem.AddClassName("select");
            if (answerList.Contains(questionNumber)==false) {
                if (answerList.Count < ANSWER_LENGTH) {
                    elem.SelectFirst<Element>(".select").SetActive(true);  
                    foreach (var e in Context.Select<Element>(".AnswerList btn")) {
                        if (e.GetClassNamesCount() == 0) {
                            e.AddClassName(questionNumber.ToString());
                            e.Select(".answer").SetActive(true);
                            e.Select(".answer").SetAttribute("sprite", MiniGameImageCache.main.cachedSpritePaths[questionNumber]);
                            e.Select(".value").SetAttribute("text", "");
                            answerList.Add(questionNumber);
                            break;
                        }
                    }
                }
            }
            else {
                answerList.Remove(questionNumber);
                elem.SelectFirst<Element>(".select").SetActive(false);
                for (int i = 0; i < ANSWER_LENGTH; i++) {
                    var answers = Context.SelectFirst($"#answer{i}");
                    if (answers.GetClassNamesCount() != 0 && answers.HasClassName(questionNumber.ToString())) {
                        answers.RemoveClassName(questionNumber.ToString());
                        answers.SelectFirst<Element>(".answer").SetActive(false);
                        answers.SelectFirst<Element>(".value").SetAttribute("text", "?");
                    }
                }
            }

            // Once the fifth answer is chosen, the save popup opens and no slot stays highlighted.
            if (answerList.Count == ANSWER_LENGTH) {
                OnClickCommit("true");
                Body.Select(".AnswerList .select").SetActive(false);
            }
            else {
                var answers = Body.Select(".AnswerList btn");
                Body.Select(".AnswerList .select").SetActive(false);
                for (int i = 0; i < answers.Count; i++) {
                    if (answers[i].GetClassNamesCount() == 0) {
                        answers[i].SelectFirst(".select").SetActive(true);
                        break;
                    }
                }
            }
            commitButton.SetActive(answerList.Count == ANSWER_LENGTH);
        }

        /// <summary>
        /// Clicking a filled slot empties it. The matching picture in the current layout, found
        /// through #Type{layoutType} and the number's class, loses its selection mark.
        /// </summary>
        public void OnClickAnswer(Element elem) {
            
            if (elem.GetClassNamesCount() > 0) {
                var questionNumber = elem.GetClassName(0).ToInt();
                answerList.Remove(questionNumber);
                Context.SelectFirst($"#Type{layoutType} .{questionNumber}").SelectFirst<Element>(".select").SetActive(false);
                
                elem.SelectFirst<Element>(".answer").SetActive(false);
                elem.SelectFirst<Element>(".value").SetAttribute("text", "?");
                elem.RemoveClassName(questionNumber.ToString());
            }

            var answerButtons = Body.Select(".AnswerList btn");
            Body.Select(".AnswerList .select").SetActive(false);
            for (int i = 0; i < answerButtons.Count ; i++) {
                if (answerButtons[i].GetClassNamesCount() == 0) {
                    answerButtons[i].SelectFirst(".select").SetActive(true);
                    break;
                }
            }
        }

        public async Task OnClickExit() {
            await UIManager.main.navigator.Back();
        }
        
        /// <summary>
        /// Back runs first, then data is set and EditSubject opens. The record has theme 0, the tag
        /// "new" and the user's display name as maker.
        /// </summary>
        public async Task Commit() {
            await Back();
            info = new CloudGameInfo(layoutType, 0, itemList.ToArray(), answerList.ToArray(), new[] {"new"}, 
                UserManager.main.ActiveUser.DisplayName);
            data = info;
            await UIManager.main.navigator.Go($"/Pages/Contents/MiniGame/EditSubject", EPageNavigationFlags.LockCanvas);
        }

        public void OnClickPause(string value) {
            var isOpen = value.ToBool();
            homePopup.SetActive(isOpen);
        }

        public void OnClickCommit(string value) {
            var isOpen = value.ToBool();
            savePopup.SetActive(isOpen);
        }

        public CloudGameInfo data;
        [SerializeField] private GameObject[] typeObjects;
        [SerializeField] private string subject;
        private List<int> itemList = new List<int>();
        private List<int> answerList = new List<int>();
        const string TAG = "Pages_Contents_MiniGame_Make";
        /// <summary>
        /// There are 17 pictures to choose from and 5 answer slots to fill.
        /// </summary>
        const int QUESTION_LENGTH = 17;
        const int ANSWER_LENGTH = 5;
        private CloudGameInfo info;
        private int layoutType;
        [SerializeField] private GameObject backBeahviour;
        Element commitButton;
        Element homePopup;
        Element savePopup;
    }
    
}
