/*
 * Lists training videos by category. OnReady turns the line and item elements into templates, then
 * loads up to 1000 documents from the board, newest first, into videos. It then shows category 0.
 * SelectHeaderLayout rebuilds the list for one category, with one line per label group and one
 * item per video, and each item links to the play page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ElementManagement;
using LitJson;
using AlvoVel;
using MINEZA;
using MINEZA.Utils;
using UnityEngine;
using Element = ElementManagement.Element;

namespace Seltevel
{
    /// <summary>
    /// 가상 교육의 비디오 선택 화면 처리
    /// </summary>
    public class Pages_Contents_Video_Select : BasePage
    {
        private const string TAG = nameof(Pages_Contents_Video_Select);

        private Element itemContainer;
        private Element lineTemplate;
        private Element itemTemplate;

        [SerializeField]
        private List<string> getNames = new List<string>();
        
        // 비디오가 올라가 있는 보드의 이름
        // 이후에 다른 이름이 될 가능성이 있음.
        [SerializeField] 
        private string boardId = "video";
        
        /// <summary>
        /// Header tab index selects from this array, so with the default four entries
        /// SelectHeaderLayout accepts indexes 0 to 3.
        /// </summary>
        [SerializeField]
        private string[] categories = {"story", "study", "activity", "life"};
        /// <summary>
        /// Filled only by LoadDataAsync and read by every SelectHeaderLayout call.
        /// </summary>
        private List<VideoEntity> videos = new List<VideoEntity>();

        private string notFoundAddress = "NotFoundSprite";

        private static Regex correctExtension = new Regex(".mp4$");
        
        protected override async Task OnReady()
        {
            itemContainer = Context.SelectFirst<Element>("#itemContainer");
            itemTemplate = Context.SelectFirst<Element>("#itemTemplate");
            // Both templates are made before LoadDataAsync so SelectHeaderLayout can clone them as
            // soon as data arrives.
            itemTemplate.MakeTemplate(transform);
            lineTemplate = Context.SelectFirst<Element>("#lineTemplate");
            lineTemplate.MakeTemplate(transform);

            await LoadDataAsync();
            SelectHeaderLayout(0);

            await base.OnReady();
        }

        private async Task LoadDataAsync()
        {
            // Page 0, up to 1000 documents, newest first.
            var response = await RApp.DefaultInstance.Document.GetList(boardId, 0, 1000, RDocumentController.OrderBy.Latest);
            
            // On failure only a log is written; videos stays empty, so every category shows no
            // lines.
            if (!response)
            {
                SLog.Error(TAG, $"Load Video List is Failed..\t\t FailReason : {response.Status}");
                return;
            }

            // One document that fails to map ends the loop, and the videos added before it are
            // kept.
            try
            {
                foreach (var document in response.Result.result)
                {
                    var videoEntity = JsonMapper.ToObject<VideoEntity>(document.Content);
                    videoEntity.document = document;
                    videos.Add(videoEntity);
                }
            }
            catch (Exception e)
            {
                SLog.Error(TAG, e);
            }
        }

        public void SelectHeaderLayout(int index)
        {
            Context.Select<Element>(".headerTab").SetGameObjectActive(index, true);

            // GroupBy keeps the order in which each label first appears, so with newest-first data
            // the group holding the newest video comes first.
            var sameVideos = videos.Where(v => v.cat == categories[index]).GroupBy(v => v.label);
            
            itemContainer.Container.DestroyChildrenImmediate();

            // Collected after clearing, so this holds the container's own layout groups and not
            // those of the lines added below.
            var parentsLayout = itemContainer.Container.GetComponentsInChildrenList<UnityEngine.UI.LayoutGroup>(true);
            
            foreach (var videoGroup in sameVideos)
            {
                var line = lineTemplate.Clone(itemContainer);
                
                // Labels other than these three keep the title text from the template.
                switch (videoGroup.Key)
                {
                    case "rising" :
                        line.Select(".title").SetAttribute("text", "지금 뜨는 콘텐츠");
                        break;
                    case "best" :
                        line.Select(".title").SetAttribute("text", "인기 콘텐츠");
                        break;
                    case "latest" :
                        line.Select(".title").SetAttribute("text", "최신 콘텐츠");
                        break;
                }
                
                var childLayout = line.Container.GetComponentsInChildrenList<UnityEngine.UI.LayoutGroup>(true);

                foreach (var videoEntity in videoGroup)
                {
                    var item = itemTemplate.Clone(line);
                    
                    var btns = item.Select("btn");
                    
                    item.Select(".new").SetActive(false);
                    item.Select(".text").SetAttribute("text", videoEntity.document.Subject);
                    
                    // A missing thumbnail falls back to the "NotFoundSprite" address.
                    if (videoEntity.document.Thumbnail.IsExists())
                        btns.SetAttribute("sprite", videoEntity.document.Thumbnail);
                    else
                        btns.SetAttribute("sprite", notFoundAddress);

                    // For board "video" and doc 42 this gives
                    // "/Pages/Contents/Video/Play?board=video&doc=42", which the play page reads
                    // and unescapes.
                    btns.SetAttribute("href", $"/Pages/Contents/Video/Play?board={videoEntity.document.BoardId}&doc={videoEntity.document.Id}");
                }
                
                // Each line's inner layouts are marked after its items are added, and the
                // container's layouts are marked once all lines exist.
                foreach (var layout in childLayout)
                {
                    UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(layout.transform as RectTransform);
                }
            }
            
            foreach (var layout in parentsLayout)
            {
                UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(layout.transform as RectTransform);
            }
        }

        public void Search()
        {
        }
    }

    /// <summary>
    /// path, cat and label are filled from a document's Content JSON by JsonMapper; document is
    /// attached separately after mapping.
    /// </summary>
    public class VideoEntity
    {
        public RDocument document;
        public string path;
        public string cat;
        public string label;
    }

    public class VideoData
    {
        public string path;
    }
}
