using System.Collections.Generic;
using System.Threading.Tasks;
using LitJson;
using MINEZA.Utils;
using UnityEngine.Scripting;

namespace MINEZA
{
    /// <summary>
    /// 게시물 목록 / One page of documents.
    /// </summary>
    [Preserve]
    public class RDocumentList
    {
        /// <summary>0부터 시작하는 페이지 / The page, from 0</summary>
        public int page;
        /// <summary>페이지당 게시물 수 / Documents a page</summary>
        public int viewCount;
        /// <summary>전체 게시물 수 / Documents on all pages</summary>
        public int totalCount;
        public List<RDocument> result;
    }

    /// <summary>
    /// 게시판 / Documents on boards: write, modify, read, delete, list with paging, comments (documents with a parent),
    /// attachments and link users. The calls that change a document's files or link users also change the RDocument given.
    /// </summary>
    [Controller("Doc")]
    public class RDocumentController : BaseController
    {
        /// <summary>Recent and Latest name the same order: newest first.</summary>
        public enum OrderBy
        {
            Recent = 0,
            Latest = Recent,
            CREATE_DATE_ASC = 1,
        }

        public RDocumentController(RApp app) : base(app) { }

        /// <summary>
        /// 글쓰기 / Writes a document, or a comment when parentId names a document on the same board.
        /// </summary>
        public Task<MinezaResponse<RDocument>> Write(string boardId, string subject, string content, PublicPolicy policy = PublicPolicy.All,
            string summary = null, string thumbnail = null, string parentId = null)
        {
            var form = Fields(subject, content, policy, summary, thumbnail);
            if (parentId != null) form.Add("parentId", parentId);
            return PostAuthAsync<RDocument>(API_URI + "/" + Escape(boardId), form);
        }

        /// <summary>
        /// 글수정 / Changes the given fields (null keeps a field), then attaches the files given.
        /// </summary>
        public async Task<MinezaResponse<RDocument>> Modify(string boardId, string id, string subject, string content, PublicPolicy? policy,
            string summary, string thumbnail, IList<IWritableContent> files = null)
        {
            var response = await PatchAuthAsync<RDocument>(DocUri(boardId, id), Fields(subject, content, policy, summary, thumbnail));
            for (int i = 0; response && files != null && i < files.Count; i++)
            {
                var added = await AddAttachment(response.Result, files[i]);
                if (!added)
                    response.SetStatus(added);
            }
            return response;
        }

        /// <summary>
        /// 글수정 / Changes the given fields of the document, and the RDocument given with them.
        /// </summary>
        public async Task<MinezaResponse<RDocument>> Modify(RDocument doc, string subject, string content, PublicPolicy? policy, string summary, string thumbnail)
        {
            var response = await Modify(doc.BoardId, doc.Id, subject, content, policy, summary, thumbnail);
            if (response)
                JsonMapper.ToObjectOverride(response.RawResult.ToJson(), doc);
            return response;
        }

        /// <summary>
        /// 글읽기 / Reads a document; countRead counts the reading, withDetail brings its files and link users.
        /// </summary>
        public Task<MinezaResponse<RDocument>> GetDocument(string boardId, string id, bool countRead = true, bool withDetail = false)
        {
            return GetAuthAsync<RDocument>(DocUri(boardId, id) + $"?read={countRead}&detail={withDetail}");
        }

        public Task<MinezaResponse<RDocument>> GetDocument(RDocument doc, bool countRead = true, bool withDetail = false)
        {
            return GetDocument(doc.BoardId, doc.Id, countRead, withDetail);
        }

        /// <summary>
        /// 글목록 / A page of the board's documents (comments aside) that I may see.
        /// </summary>
        public Task<MinezaResponse<RDocumentList>> GetList(string boardId, int page, int viewCount, OrderBy order = OrderBy.Recent, bool withDetail = false)
        {
            return GetAuthAsync<RDocumentList>(API_URI + "/" + Escape(boardId) + Paging(page, viewCount, order, withDetail));
        }

        /// <summary>
        /// 연동 글목록 / A page of the board's documents that I am a link user of.
        /// </summary>
        public Task<MinezaResponse<RDocumentList>> GetListLink(string boardId, int page, int viewCount, OrderBy order = OrderBy.Recent, bool withDetail = false)
        {
            return GetAuthAsync<RDocumentList>(API_URI + "/" + Escape(boardId) + "/Link" + Paging(page, viewCount, order, withDetail));
        }

        /// <summary>
        /// 댓글목록 / A page of a document's direct comments.
        /// </summary>
        public Task<MinezaResponse<RDocumentList>> GetCommentList(string boardId, string parentId, int page, int viewCount, OrderBy order = OrderBy.Recent, bool withDetail = false)
        {
            return GetAuthAsync<RDocumentList>(DocUri(boardId, parentId) + "/Comments" + Paging(page, viewCount, order, withDetail));
        }

        /// <summary>
        /// 글삭제 / Deletes a document of mine with its comments.
        /// </summary>
        public Task<MinezaResponse> Remove(string boardId, string id)
        {
            return DeleteAuthAsync(DocUri(boardId, id));
        }

        public async Task<MinezaResponse<RDocumentFile>> AddAttachment(RDocument doc, IWritableContent content)
        {
            var form = FormPostContent.Take();
            form.Add("file", content);
            var response = await PostAuthAsync<RDocumentFile>(DocUri(doc.BoardId, doc.Id) + "/File", form);
            if (response)
                (doc.Files ??= new List<RDocumentFile>()).Add(response.Result);
            return response;
        }

        public async Task<MinezaResponse> RemoveAttachment(RDocument doc, RDocumentFile file)
        {
            var response = await DeleteAuthAsync(DocUri(doc.BoardId, doc.Id) + "/File/" + Escape(file.Id));
            if (response)
                doc.Files?.RemoveAll(f => f.Id == file.Id);
            return response;
        }

        /// <summary>
        /// 연동 사용자 추가 / Links a user: DuplicatedField when linked already, InvalidDocumentLinkUserInfo for a malformed id.
        /// </summary>
        public async Task<MinezaResponse<RDocumentLinkUser>> AddLinkUser(RDocument doc, RDocumentLinkUser user)
        {
            var response = await PostAuthAsync<RDocumentLinkUser>(LinkUri(doc, user), FormPostContent.Take());
            if (response)
                (doc.LinkUsers ??= new List<RDocumentLinkUser>()).Add(response.Result);
            return response;
        }

        /// <summary>
        /// 연동 사용자 삭제 / Unlinks a user: DataNotExistServer when not linked, InvalidDocumentLinkUserInfo for a malformed id.
        /// </summary>
        public async Task<MinezaResponse> RemoveLinkUser(RDocument doc, RDocumentLinkUser user)
        {
            var response = await DeleteAuthAsync(LinkUri(doc, user));
            if (response)
                doc.LinkUsers?.RemoveAll(u => u.UserId == user.UserId && u.Type == user.Type);
            return response;
        }

        string DocUri(string boardId, string id) => API_URI + "/" + Escape(boardId) + "/" + Escape(id);

        string LinkUri(RDocument doc, RDocumentLinkUser user) => DocUri(doc.BoardId, doc.Id) + "/Link/" + Escape(user.UserId) + "?type=" + (int)user.Type;

        static string Paging(int page, int viewCount, OrderBy order, bool withDetail) => $"?page={page}&count={viewCount}&order={(int)order}&detail={withDetail}";

        static FormPostContent Fields(string subject, string content, PublicPolicy? policy, string summary, string thumbnail)
        {
            var form = FormPostContent.Take();
            if (subject != null) form.Add("subject", subject);
            if (content != null) form.Add("content", content);
            if (policy != null) form.Add("policy", policy.Value);
            if (summary != null) form.Add("summary", summary);
            if (thumbnail != null) form.Add("thumbnail", thumbnail);
            return form;
        }
    }
}
