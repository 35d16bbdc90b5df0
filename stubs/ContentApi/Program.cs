// Stand-in for the content API server (Strapi-v4 style) that the client talks to: an in-memory ASP.NET Core
// minimal API serving the routes of CONTRACT.md under /api/, so the library can be run and tested here.
using System.Text.Json.Nodes;

await ContentApi.Build(args).RunAsync();

public static class ContentApi
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var content = new Dictionary<string, Store> { ["main-banners"] = new(), ["partner-offers"] = new() };
        var notFound = Error(404, "Not Found");

        var files = new Store();
        var links = new HashSet<(JsonObject, string)>(); // entry attributes that hold linked file ids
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
        IResult One(int id, JsonObject attributes) => Results.Json(new { data = Entry(id, attributes), meta = new { } });

        app.MapGet("/api/{type}", (string type, HttpRequest request) =>
        {
            if (!content.TryGetValue(type, out var store)) return notFound;
            var query = request.Query;
            var locale = (string?)query["locale"] ?? "en";
            var list = store.Where(e => ((string?)e.Value["locale"] ?? "en") == locale).ToList();
            foreach (var (key, value) in query.Where(p => p.Key.StartsWith("filters[")))
            {
                if (key[8..^1].Split("][") is not [var field, "$eq"]) return Error(400, $"Invalid filter {key}");
                list.RemoveAll(e => Value(e, field)?.ToString() != value);
            }
            var sort = ((string?)query["sort"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split(':')).ToList();
            list.Sort((x, y) => sort.Select(s => Compare(Value(x, s[0]), Value(y, s[0])) * (s is [_, "desc"] ? -1 : 1))
                .Append(x.Key.CompareTo(y.Key)).FirstOrDefault(c => c != 0));

            int? Number(string key) => int.TryParse(query[$"pagination[{key}]"], out var n) ? n : null;
            var withCount = query["pagination[withCount]"] != "false";
            var pagination = new JsonObject();
            int skip, take;
            if (Number("start") != null || Number("limit") != null)
            {
                int start = Number("start") ?? 0, limit = Number("limit") ?? 25;
                (skip, take, pagination["start"], pagination["limit"]) = (start, limit < 0 ? list.Count : limit, start, limit);
            }
            else
            {
                int page = Number("page") ?? 1, pageSize = Number("pageSize") ?? 25;
                (skip, take, pagination["page"], pagination["pageSize"]) = ((page - 1) * pageSize, pageSize, page, pageSize);
                if (withCount) pagination["pageCount"] = (list.Count + pageSize - 1) / pageSize;
            }
            if (withCount) pagination["total"] = list.Count;
            string[]? fields = ((string?)query["fields"])?.Split(','), populate = ((string?)query["populate"])?.Split(',');
            return Results.Json(new { data = list.Skip(skip).Take(take).Select(e => Entry(e.Key, e.Value, fields, populate)), meta = new { pagination } });
        });
        app.MapPost("/api/{type}", (string type, JsonObject body) =>
            !content.TryGetValue(type, out var store) ? notFound
            : body["data"] is not JsonObject data ? Error(400, "Missing \"data\" payload in the request body")
            : One(store.Add(data.DeepClone().AsObject()), data));
        app.MapGet("/api/{type}/{id:int}", (string type, int id) =>
            content.TryGetValue(type, out var store) && store.TryGetValue(id, out var attributes) ? One(id, attributes) : notFound);
        app.MapPut("/api/{type}/{id:int}", (string type, int id, JsonObject body) =>
            content.TryGetValue(type, out var store) && store.TryGetValue(id, out var attributes) ? One(id, Merge(attributes, body["data"] as JsonObject)) : notFound);
        app.MapDelete("/api/{type}/{id:int}", (string type, int id) =>
            content.TryGetValue(type, out var store) && store.Remove(id) ? Results.Json(id) : notFound);

        void Describe(JsonObject file, IFormFile upload)
        {
            (file["name"], file["mime"], file["size"]) = (upload.FileName, upload.ContentType, Math.Round(upload.Length / 1000.0, 2));
            file["url"] = $"/uploads/{file["folder"]}{upload.FileName}";
        }
        app.MapPost("/api/upload", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (request.Query.ContainsKey("id"))
            {
                if (!int.TryParse(request.Query["id"], out var id) || !files.TryGetValue(id, out var file)) return notFound;
                if (form.Files.Count > 0) Describe(file, form.Files[0]);
                return Results.Json(new[] { Merge(file, JsonNode.Parse((string?)form["fileInfo"] ?? "{}") as JsonObject, "name", "alternativeText", "caption") });
            }
            var folder = ((string?)form["path"])?.Trim('/') is { Length: > 0 } path ? path + "/" : "";
            var ids = form.Files.Select(upload =>
            {
                var file = new JsonObject { ["folder"] = folder, ["alternativeText"] = null, ["caption"] = null };
                Describe(file, upload);
                return files.Add(file, true);
            }).ToList();
            // ref "api::main-banner.main-banner" names the content type "main-banners"
            var type = ((string?)form["ref"])?.Split("::")[^1].Split('.')[0] + "s";
            if ((string?)form["field"] is { } field && content.TryGetValue(type, out var store) && int.TryParse(form["refId"], out var refId) && store.TryGetValue(refId, out var entry))
            {
                entry[field] = ids.Count == 1 ? ids[0] : new JsonArray(ids.Select(i => (JsonNode)i).ToArray());
                links.Add((entry, field));
            }
            return Results.Json(ids.Select(i => files[i]));
        });
        app.MapGet("/api/upload/files", () => Results.Json(files.Values));
        app.MapGet("/api/upload/files/{id:int}", (int id) => files.TryGetValue(id, out var file) ? Results.Json(file) : notFound);
        app.MapDelete("/api/upload/files/{id:int}", (int id) => files.Remove(id, out var file) ? Results.Json(file) : notFound);
        return app;
    }

    static JsonNode? Value(KeyValuePair<int, JsonObject> entry, string field) => field == "id" ? (double)entry.Key : entry.Value[field];

    static int Compare(JsonNode? x, JsonNode? y) => x is JsonValue a && y is JsonValue b && a.TryGetValue(out double m) && b.TryGetValue(out double n)
        ? m.CompareTo(n) : string.CompareOrdinal(x?.ToString(), y?.ToString());

    /// <summary>Copies the given keys of <paramref name="from"/> (all of them when none are named) onto <paramref name="to"/>.</summary>
    static JsonObject Merge(JsonObject to, JsonObject? from, params string[] keys)
    {
        foreach (var (key, value) in from ?? [])
            if (keys.Length == 0 || keys.Contains(key)) to[key] = value?.DeepClone();
        return to;
    }

    static IResult Error(int status, string message) => Results.Json(new
    {
        data = (object?)null,
        error = new { status, name = status switch { 401 => "UnauthorizedError", 404 => "NotFoundError", _ => "ValidationError" }, message }
    }, statusCode: status);

    /// <summary>An in-memory table whose ids count up from 1 and are never reused.</summary>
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
