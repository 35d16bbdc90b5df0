// Stand-in for the content API server (Strapi-v4 style): an in-memory ASP.NET Core minimal API serving the client's
// routes under /api/. Sign-in providers are outside services, not rebuilt: they answer "This provider is
// disabled". Mail is not sent: it is printed to the console and kept in Mails.
using System.Text.Json.Nodes;
using static Microsoft.AspNetCore.Http.Results;

await ContentApi.Build(args).RunAsync();

public static class ContentApi
{
    public static readonly List<string> Mails = [];

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var api = app.MapGroup("/api");
        var content = new Dictionary<string, Store> { ["main-banners"] = new(), ["partner-offers"] = new() };
        Store files = new(), users = new(), roles = new();
        var links = new HashSet<(JsonObject, string)>(); // entry attributes that hold linked file ids
        var tokens = new Dictionary<string, int>(); // "{Bearer|reset|confirm} {token}" to user ids
        var (notFound, unauthorized, ok) = (Error(404, "Not Found"), Error(401, "Missing or invalid credentials"), Json(new { ok = true }));
        var entries = $"/{{type:regex(^({string.Join('|', content.Keys)})$)}}";

        JsonNode? File(JsonNode? id) => files.TryGetValue((int)id!, out var file) ? new JsonObject { ["id"] = (int)id!, ["attributes"] = file.DeepClone() } : null;
        JsonObject Entry(int id, JsonObject attributes, string[]? fields = null, string[]? populate = null)
        {
            var kept = new JsonObject();
            foreach (var (key, value) in attributes)
            {
                var expand = links.Contains((attributes, key)) && populate?.Any(p => p is "*" || p == key) == true;
                if (expand || (fields?.Contains(key) ?? true))
                    kept[key] = expand ? new JsonObject { ["data"] = value is JsonArray ids ? new JsonArray(ids.Select(File).ToArray()) : File(value) } : value?.DeepClone();
            }
            return new JsonObject { ["id"] = id, ["attributes"] = kept };
        }
        IResult One(int id, JsonObject attributes) => Json(new { data = Entry(id, attributes), meta = new { } });

        api.MapGet(entries, (string type, HttpRequest request) =>
        {
            var query = request.Query;
            var list = content[type].Where(e => ((string?)e.Value["locale"] ?? "en") == ((string?)query["locale"] ?? "en")).ToList();
            foreach (var (key, value) in query.Where(p => p.Key.StartsWith("filters[")))
            {
                // Only $eq is accepted and any other operator is a 400; Strapi v4 also supports
                // operators such as $ne, $lt and $contains.
                if (key[8..^1].Split("][") is not [var field, "$eq"]) return Error(400, $"Invalid filter {key}");
                list.RemoveAll(e => e.Value[field]?.ToString() != value);
            }
            var sort = $"{query["sort"]}".Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split(':'));
            list.Sort((x, y) => sort.Select(s => Compare(x.Value[s[0]], y.Value[s[0]]) * (s is [_, "desc"] ? -1 : 1)).Append(x.Key - y.Key).First(c => c != 0));

            int? Number(string key) => int.TryParse(query[$"pagination[{key}]"], out var n) ? n : null;
            int page = Number("page") ?? 1, size = Number("pageSize") ?? 25, total = list.Count;
            var offset = Number("start") != null || Number("limit") != null;
            int start = offset ? Number("start") ?? 0 : (page - 1) * size, limit = offset ? Number("limit") ?? 25 : size;
            JsonObject pagination = offset ? new() { ["start"] = start, ["limit"] = limit } : new() { ["page"] = page, ["pageSize"] = size };
            if (query["pagination[withCount]"] != "false") pagination["total"] = total;
            if (!offset && pagination["total"] != null) pagination["pageCount"] = (total + size - 1) / size;
            var rows = list.Skip(start).Take(limit < 0 ? total : limit);
            string[]? fields = query["fields"].FirstOrDefault()?.Split(','), populate = query["populate"].FirstOrDefault()?.Split(',');
            return Json(new { data = rows.Select(e => Entry(e.Key, e.Value, fields, populate)), meta = new { pagination } });
        });
        api.MapPost(entries, (string type, JsonObject body) =>
        {
            var attributes = Merge([], body["data"] as JsonObject);
            return One(content[type].Add(attributes), attributes);
        });
        api.MapGet(entries + "/{id:int}", (string type, int id) => content[type].TryGetValue(id, out var attributes) ? One(id, attributes) : notFound);
        api.MapPut(entries + "/{id:int}", (string type, int id, JsonObject body) =>
            content[type].TryGetValue(id, out var attributes) ? One(id, Merge(attributes, body["data"] as JsonObject)) : notFound);
        api.MapDelete(entries + "/{id:int}", (string type, int id) => content[type].Remove(id) ? Json(id) : notFound);

        // The url is built from the folder and the original file name; Strapi v4 stores uploads
        // under a generated hash-based name.
        JsonObject Describe(JsonObject file, IFormFile upload)
        {
            (file["name"], file["mime"], file["size"], file["url"]) = (upload.FileName, upload.ContentType, upload.Length / 1000.0, $"/uploads/{file["folder"]}{upload.FileName}");
            return file;
        }
        api.MapPost("/upload", async (HttpRequest request, int? id) =>
        {
            var form = await request.ReadFormAsync();
            if (id != null)
            {
                if (!files.TryGetValue(id.Value, out var file)) return notFound;
                if (form.Files.GetFile("files") is { } upload) Describe(file, upload);
                return Json(new[] { Merge(file, JsonNode.Parse(form["fileInfo"].FirstOrDefault() ?? "{}") as JsonObject) });
            }
            var folder = $"{form["path"]}".Trim('/') is { Length: > 0 } path ? path + "/" : "";
            var ids = form.Files.GetFiles("files").Select(upload => files.Add(Describe(new() { ["folder"] = folder }, upload), true)).ToList();
            // "api::main-banner.main-banner" is "main-banners"
            var type = $"{form["ref"]}".Split("::")[^1].Split('.')[0] + "s";
            if (form["field"].FirstOrDefault() is { } field && content.TryGetValue(type, out var store) && int.TryParse(form["refId"], out var refId) && store.TryGetValue(refId, out var entry))
            {
                entry[field] = ids.Count == 1 ? ids[0] : new JsonArray(ids.Select(i => (JsonNode)i).ToArray());
                links.Add((entry, field));
            }
            return Json(ids.Select(i => files[i]));
        });
        api.MapGet("/upload/files", () => Json(files.Values));
        api.MapGet("/upload/files/{id:int}", (int id) => files.TryGetValue(id, out var file) ? Json(file) : notFound);
        api.MapDelete("/upload/files/{id:int}", (int id) => files.Remove(id, out var file) ? Json(file) : notFound);

        foreach (var name in new[] { "Authenticated", "Public" })
            roles.Add(new JsonObject { ["name"] = name, ["description"] = "Default role", ["type"] = name.ToLower() }, true);
        string[] userFields = ["username", "email", "password"];
        JsonObject Public(JsonObject user) { var copy = user.DeepClone().AsObject(); copy.Remove("password"); return copy; }
        JsonObject? Me(HttpRequest request) => tokens.TryGetValue($"{request.Headers.Authorization}", out var id) ? users.GetValueOrDefault(id) : null;
        JsonObject? Find(JsonNode? value, string key = "email") => users.Values.FirstOrDefault(u => value != null && $"{u[key]}" == $"{value}");
        string? Invalid(JsonObject body, int self = 0) =>
            self == 0 && userFields.FirstOrDefault(key => body[key] is null) is { } missing ? $"{missing} must be defined"
            : userFields[..2].Any(key => Find(body[key], key) is { } other && (int)other["id"]! != self) ? "Email or Username are already taken" : null;
        // Passwords are kept and compared as plain text here; Strapi v4 stores bcrypt hashes.
        JsonObject NewUser(JsonObject body) => users[users.Add(Merge(new() { ["provider"] = "local", ["confirmed"] = false }, body, userFields), true)];

        api.MapGet("/users-permissions/permissions", () => Json(new
        {
            permissions = content.Keys.Select(type => type[..^1]).ToDictionary(name => $"api::{name}", name => new
            {
                controllers = new Dictionary<string, object> { [name] = new[] { "find", "findOne", "create", "update", "delete" }.ToDictionary(action => action, _ => new { enabled = false, policy = "" }) }
            })
        }));
        var rolesApi = api.MapGroup("/users-permissions/roles");
        rolesApi.MapGet("", () => Json(new { roles = roles.Values }));
        rolesApi.MapPost("", (JsonObject body) =>
        {
            if (body["name"] is null) return Error(400, "name must be defined");
            roles.Add(Merge([], body), true);
            return ok;
        });
        rolesApi.MapGet("/{id:int}", (int id) => roles.TryGetValue(id, out var role) ? Json(new { role }) : notFound);
        rolesApi.MapPut("/{id:int}", (int id, JsonObject body) => roles.TryGetValue(id, out var role) && Merge(role, body) != null ? ok : notFound);
        rolesApi.MapDelete("/{id:int}", (int id) => roles.Remove(id) ? ok : notFound);
        api.MapGet("/users", () => Json(users.Values.Select(Public)));
        api.MapPost("/users", (JsonObject body) => Invalid(body) is { } message ? Error(400, message) : Json(Public(NewUser(body)), statusCode: 201));
        api.MapGet("/users/me", (HttpRequest request) => Me(request) is { } user ? Json(Public(user)) : unauthorized);
        api.MapGet("/users/count", () => Json(users.Count));
        api.MapGet("/users/{id:int}", (int id) => users.TryGetValue(id, out var user) ? Json(Public(user)) : notFound);
        api.MapPut("/users/{id:int}", (int id, JsonObject body) => !users.TryGetValue(id, out var user) ? notFound
            : Invalid(body, id) is { } message ? Error(400, message) : Json(Public(Merge(user, body, userFields))));
        api.MapDelete("/users/{id:int}", (int id) => users.Remove(id, out var user) ? Json(Public(user)) : notFound);

        string Token(string kind, JsonObject user)
        {
            // Tokens are random hex strings that never expire; Strapi v4 issues signed JWTs with
            // an expiry.
            var token = Guid.NewGuid().ToString("N");
            tokens[$"{kind} {token}"] = (int)user["id"]!;
            return token;
        }
        IResult Session(JsonObject user) => Json(new { jwt = Token("Bearer", user), user = Public(user) });
        void Mail(JsonObject user, string text)
        {
            Mails.Add($"To {user["email"]}: {text} {Token(text.Split(' ')[0], user)}");
            Console.WriteLine(Mails[^1]);
        }
        bool PasswordsMatch(JsonObject body) => body["password"] != null && $"{body["password"]}" == $"{body["passwordConfirmation"]}";

        api.MapPost("/auth/local", (JsonObject body) => (Find(body["identifier"], "username") ?? Find(body["identifier"])) is { } user
            && $"{user["password"]}" == $"{body["password"]}" ? Session(user) : Error(400, "Invalid identifier or password"));
        api.MapPost("/auth/local/register", (JsonObject body) => Invalid(body) is { } message ? Error(400, message) : Session(NewUser(body)));
        api.MapPost("/auth/forgot-password", (JsonObject body) =>
        {
            if (Find(body["email"]) is { } user) Mail(user, "reset password code");
            return ok;
        });
        api.MapPost("/auth/reset-password", (JsonObject body) => PasswordsMatch(body) && tokens.Remove($"reset {body["code"]}", out var id) && users.TryGetValue(id, out var user)
            ? Session(Merge(user, body, "password")) : Error(400, "Invalid code or passwords"));
        api.MapPost("/auth/change-password", (JsonObject body, HttpRequest request) => Me(request) is not { } user ? unauthorized
            : $"{user["password"]}" == $"{body["currentPassword"]}" && PasswordsMatch(body) ? Session(Merge(user, body, "password"))
            : Error(400, "Invalid passwords"));
        api.MapPost("/auth/send-email-confirmation", (JsonObject body) =>
        {
            if (Find(body["email"]) is not { } user || (bool)user["confirmed"]!) return Error(400, "Unknown or already confirmed email");
            Mail(user, "confirm email with token");
            return Json(new { email = $"{user["email"]}", sent = true });
        });
        api.MapGet("/auth/email-confirmation", (string? confirmation) =>
        {
            if (!tokens.Remove($"confirm {confirmation}", out var id) || !users.TryGetValue(id, out var user)) return Error(400, "Invalid token");
            user["confirmed"] = true;
            // Replies with an empty JSON object; Strapi v4 answers a valid token with a redirect.
            return Json(new { });
        });
        foreach (var route in new[] { "/connect/{provider}", "/auth/{provider}/callback" })
            api.MapGet(route, () => Error(400, "This provider is disabled"));
        return app;
    }

    static int Compare(JsonNode? x, JsonNode? y) => x is JsonValue a && y is JsonValue b && a.TryGetValue(out double m) && b.TryGetValue(out double n)
        ? m.CompareTo(n) : string.CompareOrdinal(x?.ToString(), y?.ToString());

    static JsonObject Merge(JsonObject to, JsonObject? from, params string[] keys)
    {
        foreach (var (key, value) in from ?? [])
            if (keys.Length == 0 || keys.Contains(key)) to[key] = value?.DeepClone();
        return to;
    }

    static IResult Error(int status, string message) => Json(new
    {
        data = (object?)null, error = new { status, name = status switch { 401 => "UnauthorizedError", 404 => "NotFoundError", _ => "ValidationError" }, message }
    }, statusCode: status);

    // ids count up from 1 and are never reused
    class Store : Dictionary<int, JsonObject>
    {
        int last;
        public int Add(JsonObject row, bool withId = false)
        {
            Add(++last, row);
            if (withId) row["id"] = last;
            return last;
        }
    }
}
