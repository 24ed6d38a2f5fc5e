/*
 * Runs a page with two panes: a play list built from documents on one board, and a make list with
 * theme tabs. The panes are switched by swapping the toPlayList and toMakeList class names on the
 * root canvas. OnReady has to resolve the item container and template before it calls the play
 * theme tab and SetCategory, because both of those call LoadItem. LoadItem parses each document's
 * content as CloudGameInfo and clones the item template for documents that match the current play
 * theme and tag filter. Clicking an item fills the play popup, whose link calls PlayGame; PlayGame
 * takes six from the cache0 user property before it navigates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElementManagement;
using LitJson;
using LoadingProcess;
using MINEZA;
using MINEZA.Utils;
using AlvoVel;
using UnityEngine;
using UnityEngine.UI;
using static MINEZA.RDocumentController;

namespace Seltevel {
    public class Pages_Contents_CloudGame_PlayList : BasePage {
        
        protected override void OnEnable() { }
        protected override async Task OnReady() {
            // Both popups are looked up and hidden first, so the page never opens with one
            // showing.
            playPopup = Context.SelectFirst<Element>("#playListCanvas popup");
            playPopup.SetActive(false);
            makePopup = Context.SelectFirst<Element>("#makeListCanvas popup");
            makePopup.SetActive(false);
            
            playListCanvas    = Context.SelectFirst<Element>("#playListCanvas").gameObject;
            makeListCanvas    = Context.SelectFirst<Element>("#makeListCanvas").gameObject;
            playListElem      = Context.SelectFirst<Element>("#playListCanvas");
            makeListElem      = Context.SelectFirst<Element>("#makeListCanvas");
            playItemContainer = Context.SelectFirst<Element>("#playListCanvas .itemContainer");
            playItemTemplate  = Context.SelectFirst<Element>("#playListCanvas .itemTemplate");
            // Only the play template is turned into a template here, and LoadItem clones it. This
            // has to run before the first LoadItem call below.
            playItemTemplate.MakeTemplate(transform);
            makeItemContainer = Context.SelectFirst<Element>("#makeListCanvas .itemContainer");
            makeItemTemplate  = Context.SelectFirst<Element>("#makeListCanvas .itemTemplate");
            
            // currentTag is still empty at this point, so this first load shows every theme-0
            // document. SetCategory below loads the list again with the category's tags.
            await OnClickPlayThemeTab(0);
            await OnClickMakeThemeTab(0);
            rootCanvas     = Context.SelectFirst<Element>("#rootCanvas").gameObject;
            rootCanvasElem = Context.SelectFirst<Element>("#rootCanvas");
            // categoryList holds the active entries of the category tab, and both SetCategory
            // overloads switch between them by index.
            categoryList   = Context.Select("#categoryTab .active");
            categoryTab    = Context.SelectFirst<Element>("#categoryTab");

            // A playCategory parameter such as "3" selects category index 3. A missing or empty
            // value falls back to category 0.
            if (Parameters.TryGetValue("playCategory", out string playCategory) && playCategory.IsExists()) {
                await SetCategory(playCategory.ToInt());
            }
            else {
                await SetCategory(0);
            }

            // Moves the make canvas one root-canvas width to the right and hides it.
            // ConvertToMakeList makes it active again later.
            makeListCanvas.GetComponent<RectTransform>().anchoredPosition = new Vector2(rootCanvas.GetComponent<RectTransform>().sizeDelta.x, 0f);
            makeListCanvas.gameObject.SetActive(false);
            animator = rootCanvas.GetComponent<Animator>();
            animator.CrossFade("playList", 0.1f);
            await UserManager.main.ActiveUser.MinezaApp.UserProperty.UpdateAsync();
        }

        /// <summary>
        /// Shows the same alert text as both title and message, for buttons whose feature has no
        /// handler yet.
        /// </summary>
        public void UnFeaturedButton() {
            UIMessageBox.Alert("아직 준비중인 기능입니다.", "아직 준비중인 기능입니다.");
        }

        /// <summary>
        /// Both canvases are made active before the class swap, because OnReady left the make
        /// canvas hidden. The guard skips the swap when the page already shows the make list.
        /// </summary>
        public void ConvertToMakeList() {
            if (!rootCanvasElem.HasClassName("toMakeList") ) {
                playListCanvas.SetActive(true);
                makeListCanvas.SetActive(true);
                rootCanvasElem.RemoveClassName("toPlayList");
                rootCanvasElem.AddClassName("toMakeList");
            }
        }
        public void ConvertToPlayList() {
            if (!rootCanvasElem.HasClassName("toPlayList") ) {
                playListCanvas.SetActive(true);
                makeListCanvas.SetActive(true);
                rootCanvasElem.RemoveClassName("toMakeList");
                rootCanvasElem.AddClassName("toPlayList");
            }
        }

        /// <summary>
        /// Shows the category entries whose class name parses to categoryNumber, then uses the
        /// class names of the matching deactive button as the tag filter. categoryNumber must be
        /// below the number of buttons in elems. Example: for 2, the class names of elems[2] become
        /// currentTag, and a "mine" class there limits the list to the user's own documents.
        /// </summary>
        public async Task SetCategory(int categoryNumber) {
            currentTag.Clear();
            var elems = Context.Select("#categoryTab .deactive btn");
            foreach (var element in categoryList) {
                element.SetActive(element.GetClassName().ToInt() == categoryNumber);
            }

            categoryList.SetGameObjectActive(categoryNumber);
            currentTag = elems[categoryNumber].GetClassNames().ToPList();
            await LoadItem();
        }
        
        /// <summary>
        /// Finds the index of elem's parent among the deactive entries; if the parent is not there,
        /// the index ends up equal to the entry count. The clicked element's own class names then
        /// become the tag filter.
        /// </summary>
        public async Task SetCategory(Element elem) {
            currentTag.Clear();
            var elems = Context.Select("#categoryTab .deactive");
            var index = 0;
            foreach (var iElement in elems) {
                if (iElement == elem.Parent) {
                    break;
                }
                index++;
            }
            categoryList.SetGameObjectActive(index);
            currentTag = elem.GetClassNames().ToPList();
            await LoadItem();
        }

        /// <summary>
        /// Clears the tag filter, so LoadItem lists every document of the current play theme.
        /// </summary>
        async Task LoadCategoryItemAll() {
            var allDoc = await UserManager.main.ActiveUser.MinezaApp.Document.GetList(BOARD_ID, 0, 15);
            currentTag.Clear();
            await LoadItem();
        }

        /// <summary>
        /// The animator is enabled before the class change. The tab flips between active and
        /// deactive, and a tab with neither class becomes active.
        /// </summary>
        public void ToggleSideTab() {
            animator.enabled = true;
            if (categoryTab.HasClassName("active")) {
                categoryTab.RemoveClassName("active");
                categoryTab.AddClassName("deactive");
            }
            else {
                if (categoryTab.HasClassName("deactive")) {
                    categoryTab.RemoveClassName("deactive");
                }

                categoryTab.AddClassName("active");
            }
        } 
        
        /// <summary>
        /// Refreshes user properties so the cost shows the current cache0 balance, then fetches the
        /// document. Example: with a balance of 10 the cost reads "10/6". A failed fetch is logged
        /// and leaves the popup closed; exceptions are logged and swallowed.
        /// </summary>
        public async Task OnClickPlayItem(string id) {
            try {
                await UserManager.main.ActiveUser.MinezaApp.UserProperty.UpdateAsync();
                var doc  = await RApp.DefaultInstance.Document.GetDocument(BOARD_ID, id);
                if (doc) {
                    var dataDoc = doc.Result;
                    var requireTicket = 6;
                    var ticket        = UserManager.main.ActiveUser.MinezaApp.UserProperty.GetInt("cache0");
                    // The popup title is the text of the theme tab at currentPlayTheme, the same
                    // tab LoadItem uses for item titles.
                    var currentTheme  = Body.Select("#themeTab .theme")[currentPlayTheme].GetAttributeOrNull("text");

                    playPopup.SetActive(true);
                    // Each named element is bound with SetData first, so that GetDataElem can find
                    // it in the lines below.
                    playPopup.SetData("gameMaker", Context.Select("#playListCanvas #gameMaker"));
                    playPopup.SetData("cost", playPopup.Select(".cost"));
                    playPopup.SetData("href", playPopup.Select(".play"));
                    playPopup.SetData("title", playPopup.Select(".title"));
                    playPopup.GetDataElem("gameMaker").SetAttribute("text", "제작자 - " + dataDoc.UserName);
                    playPopup.GetDataElem("cost").SetAttribute("text", $"{ticket}/{requireTicket}");
                    // The play button's href names PlayGame with this document's id. PlayGame
                    // charges the ticket cost when it runs.
                    playPopup.GetDataElem("href").SetAttribute("href", $"PlayGame({id})");
                    playPopup.GetDataElem("title").SetAttribute("text", currentTheme);
                    return;
                }
                SLog.Debug(TAG, $"Load Document OnClickPlayItem is Failed!!\nResult : {doc.Result}");
            } catch (Exception exception) {
                SLog.Exception(TAG, exception);
            }
        }

        /// <summary>
        /// Shows the make popup with the refreshed cache0 balance against the fixed cost of 6.
        /// Nothing is charged until MakeGame runs.
        /// </summary>
        public async Task OnClickMakeItem() {
            await UserManager.main.ActiveUser.MinezaApp.UserProperty.UpdateAsync();
            var requireTicket = 6;
            var ticket        = UserManager.main.ActiveUser.MinezaApp.UserProperty.GetInt("cache0");
            
            makePopup.SetActive(true);
            Context.SelectFirst<Element>("#makeListCanvas popup .cost").SetAttribute("text", $"{ticket}/{requireTicket}");
        }


        public void OnClickPopupDeactive() {
            playPopup.SetActive(false);
        }
        
        public void OnClickPopupDeactive(GameObject popup) {
            popup.SetActive(false);
        }

        /// <summary>
        /// Hides the play popup whatever element is passed in.
        /// </summary>
        public void DeactivePopup(Element elem) {
            playPopup.SetActive(false);
        }
        
        /// <summary>
        /// Stores the theme before loading, because LoadItem filters on currentPlayTheme. The tab
        /// highlight changes only after the load finishes.
        /// </summary>
        public async Task OnClickPlayThemeTab(int index) {
            currentPlayTheme = index;
            await LoadItem();
            playListElem.Select<Element>(".theme").SetGameObjectActive(index);
        }
        
        /// <summary>
        /// Only switches the visible theme tab and layout in the make pane. No documents are loaded
        /// here.
        /// </summary>
        public async Task OnClickMakeThemeTab(int index) {
            currentMakeTheme = index;
            var themes = makeListElem.Select<Element>(".theme");
            var layouts = makeListElem.Select<Element>("themeLayout");
            themes.SetGameObjectActive(index);
            layouts.SetGameObjectActive(index);
        }

        public async Task MakeGame() {
            
            // The deduction of 6 from cache0 is awaited before navigation, so the page changes
            // only after the update call returns.
            await UserManager.main.ActiveUser.MinezaApp.UserProperty.Increase("cache0", -6);
            await GoPage("Contents/MiniGame/Make", EPageNavigationFlags.LockCanvas);
        }

        public async Task PlayGame(string id) {
            await UserManager.main.ActiveUser.MinezaApp.UserProperty.Increase("cache0", -6);
            await GoPage($"Contents/MiniGame/Play?gameId={id}", EPageNavigationFlags.LockCanvas);
        }

        /// <summary>
        /// A like marked on switches to off. Otherwise on is added.
        /// </summary>
        public void OnClickPlayPopupLike() {
            var elem = Context.SelectFirst<Element>("#playListCanvas popup like");
            if (elem.HasClassName("on")) {
                elem.AddClassName("off");
                elem.RemoveClassName("on");
            }
            else {
                elem.AddClassName("on");
            }
        }
        
        public void OnClickMakePopupLike() {
            var elem = Context.SelectFirst<Element>("#makeListCanvas popup like");
            if (elem.HasClassName("on")) {
                elem.AddClassName("off");
                elem.RemoveClassName("on");
            }
            else {
                elem.AddClassName("on");
            }
        }
        
        
        /// <summary>
        /// Rebuilds the play list. It fetches up to 1000 entries from the board, then fetches each
        /// document and parses its content as CloudGameInfo. Entries from a failed list request are
        /// treated as an empty list. A document is kept when its m_themeType equals
        /// currentPlayTheme and it passes the tag filter.
        /// </summary>
        async Task LoadItem() {
            // The loading handle is disposed when the method returns.
            using var loading = LoadingProcessSystem.Take(LoadingType.Room, this);
            // Clones from earlier loads are hidden rather than removed, and new clones are added
            // after them.
            playItemContainer.gameObject.SetActiveChildren(false);
            var response       = await UserManager.main.ActiveUser.MinezaApp.Document.GetList(BOARD_ID, 0, 1000);
            var documents = new List<RDocument>();
            if (response) {
                documents = response.Result.result;
            }

            try {
                foreach (var entry in documents) {
                    var documentResponse = await RApp.DefaultInstance.Document.GetDocument(entry);
                    var dataDoc = new CloudGameInfo();
                    var document = new RDocument();   
                    if (documentResponse) {
                        dataDoc = JsonMapper.ToObject<CloudGameInfo>(documentResponse.Result.Content);
                        document = documentResponse.Result;
                    }
                    else {
                        SLog.Debug(TAG, $"GetDocument is failed!!\n{documentResponse.Result}");
                        // A single failed document fetch ends the whole loop, so documents after
                        // it are not listed.
                        break;
                    }

                    if (currentPlayTheme == dataDoc.m_themeType) {    
                        var isLoad = true;
                        if (currentTag.Count > 0) {
                            // The "mine" tag replaces tag matching: only documents written by the
                            // active user are kept.
                            if (currentTag.Contains("mine")) {
                                if (document.UserId != UserManager.main.ActiveUser.MinezaUser.Id) {
                                    isLoad = false;
                                }
                            }
                            else {
                                if (dataDoc.m_tagList == null || dataDoc.m_tagList.Length == 0) {
                                    // For any other filter, a document with no tags is skipped
                                    // outright.
                                    continue;
                                }
                                // Every filter tag must appear in the document's tag list.
                                // Example: with filter ["new"], a document tagged {"new"} is
                                // shown, which is the tag Make gives new games.
                                foreach (var s in currentTag) {
                                    if (dataDoc.m_tagList.Contains(s) == false) {
                                        isLoad = false;
                                        break;
                                    }
                                }
                            }
                        }
                        else {
                            isLoad = true;
                        }
                        
                        if (isLoad) {
                            // Each clone shows the document's like count and a title taken from
                            // the current theme tab, and its button calls OnClickPlayItem with the
                            // document id.
                            var clone    = (Element)playItemTemplate.Clone(playItemContainer);
                            var theme    = Body.Select("#themeTab .theme")[currentPlayTheme].GetAttributeOrNull("text");
                            
                            clone.SetData("like",  clone.Select(".like"));
                            clone.SetData("button", clone.Select(".item"));
                            clone.SetData("theme", clone.Select("themeTitle"));

                            clone.GetDataElem("like").SetAttribute("text",  document.GoodCount.ToString());
                            clone.GetDataElem("button").SetAttribute("href", $"OnClickPlayItem({document.Id})");
                            clone.GetDataElem("theme").SetAttribute("text", theme);
                        }
                    }
                }
            }
            catch (Exception exception) {
                // On an exception the loop stops, but clones made so far stay visible.
                SLog.Debug(TAG, exception);
                UIManager.main.EndLoading();
            }
            UIManager.main.EndLoading();
        }

        private const string TAG = "Pages_Contents_CloudGame_PlayList";
        /// <summary>
        /// The same board name is used by EditSubject when it writes new games, so those games show
        /// up in this list.
        /// </summary>
        private const string BOARD_ID = "gameText";
        private RadioGroup themeTab;
        private GameObject rootCanvas;
        private GameObject playListCanvas;
        private GameObject makeListCanvas;
        private Element rootCanvasElem;
        private Element categoryTab;
        private Element playPopup;
        private Element makePopup;
        private Element makeListElem;
        private Element playListElem;
        /// <summary>
        /// An empty list means no tag filter.
        /// </summary>
        private List<string> currentTag = new List<string>();
        
        /// <summary>
        /// This is both the index of the play theme tab and the value compared with each document's
        /// m_themeType.
        /// </summary>
        private int currentPlayTheme;
        private int currentMakeTheme;
        private Animator animator;
        private PList<Element> categoryList;
        private string currentGameId;

        private Element playItemContainer;
        private Element playItemTemplate;
        private Element makeItemContainer;
        private Element makeItemTemplate;
    }
}
