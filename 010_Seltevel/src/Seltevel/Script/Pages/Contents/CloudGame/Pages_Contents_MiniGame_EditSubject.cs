/*
 * Takes the CloudGameInfo from the earlier Make page, or goes back if there is no such page. The
 * user builds a subject in the #subject field. Commit writes the info as JSON to the gameText
 * board under that subject, then opens the play list. CloudGameInfo is the record passed along:
 * Make fills it, this page turns it into JSON, and the play list parses it back from document
 * content.
 */
using System.Threading.Tasks;
using ElementManagement;
using LitJson;
using MINEZA;
using MINEZA.Utils;
using UnityEngine;

namespace Seltevel {
    public class Pages_Contents_MiniGame_EditSubject : BasePage {
        protected override Task OnReady() {
            var page = Navigator.GetBeforePage<Pages_Contents_MiniGame_Make>();
            if (page == null) {
                Navigator.Back();
                return Task.CompletedTask;
            }
            rawData = page.data;
            inputField =  Context.SelectFirst("#subject");
            return base.OnReady();
        }

        /// <summary>
        /// Navigation to the play list with category 3 happens whether the write succeeded or
        /// failed. A failure is only logged.
        /// </summary>
        public async Task Commit() {
            var jsonData = JsonMapper.ToJson(rawData);
            var response = await RApp.DefaultInstance.Document.Write(boardId, inputField.GetAttribute("text"), jsonData);
            if (response) {
                SLog.Debug(TAG, $"Document Write is Complete!!");
            }
            else {
                SLog.Error(TAG, $"Document Write is Failed.. Reason : {response.Result}");
            }
          
            await UIManager.main.navigator.Go($"/Pages/Contents/MiniGame/PlayList?playCategory=3", EPageNavigationFlags.ClearMatchUrl);
        }

        /// <summary>
        /// Adds the element's text after a space. Example: an empty field plus "cat" becomes "
        /// cat".
        /// </summary>
        public void AddWords(Element elem) {
            var words = elem.GetAttribute("text");
            inputField.SetAttribute("text", inputField.GetAttribute("text") + " " + words);
        }
        
        private const string TAG = "Pages_Contents_MiniGame_EditSubject";
        private string documentId;
        private CloudGameInfo rawData;
        private IElement inputField;
        private string boardId = "gameText";
    }

    public class CloudGameInfo
    {
        public int m_LayoutType;
        public int m_themeType;
        public int[] m_QuestionList;
        public int[] m_AnswerList;
        public string[] m_tagList;
        public string m_gameMaker;

        public CloudGameInfo() { }
        
        public CloudGameInfo(int type, int themeType, int[] questionList, int[] answerList, string[] tagList, string gameMaker)
        {
            m_LayoutType = type;
            m_themeType = themeType;
            m_QuestionList = questionList;
            m_AnswerList = answerList;
            m_tagList = tagList;
            m_gameMaker = gameMaker;
        }
    }
}
