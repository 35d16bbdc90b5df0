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

        JsonObject Entry(int id, JsonObject attributes, string[]? fields = null)
        {
            var kept = new JsonObject();
            foreach (var (key, value) in attributes)
                if (fields?.Contains(key) ?? true) kept[key] = value?.DeepClone();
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
            var fields = ((string?)query["fields"])?.Split(',');
            return Results.Json(new { data = list.Skip(skip).Take(take).Select(e => Entry(e.Key, e.Value, fields)), meta = new { pagination } });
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
