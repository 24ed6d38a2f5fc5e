// Stand-in for the MINEZA web API: cookie sessions, accounts, user properties, app properties, documents, relations, items and room entries, in memory.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Seltevel.Servers;

/// <summary>
/// The MINEZA web API on 127.0.0.1. Every reply is {"status", "message", "result"} with a ResultStatus name; the session is
/// the "sid" cookie (persistent after a sign-in that asks for it). Seed data (app properties, the property schema, the
/// boards, the item catalogue) come from mineza-seed.json. Status rules: Unauthorized = no one signed in;
/// NormalAccessFailed = not allowed (another's data, a key the client may not read, a wrong password); DisableField = a key
/// the client may not edit; NotFound = no such user, board or key; DataNotExistServer = no such document, file, link or
/// request; DuplicatedField = taken already; InvalidDocumentLinkUserInfo = a link user id shorter than 8 characters.
/// </summary>
public sealed partial class MinezaWebApi : IDisposable
{
    sealed record Reply(string Status, object Result = null, string Message = null);

    sealed class Seed
    {
        public Dictionary<string, string> App { get; set; }
        public List<Header> Properties { get; set; }
        public List<string> Boards { get; set; }
        public List<SeedDoc> Documents { get; set; } = new();
        public JsonArray Items { get; set; }
    }

    sealed record SeedDoc(string BoardId, string UserName, string Subject, string Content);

    sealed class Header
    {
        public string Key { get; set; }
        public string Type { get; set; }
        public bool ClientEditable { get; set; } = true;
        public bool ClientReadable { get; set; } = true;
        public int PublicPolicy { get; set; }
        public string DefaultValue { get; set; }
        public string Description { get; set; }
    }

    sealed class Session
    {
        public string Id, UserId;
        public Device Device;
    }

    sealed class Device
    {
        public string Id, AppId, AppVersion, Os, Dev, App, Meta;
        public DateTime Begun, Seen;
        public List<string[]> Events = new();
    }

    sealed class User
    {
        public string Id, UserName, Email, DisplayName, PhotoUrl;
        public bool HasPassword;
        public int? Gender;
        public DateTime? BirthDay;
        public Dictionary<string, int> Wallet = new();
        [JsonIgnore] public string Password;
        [JsonIgnore] public Dictionary<string, string> Props = new();
        [JsonIgnore] public List<int> Items = new();
        [JsonIgnore] public List<float> Weights = new();
    }

    sealed class FileRec
    {
        public string Id, OwnerId, FileName, Path, Url, MimeType;
        public int Size, Width, Height;
        public DateTime CreationTime;
        [JsonIgnore] public byte[] Data;
    }

    /// <summary>A part of the request's form that is a file, read before the call runs.</summary>
    sealed record Upload(string Name, string FileName, string MimeType, byte[] Data);

    /// <summary>One request: its session, form, files, route and query.</summary>
    sealed class Call
    {
        public HttpContext Http;
        public IFormCollection Form;
        public List<Upload> Files;
        public Session Session;
        public string Route(string name) => (string)Http.Request.RouteValues[name];
        public string Query(string name) => Http.Request.Query.TryGetValue(name, out var v) ? v.ToString() : null;
        public string Field(string name) => Form != null && Form.TryGetValue(name, out var v) ? v.ToString() : null;
        public string[] Fields(string name) => Form != null && Form.TryGetValue(name, out var v) ? v.ToArray() : [];
    }

    static readonly JsonSerializerOptions s_Json = new() { IncludeFields = true };

    readonly WebApplication web;
    readonly object gate = new();
    readonly Seed seed;
    readonly Dictionary<string, Session> sessions = new();
    readonly Dictionary<string, User> users = new();
    readonly Dictionary<string, FileRec> files = new();
    readonly Dictionary<string, (string UserId, string RoomId)> joins = new();

    public int Port { get; }
    public Uri Address => new($"http://127.0.0.1:{Port}/");
    /// <summary>The room server's port, which a room entry names.</summary>
    public int RoomPort { get; set; }
    /// <summary>Seconds between a device session's heartbeats, as told to the client.</summary>
    public int SessionInterval { get; set; } = 60;
    public int UserCount { get { lock (gate) return users.Count; } }

    public MinezaWebApi(int port, int roomPort)
    {
        RoomPort = roomPort;
        seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mineza-seed.json")));
        foreach (var d in seed.Documents)
        {
            var doc = new Doc { Id = NewId(), BoardId = d.BoardId, UserId = "", UserName = d.UserName, Subject = d.Subject, Content = d.Content, CreationTime = DateTime.UtcNow, ModifiedTime = DateTime.UtcNow, Seq = ++docSeq };
            docs[doc.Id] = doc;
        }
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        web = builder.Build();
        MapAccounts();
        MapProperties();
        MapDocuments();
        MapRelations();
        web.StartAsync().GetAwaiter().GetResult();
        Port = new Uri(web.Urls.First()).Port;
    }

    /// <summary>The user and room a room entry's access token was given for, or null.</summary>
    public (string UserId, string RoomId)? Join(string accessToken)
    {
        lock (gate) return joins.TryGetValue(accessToken, out var join) ? join : null;
    }

    /// <summary>The catalogue entries of the user's init items (its avatar and parts) and its body weights.</summary>
    public (JsonNode[] Items, float[] Weights) InitItems(string userId)
    {
        lock (gate)
            return users.TryGetValue(userId, out var user)
                ? (user.Items.Select(id => seed.Items.First(i => (int)i["Id"] == id)).ToArray(), user.Weights.ToArray())
                : ([], []);
    }

    /// <summary>The catalogue entry whose item has the id (a part's ClassId names its avatar base), or null.</summary>
    public JsonNode CatalogueItem(string itemId)
    {
        lock (gate) return seed.Items.FirstOrDefault(i => (string)i["Item"]["Id"] == itemId);
    }

    /// <summary>Ends when the host is told to stop (Ctrl+C, SIGTERM).</summary>
    public Task WaitForShutdownAsync() => web.WaitForShutdownAsync();

    /// <summary>Stops at once, off the caller's context (a test's main thread may be the one that would run the continuations).</summary>
    public void Dispose() => Task.Run(async () =>
    {
        await web.StopAsync(new CancellationTokenSource(TimeSpan.FromSeconds(1)).Token);
        await web.DisposeAsync();
    }).GetAwaiter().GetResult();

    // ---- plumbing -----------------------------------------------------------------------------------

    static Reply Ok(object result = null) => new("Success", result);
    static Reply Fail(string status, string message) => new(status, null, message);
    static readonly Reply Unauthorized = Fail("Unauthorized", "Not signed in");
    static readonly Reply Refused = Fail("NormalAccessFailed", "Not allowed");
    static string NewId() => Guid.NewGuid().ToString("N");

    void On(string verb, string pattern, Func<Call, Reply> handler)
    {
        web.MapMethods(pattern, [verb], async http =>
        {
            var call = new Call { Http = http, Files = new() };
            if (http.Request.HasFormContentType)
            {
                call.Form = await http.Request.ReadFormAsync();
                foreach (var file in call.Form.Files)
                {
                    using var data = new MemoryStream();
                    await file.CopyToAsync(data);
                    call.Files.Add(new Upload(file.Name, file.FileName, file.ContentType, data.ToArray()));
                }
            }
            Reply reply;
            lock (gate)
            {
                call.Session = SessionOf(http);
                reply = handler(call);
            }
            http.Response.ContentType = "application/json";
            await http.Response.WriteAsync(JsonSerializer.Serialize(new { status = reply.Status, message = reply.Message, result = reply.Result }, s_Json));
        });
    }

    /// <summary>A call that needs a signed-in user.</summary>
    void OnAuth(string verb, string pattern, Func<Call, User, Reply> handler) =>
        On(verb, pattern, call => call.Session.UserId != null && users.TryGetValue(call.Session.UserId, out var me) ? handler(call, me) : Unauthorized);

    Session SessionOf(HttpContext http)
    {
        if (http.Request.Cookies.TryGetValue("sid", out var id) && sessions.TryGetValue(id, out var session))
            return session;
        session = new Session { Id = NewId() };
        sessions[session.Id] = session;
        SetCookie(http, session, false);
        return session;
    }

    static void SetCookie(HttpContext http, Session session, bool persistent) =>
        http.Response.Cookies.Append("sid", session.Id, new CookieOptions { Path = "/", HttpOnly = true, Expires = persistent ? DateTimeOffset.UtcNow.AddDays(30) : null });

    static void SignIn(Call call, User user, bool persistent)
    {
        call.Session.UserId = user.Id;
        if (persistent) SetCookie(call.Http, call.Session, true);
    }

    /// <summary>The user an id names ("me" = the signed-in one) when it is me or a child of mine, else null.</summary>
    User Managed(User me, string id)
    {
        id = id == "me" ? me.Id : id;
        return users.TryGetValue(id, out var user) && (user == me || IsMaster(me.Id, user.Id)) ? user : null;
    }

    FileRec Store(Upload upload, string ownerId)
    {
        var data = upload.Data;
        bool png = data.Length > 24 && data[0] == 137 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
        var file = new FileRec
        {
            Id = NewId(), OwnerId = ownerId, FileName = upload.FileName, MimeType = upload.MimeType, Size = data.Length, Data = data,
            Width = png ? BigEndian(data, 16) : 0, Height = png ? BigEndian(data, 20) : 0, CreationTime = DateTime.UtcNow,
        };
        file.Path = "Files/" + file.Id;
        file.Url = new Uri(Address, file.Path).ToString();
        files[file.Id] = file;
        return file;
    }

    static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];

    static DateTime? ParseDate(string text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date) ? date : null;

    // ---- session, app, accounts, items, rooms --------------------------------------------------------

    void MapAccounts()
    {
        On("POST", "/Session", c =>
        {
            var did = c.Field("did");
            var device = c.Session.Device = new Device
            {
                Id = string.IsNullOrEmpty(did) ? NewId() : did, AppId = c.Field("aid"), AppVersion = c.Field("av"),
                Os = c.Field("os"), Dev = c.Field("dev"), App = c.Field("app"), Meta = c.Field("meta"), Begun = DateTime.UtcNow,
            };
            return Ok(new { interval = SessionInterval, deviceId = device.Id });
        });
        On("PATCH", "/Session", c =>
        {
            if (c.Session.Device == null) return Fail("NotFound", "No device session");
            c.Session.Device.Seen = DateTime.UtcNow;
            return Ok();
        });
        On("PUT", "/Session", c =>
        {
            if (c.Session.Device == null) return Fail("NotFound", "No device session");
            if (string.IsNullOrWhiteSpace(c.Field("c")) || string.IsNullOrWhiteSpace(c.Field("a")) || string.IsNullOrWhiteSpace(c.Field("n")))
                return Fail("BadRequest", "An event needs a category, an action and a name");
            c.Session.Device.Events.Add([c.Field("c"), c.Field("a"), c.Field("n"), c.Field("v")]);
            return Ok();
        });
        On("GET", "/App", c => Ok(seed.App));
        web.MapGet("/Files/{id}", http =>
        {
            FileRec file;
            lock (gate) files.TryGetValue((string)http.Request.RouteValues["id"], out file);
            if (file == null) { http.Response.StatusCode = 404; return Task.CompletedTask; }
            http.Response.ContentType = file.MimeType ?? "application/octet-stream";
            return http.Response.Body.WriteAsync(file.Data).AsTask();
        });

        On("POST", "/User/SignUp", c =>
        {
            string userName = c.Field("userName") ?? c.Field("email"), password = c.Field("password");
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password)) return Fail("BadRequest", "An id and a password are needed");
            if (Taken(userName) || Taken(c.Field("email"))) return Fail("DuplicatedField", "The id is taken");
            var user = NewUser(c, userName);
            (user.Email, user.Password, user.HasPassword) = (c.Field("email"), password, true);
            SignIn(c, user, c.Field("persistent") == "True");
            return Ok(user);
        });
        On("POST", "/User/SignUpAnonymous", c =>
        {
            var user = NewUser(c, null);
            SignIn(c, user, c.Field("persistent") == "True");
            return Ok(user);
        });
        On("GET", "/User/Valid", c =>
            string.IsNullOrEmpty(c.Query("email")) ? Fail("BadRequest", "No id") : Taken(c.Query("email")) ? Fail("DuplicatedField", "The id is taken") : Ok());
        On("POST", "/User/SignIn", c =>
        {
            var user = users.Values.FirstOrDefault(u => u.HasPassword && (Same(u.UserName, c.Field("email")) || Same(u.Email, c.Field("email"))));
            if (user == null || user.Password != c.Field("password")) return Fail("NormalAccessFailed", "Wrong id or password");
            SignIn(c, user, c.Field("persistent") == "True");
            return Ok(user);
        });
        On("POST", "/User/SignOut", c =>
        {
            c.Session.UserId = null;
            return Ok();
        });
        OnAuth("GET", "/User/{id}", (c, me) => Managed(me, c.Route("id")) is User user ? Ok(user) : Refused);
        OnAuth("PATCH", "/User/{id}", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            SetProfile(c, user);
            return Ok(user);
        });
        OnAuth("POST", "/User/{id}/Sub", (c, me) =>
        {
            if (Managed(me, c.Route("id")) != me) return Refused;
            var child = NewUser(c, null);
            Befriend(child.Id, me.Id, me.DisplayName, child.DisplayName);
            return Ok(child);
        });
        OnAuth("POST", "/User/{id}/Convert", (c, me) =>
        {
            if (Managed(me, c.Route("id")) != me) return Refused;
            string email = c.Field("email"), password = c.Field("password");
            if (me.HasPassword) return Fail("BadRequest", "The account has a password already");
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Fail("BadRequest", "An e-mail and a password are needed");
            if (Taken(email)) return Fail("DuplicatedField", "The e-mail is taken");
            (me.UserName, me.Email, me.Password, me.HasPassword) = (email, email, password, true);
            return Ok(me);
        });
        OnAuth("DELETE", "/User/{id}", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            if (c.Query("name") != user.DisplayName) return Fail("BadRequest", "The display name does not match");
            users.Remove(user.Id);
            relations.RemoveAll(r => r.UserId == user.Id || r.TargetUserId == user.Id);
            requests.RemoveAll(r => r.UserId == user.Id || r.TargetUserId == user.Id);
            foreach (var session in sessions.Values.Where(s => s.UserId == user.Id)) session.UserId = null;
            return Ok();
        });
        OnAuth("POST", "/User/{id}/Photo", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            if (c.Files.FirstOrDefault(f => f.Name == "photo") is not Upload photo) return Fail("BadRequest", "No photo");
            user.PhotoUrl = Store(photo, user.Id).Url;
            return Ok(user);
        });

        On("GET", "/Item/Init", c => Ok(seed.Items));
        OnAuth("POST", "/Item/{id}/Init", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            var catalogue = seed.Items.Select(i => (int)i["Id"]).ToHashSet();
            var items = c.Fields("items").Select(v => int.TryParse(v, out var id) ? id : -1).ToList();
            var weights = c.Fields("weights").Select(v => float.TryParse(v, CultureInfo.InvariantCulture, out var w) ? w : float.NaN).ToList();
            if (items.Any(id => !catalogue.Contains(id))) return Fail("BadRequest", "An item is not in the catalogue");
            if (weights.Any(float.IsNaN)) return Fail("BadRequest", "A weight is not a number");
            (user.Items, user.Weights) = (items, weights);
            return Ok();
        });
        OnAuth("POST", "/Item/{id}/Image", (c, me) =>
        {
            var images = c.Files.Where(f => f.Name == "image").ToList();
            return images.Count == 0 ? Fail("BadRequest", "No image") : Ok(images.Select(i => Store(i, me.Id).Url).ToList());
        });

        OnAuth("GET", "/Game/{id}/Join", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            var token = NewId();
            joins[token] = (user.Id, c.Query("room") ?? "");
            return Ok(new { AccessToken = token, ServerIp = "127.0.0.1", ServerPort = RoomPort });
        });
    }

    static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    bool Taken(string id) => users.Values.Any(u => Same(u.UserName, id) || Same(u.Email, id));

    User NewUser(Call call, string userName)
    {
        var user = new User { Id = NewId() };
        user.UserName = userName ?? "anonymous-" + user.Id;
        SetProfile(call, user);
        users[user.Id] = user;
        return user;
    }

    /// <summary>Takes the profile fields sent (display name, gender, birthday to the second); the others stay.</summary>
    static void SetProfile(Call call, User user)
    {
        if (call.Field("displayName") is string name) user.DisplayName = name;
        if (int.TryParse(call.Field("gender"), out var gender)) user.Gender = gender;
        if (ParseDate(call.Field("birthDay")) is DateTime birthDay) user.BirthDay = birthDay.AddTicks(-(birthDay.Ticks % TimeSpan.TicksPerSecond));
    }

    // ---- user properties ------------------------------------------------------------------------------

    void MapProperties()
    {
        OnAuth("GET", "/Prop/{id}", (c, me) => Managed(me, c.Route("id")) is User user
            ? Ok(new { headers = seed.Properties, values = user.Props.Where(p => HeaderOf(p.Key).ClientReadable).ToDictionary() })
            : Refused);
        OnAuth("PUT", "/Prop/{id}", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            var values = new Dictionary<string, string>();
            foreach (var key in c.Form?.Keys ?? [])
            {
                if (Editable(key) is Reply refused) return refused;
                if (Canonical(HeaderOf(key).Type, c.Field(key)) is not string value) return Fail("BadRequest", $"{key} is not a {HeaderOf(key).Type}");
                values[key] = value;
            }
            foreach (var pair in values) user.Props[pair.Key] = pair.Value;
            return Ok(values.Where(p => HeaderOf(p.Key).ClientReadable).ToDictionary());
        });
        OnAuth("DELETE", "/Prop/{id}", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            var keys = c.Http.Request.Query["keys"].ToArray();
            if (keys.Select(Editable).FirstOrDefault(r => r != null) is Reply refused) return refused;
            foreach (var key in keys) user.Props.Remove(key);
            return Ok();
        });
        OnAuth("PATCH", "/Prop/{id}/{key}/Increase", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            var key = c.Route("key");
            if (Editable(key) is Reply refused) return refused;
            var header = HeaderOf(key);
            var current = user.Props.GetValueOrDefault(key, header.DefaultValue);
            var by = c.Query("v");
            var inv = CultureInfo.InvariantCulture;
            string sum = header.Type switch
            {
                "Int" when int.TryParse(by, inv, out var n) => (int.Parse(current, inv) + n).ToString(inv),
                "Long" when long.TryParse(by, inv, out var n) => (long.Parse(current, inv) + n).ToString(inv),
                "Float" when float.TryParse(by, inv, out var n) => (float.Parse(current, inv) + n).ToString("R", inv),
                "Double" when double.TryParse(by, inv, out var n) => (double.Parse(current, inv) + n).ToString("R", inv),
                _ => null,
            };
            if (sum == null) return Fail("BadRequest", $"{key} can't be increased by {by}");
            user.Props[key] = sum;
            return Ok(header.ClientReadable ? new Dictionary<string, string> { [key] = sum } : null);
        });
        OnAuth("GET", "/Prop/{id}/{key}", (c, me) =>
        {
            if (Managed(me, c.Route("id")) is not User user) return Refused;
            var header = HeaderOf(c.Route("key"));
            if (header == null) return Fail("NotFound", "No such key");
            if (!header.ClientReadable) return Fail("NormalAccessFailed", $"{header.Key} is not readable");
            return Ok(new Dictionary<string, string> { [header.Key] = user.Props.GetValueOrDefault(header.Key, header.DefaultValue) });
        });
    }

    Header HeaderOf(string key) => seed.Properties.FirstOrDefault(h => h.Key == key);

    Reply Editable(string key) => HeaderOf(key) switch
    {
        null => Fail("NotFound", $"No key {key}"),
        { ClientEditable: false } => Fail("DisableField", $"{key} is not editable"),
        _ => null,
    };

    /// <summary>The value written the one way the server keeps it, or null when it is not of the type.</summary>
    static string Canonical(string type, string text)
    {
        var inv = CultureInfo.InvariantCulture;
        return type switch
        {
            "Int" => int.TryParse(text, inv, out var i) ? i.ToString(inv) : null,
            "Long" => long.TryParse(text, inv, out var l) ? l.ToString(inv) : null,
            "Float" => float.TryParse(text, inv, out var f) ? f.ToString("R", inv) : null,
            "Double" => double.TryParse(text, inv, out var d) ? d.ToString("R", inv) : null,
            "Bool" => bool.TryParse(text, out var b) ? (b ? "true" : "false") : null,
            _ => text ?? "",
        };
    }
}
