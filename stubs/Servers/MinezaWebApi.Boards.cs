// Stand-in for the MINEZA web API, its boards and relations: documents with comments, files and link users; relations and their requests.
using System.Globalization;
using System.Text.Json.Serialization;

namespace Seltevel.Servers;

public sealed partial class MinezaWebApi
{
    sealed class Doc
    {
        public string Id, BoardId, ParentId, UserId, UserName, Subject, Content, Summary, Thumbnail, CreationIp, ModifiedIp;
        public int ReadCount, PublicPolicy;
        public DateTime CreationTime, ModifiedTime;
        public List<FileRec> Files = new();
        public List<Link> LinkUsers = new();
        [JsonIgnore] public long Seq;
    }

    sealed class Link
    {
        public string DocumentId, UserId;
        public int Type;
        public DateTime Date;
    }

    sealed class Relation
    {
        public string UserId, TargetUserId, Name;
        public int Policy;
        public bool IsBlock, IsHidden, IsFollow, IsFriend, IsMaster, IsAlarm, IsSubscribe;
        public DateTime CreationTime, ModifiedTime;
    }

    sealed class Request
    {
        public string UserId, TargetUserId, NameMeToTarget, NameTargetToMe;
        public int Type;
        public DateTime Expires, ModifiedTime;
    }

    const int LinkGood = 1, LinkBad = 2, PolicyAll = 0, PolicyFriend = 1;

    readonly Dictionary<string, Doc> docs = new();
    readonly List<Relation> relations = new();
    readonly List<Request> requests = new();
    long docSeq;

    // ---- documents ------------------------------------------------------------------------------------

    void MapDocuments()
    {
        OnAuth("POST", "/Doc/{board}", (c, me) =>
        {
            if (!seed.Boards.Contains(c.Route("board"))) return Fail("NotFound", "No such board");
            var parentId = c.Field("parentId");
            if (parentId != null && !(docs.TryGetValue(parentId, out var parent) && parent.BoardId == c.Route("board")))
                return Fail("DataNotExistServer", "No such parent on the board");
            var now = DateTime.UtcNow;
            var ip = c.Http.Connection.RemoteIpAddress?.ToString();
            var doc = new Doc
            {
                Id = NewId(), BoardId = c.Route("board"), ParentId = parentId, UserId = me.Id, UserName = me.DisplayName,
                CreationTime = now, ModifiedTime = now, CreationIp = ip, ModifiedIp = ip, Seq = ++docSeq,
            };
            SetDoc(c, doc);
            docs[doc.Id] = doc;
            return Ok(View(doc, true));
        });
        OnAuth("PATCH", "/Doc/{board}/{id}", (c, me) => DocOf(c, me, true, doc =>
        {
            SetDoc(c, doc);
            (doc.ModifiedTime, doc.ModifiedIp) = (DateTime.UtcNow, c.Http.Connection.RemoteIpAddress?.ToString());
            return Ok(View(doc, true));
        }));
        OnAuth("GET", "/Doc/{board}/{id}", (c, me) => DocOf(c, me, false, doc =>
        {
            if (c.Query("read") == "True") doc.ReadCount++;
            return Ok(View(doc, c.Query("detail") == "True"));
        }));
        OnAuth("DELETE", "/Doc/{board}/{id}", (c, me) => DocOf(c, me, true, doc =>
        {
            RemoveDoc(doc);
            return Ok();
        }));
        OnAuth("GET", "/Doc/{board}", (c, me) =>
            Page(c, docs.Values.Where(d => d.BoardId == c.Route("board") && d.ParentId == null && Visible(d, me))));
        OnAuth("GET", "/Doc/{board}/Link", (c, me) =>
            Page(c, docs.Values.Where(d => d.BoardId == c.Route("board") && Visible(d, me) && d.LinkUsers.Any(l => l.UserId == me.Id))));
        OnAuth("GET", "/Doc/{board}/{id}/Comments", (c, me) => DocOf(c, me, false, parent =>
            Page(c, docs.Values.Where(d => d.ParentId == parent.Id && Visible(d, me)))));
        OnAuth("POST", "/Doc/{board}/{id}/File", (c, me) => DocOf(c, me, true, doc =>
        {
            if (c.Files.FirstOrDefault(f => f.Name == "file") is not Upload upload) return Fail("BadRequest", "No file");
            var file = Store(upload, doc.Id);
            doc.Files.Add(file);
            return Ok(file);
        }));
        OnAuth("DELETE", "/Doc/{board}/{id}/File/{file}", (c, me) => DocOf(c, me, true, doc =>
        {
            if (doc.Files.FirstOrDefault(f => f.Id == c.Route("file")) is not FileRec file) return Fail("DataNotExistServer", "No such file");
            doc.Files.Remove(file);
            files.Remove(file.Id);
            return Ok();
        }));
        OnAuth("POST", "/Doc/{board}/{id}/Link/{user}", (c, me) => DocOf(c, me, false, doc => LinkOf(c, doc, (link, type) =>
        {
            if (link != null) return Fail("DuplicatedField", "Linked already");
            link = new Link { DocumentId = doc.Id, UserId = c.Route("user"), Type = type, Date = DateTime.UtcNow };
            doc.LinkUsers.Add(link);
            return Ok(link);
        })));
        OnAuth("DELETE", "/Doc/{board}/{id}/Link/{user}", (c, me) => DocOf(c, me, false, doc => LinkOf(c, doc, (link, type) =>
        {
            if (link == null) return Fail("DataNotExistServer", "Not linked");
            doc.LinkUsers.Remove(link);
            return Ok();
        })));
    }

    /// <summary>Runs the action on the route's document when I may see it (and, to change it, when it is mine).</summary>
    Reply DocOf(Call c, User me, bool mine, Func<Doc, Reply> action)
    {
        if (!docs.TryGetValue(c.Route("id"), out var doc) || doc.BoardId != c.Route("board")) return Fail("DataNotExistServer", "No such document");
        if (!Visible(doc, me) || (mine && doc.UserId != me.Id)) return Refused;
        return action(doc);
    }

    /// <summary>Runs the action on the route's link user (null when not linked) once its id and type are well formed.</summary>
    static Reply LinkOf(Call c, Doc doc, Func<Link, int, Reply> action)
    {
        var userId = c.Route("user");
        if (userId.Length < 8 || !int.TryParse(c.Query("type"), out var type)) return Fail("InvalidDocumentLinkUserInfo", "Not a user id and link type");
        return action(doc.LinkUsers.FirstOrDefault(l => l.UserId == userId && l.Type == type), type);
    }

    static void SetDoc(Call c, Doc doc)
    {
        doc.Subject = c.Field("subject") ?? doc.Subject;
        doc.Content = c.Field("content") ?? doc.Content;
        doc.Summary = c.Field("summary") ?? doc.Summary;
        doc.Thumbnail = c.Field("thumbnail") ?? doc.Thumbnail;
        if (int.TryParse(c.Field("policy"), out var policy)) doc.PublicPolicy = policy;
    }

    void RemoveDoc(Doc doc)
    {
        foreach (var child in docs.Values.Where(d => d.ParentId == doc.Id).ToList()) RemoveDoc(child);
        foreach (var file in doc.Files) files.Remove(file.Id);
        docs.Remove(doc.Id);
    }

    bool Visible(Doc doc, User me) =>
        doc.UserId == me.Id || doc.PublicPolicy == PolicyAll || (doc.PublicPolicy == PolicyFriend && RelationOf(doc.UserId, me.Id)?.IsFriend == true);

    int CommentCount(Doc doc) => docs.Values.Where(d => d.ParentId == doc.Id).Sum(d => 1 + CommentCount(d));

    object View(Doc d, bool detail) => new
    {
        d.Id, d.BoardId, d.ParentId, d.UserId, d.UserName, d.Subject, d.Content, d.Summary, d.Thumbnail,
        CommentCount = CommentCount(d), d.ReadCount,
        GoodCount = d.LinkUsers.Count(l => l.Type == LinkGood), BadCount = d.LinkUsers.Count(l => l.Type == LinkBad),
        d.PublicPolicy, d.CreationTime, d.ModifiedTime, d.CreationIp, d.ModifiedIp,
        Files = detail ? d.Files : null, LinkUsers = detail ? d.LinkUsers : null,
    };

    /// <summary>One page (from 0) of the documents, newest first unless order is 1.</summary>
    Reply Page(Call c, IEnumerable<Doc> found)
    {
        if (!int.TryParse(c.Query("page"), out var page) || !int.TryParse(c.Query("count"), out var count) || page < 0 || count < 1)
            return Fail("BadRequest", "A page from 0 and a count from 1 are needed");
        var all = (c.Query("order") == "1" ? found.OrderBy(d => d.Seq) : found.OrderByDescending(d => d.Seq)).ToList();
        var detail = c.Query("detail") == "True";
        return Ok(new { page, viewCount = count, totalCount = all.Count, result = all.Skip(page * count).Take(count).Select(d => View(d, detail)).ToList() });
    }

    // ---- relations ------------------------------------------------------------------------------------

    void MapRelations()
    {
        OnAuth("GET", "/Rel/{id}", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            var since = ParseDate(c.Query("t")) is DateTime t ? DateTime.SpecifyKind(t, DateTimeKind.Utc) : DateTime.MinValue;
            var changed = relations.Where(r => r.ModifiedTime >= since).ToList();
            return Ok(new
            {
                reqTime = DateTime.UtcNow,
                follow = changed.Where(r => r.UserId == user.Id).ToDictionary(r => r.TargetUserId),
                follower = changed.Where(r => r.TargetUserId == user.Id).ToDictionary(r => r.UserId),
            });
        });
        OnAuth("GET", "/Rel/{id}/Request", (c, me) => RequestList(c, me));
        OnAuth("GET", "/Rel/{id}/Response", (c, me) => RequestList(c, me));
        OnAuth("POST", "/Rel/{id}/Request/{target}", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            var target = c.Route("target");
            if (!users.ContainsKey(target) || target == user.Id) return Fail("NotFound", "No such user to ask");
            if (requests.Any(r => r.UserId == user.Id && r.TargetUserId == target)) return Fail("DuplicatedField", "Asked already");
            var request = new Request
            {
                UserId = user.Id, TargetUserId = target, NameTargetToMe = c.Field("ntm"), NameMeToTarget = c.Field("ntt"),
                Type = int.TryParse(c.Field("type"), out var type) ? type : 0,
                Expires = ParseDate(c.Field("exp"))?.ToUniversalTime() ?? DateTime.UtcNow.AddMonths(1), ModifiedTime = DateTime.UtcNow,
            };
            requests.Add(request);
            return Ok(request);
        });
        OnAuth("PATCH", "/Rel/{id}/Response/{requester}", (c, me) =>
        {
            requests.RemoveAll(r => r.Expires < DateTime.UtcNow);
            var request = requests.FirstOrDefault(r => r.TargetUserId == c.Route("id") && r.UserId == c.Route("requester"));
            if (request == null) return Fail("DataNotExistServer", "No such request");
            var type = c.Query("type");
            var answerer = type == "Cancel" ? request.UserId : request.TargetUserId;
            if (type != "Accept" && type != "Deny" && type != "Cancel") return Fail("BadRequest", "Accept, Deny or Cancel");
            if (Managed(me, answerer) == null) return Refused;
            requests.Remove(request);
            if (type == "Accept") Befriend(request.UserId, request.TargetUserId, request.NameTargetToMe, request.NameMeToTarget);
            return Ok();
        });
        OnAuth("PATCH", "/Rel/{id}/{kind}/{target}", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            if (!users.ContainsKey(c.Route("target"))) return Fail("NotFound", "No such user");
            var relation = RelationOf(user.Id, c.Route("target")) ?? NewRelation(user.Id, c.Route("target"), "");
            var active = c.Query("Active") == "True";
            switch (c.Route("kind"))
            {
                case "Follow": relation.IsFollow = active; break;
                case "Alarm": relation.IsAlarm = active; break;
                case "Subscribe": relation.IsSubscribe = active; break;
                case "Block": relation.IsBlock = active; break;
                case "Hide": relation.IsHidden = active; break;
                default: return Fail("BadRequest", "Follow, Alarm, Subscribe, Block or Hide");
            }
            relation.ModifiedTime = DateTime.UtcNow;
            return Ok(relation);
        });
        OnAuth("GET", "/Rel/SignIn/{target}", (c, me) =>
        {
            if (!(IsMaster(me.Id, c.Route("target")) && users.TryGetValue(c.Route("target"), out var child))) return Refused;
            var session = new Session { Id = NewId(), UserId = child.Id };
            sessions[session.Id] = session;
            SetCookie(c.Http, session, true);
            return Ok(child);
        });
    }

    Reply RequestList(Call c, User me) => Managed(me, c.Route("id")) is User user
        ? Ok(new { Request = requests.Where(r => r.UserId == user.Id).ToList(), Response = requests.Where(r => r.TargetUserId == user.Id).ToList() })
        : Refused;

    Relation RelationOf(string userId, string targetUserId) => relations.FirstOrDefault(r => r.UserId == userId && r.TargetUserId == targetUserId);

    bool IsMaster(string masterId, string userId) => RelationOf(userId, masterId)?.IsMaster == true;

    Relation NewRelation(string userId, string targetUserId, string name)
    {
        var relation = new Relation { UserId = userId, TargetUserId = targetUserId, Name = name, Policy = PolicyAll, CreationTime = DateTime.UtcNow };
        relations.Add(relation);
        return relation;
    }

    /// <summary>Makes two users friends, each row with the name its user gives the other, and the target the user's master.</summary>
    void Befriend(string userId, string targetUserId, string nameOfTarget, string nameOfUser)
    {
        foreach (var (from, to, name) in new[] { (userId, targetUserId, nameOfTarget), (targetUserId, userId, nameOfUser) })
        {
            var relation = RelationOf(from, to) ?? NewRelation(from, to, name);
            (relation.Name, relation.Policy, relation.IsFriend, relation.ModifiedTime) = (name, PolicyFriend, true, DateTime.UtcNow);
            if (from == userId) relation.IsMaster = true;
        }
    }
}
