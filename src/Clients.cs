using System.Net.Http.Headers;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Torvovex.RenveRix.Content.Client;

public abstract class ClientBase : IRenveRixContentApiClient
{
    protected static readonly JsonSerializerSettings Settings = new() { ContractResolver = new CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Ignore };
    private readonly HttpClient _httpClient;

    protected ClientBase(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient) => _httpClient = httpClient;

    /// <summary>
    /// Sends to <paramref name="path"/> relative to the HttpClient's BaseAddress, its holes and the query's values
    /// URL-escaped and null query values left out. A non-2xx answer throws ApiException unless
    /// <paramref name="anyStatus"/> asks for the body whatever the status.
    /// </summary>
    protected async Task<T> SendAsync<T>(HttpMethod method, FormattableString path, CancellationToken cancellationToken, object? body = null,
        IEnumerable<(string Key, object? Value)>? query = null, bool anyStatus = false)
    {
        var url = string.Format(path.Format, path.GetArguments().Select(a => Uri.EscapeDataString(Format(a))).ToArray());
        var pairs = (query ?? []).Where(q => q.Value != null).Select(q => $"{Uri.EscapeDataString(q.Key)}={Uri.EscapeDataString(Format(q.Value))}").ToList();
        if (pairs.Count > 0) url += "?" + string.Join("&", pairs);
        using var request = new HttpRequestMessage(method, url);
        request.Content = body as HttpContent ?? (body == null ? null : new StringContent(JsonConvert.SerializeObject(body, Settings), null, "application/json"));
        using var response = await _httpClient.SendAsync(request, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode && !anyStatus) throw new ApiException((int)response.StatusCode, text);
        return JsonConvert.DeserializeObject<T>(text, Settings)!;
    }

    private static string Format(object? value) => value is bool b ? (b ? "true" : "false") : FormattableString.Invariant($"{value}");

    /// <summary>Flattens an object to deepObject query keys: {"title":{"$eq":"A"}} under "filters" is filters[title][$eq]=A.</summary>
    protected static IEnumerable<(string Key, object? Value)> DeepObject(string key, JToken? token) => token switch
    {
        JObject o => o.Properties().SelectMany(p => DeepObject($"{key}[{p.Name}]", p.Value)),
        JArray a => a.SelectMany((t, i) => DeepObject($"{key}[{i}]", t)),
        JValue v => [(key, v.Value)],
        _ => []
    };
}

/// <summary>The code that main banners and partner offers share: the routes of one content type.</summary>
public abstract class ContentClient<TList, TResponse>(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient, string type)
    : ClientBase(options, httpClient)
{
    protected Task<TList> ListAsync(string? sort, bool? withCount, int? page, int? pageSize, int? start, int? limit, string? fields,
        string? populate, object? filters, string? locale, CancellationToken cancellationToken) =>
        SendAsync<TList>(HttpMethod.Get, $"{type}", cancellationToken, query: new (string, object?)[]
        {
            ("sort", sort), ("pagination[withCount]", withCount), ("pagination[page]", page), ("pagination[pageSize]", pageSize),
            ("pagination[start]", start), ("pagination[limit]", limit), ("fields", fields), ("populate", populate), ("locale", locale)
        }.Concat(DeepObject("filters", filters == null ? null : JToken.FromObject(filters))));

    protected Task<TResponse> CreateAsync(object body, CancellationToken cancellationToken) => SendAsync<TResponse>(HttpMethod.Post, $"{type}", cancellationToken, body);
    protected Task<TResponse> GetAsync(double id, CancellationToken cancellationToken) => SendAsync<TResponse>(HttpMethod.Get, $"{type}/{id}", cancellationToken);
    protected Task<TResponse> UpdateAsync(double id, object body, CancellationToken cancellationToken) => SendAsync<TResponse>(HttpMethod.Put, $"{type}/{id}", cancellationToken, body);
    protected Task<long> DeleteAsync(double id, CancellationToken cancellationToken) => SendAsync<long>(HttpMethod.Delete, $"{type}/{id}", cancellationToken);
}

public class MainBannerClient(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient)
    : ContentClient<MainBannerListResponse, MainBannerResponse>(options, httpClient, "main-banners"), IMainBannerClient
{
    public Task<MainBannerListResponse> MainBannersGetAsync(string? sort, bool? paginationwithCount, int? paginationpage, int? paginationpageSize, int? paginationstart,
        int? paginationlimit, string? fields, string? populate, object? filters, string? locale, CancellationToken cancellationToken) =>
        ListAsync(sort, paginationwithCount, paginationpage, paginationpageSize, paginationstart, paginationlimit, fields, populate, filters, locale, cancellationToken);
    public Task<MainBannerResponse> MainBannersPostAsync(MainBannerRequest body, CancellationToken cancellationToken) => CreateAsync(body, cancellationToken);
    public Task<MainBannerResponse> MainBannersGetAsync(double id, CancellationToken cancellationToken) => GetAsync(id, cancellationToken);
    public Task<MainBannerResponse> MainBannersPutAsync(double id, MainBannerRequest body, CancellationToken cancellationToken) => UpdateAsync(id, body, cancellationToken);
    public Task<long> MainBannersDeleteAsync(double id, CancellationToken cancellationToken) => DeleteAsync(id, cancellationToken);
}

public class PartnerOfferClient(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient)
    : ContentClient<PartnerOfferListResponse, PartnerOfferResponse>(options, httpClient, "partner-offers"), IPartnerOfferClient
{
    public Task<PartnerOfferListResponse> PartnerOffersGetAsync(string? sort, bool? paginationwithCount, int? paginationpage, int? paginationpageSize, int? paginationstart,
        int? paginationlimit, string? fields, string? populate, object? filters, string? locale, CancellationToken cancellationToken) =>
        ListAsync(sort, paginationwithCount, paginationpage, paginationpageSize, paginationstart, paginationlimit, fields, populate, filters, locale, cancellationToken);
    public Task<PartnerOfferResponse> PartnerOffersPostAsync(PartnerOfferRequest body, CancellationToken cancellationToken) => CreateAsync(body, cancellationToken);
    public Task<PartnerOfferResponse> PartnerOffersGetAsync(double id, CancellationToken cancellationToken) => GetAsync(id, cancellationToken);
    public Task<PartnerOfferResponse> PartnerOffersPutAsync(double id, PartnerOfferRequest body, CancellationToken cancellationToken) => UpdateAsync(id, body, cancellationToken);
    public Task<long> PartnerOffersDeleteAsync(double id, CancellationToken cancellationToken) => DeleteAsync(id, cancellationToken);
}

public class Upload__FileClient(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient) : ClientBase(options, httpClient), IUpload__FileClient
{
    public Task<ICollection<UploadFile>> UploadAsync(string? path, string? refId, string? @ref, string? field, IEnumerable<FileParameter>? files, CancellationToken cancellationToken) =>
        SendAsync<ICollection<UploadFile>>(HttpMethod.Post, $"upload", cancellationToken, Form(files, ("path", path), ("refId", refId), ("ref", @ref), ("field", field)));
    public Task<ICollection<UploadFile>> IndexAsync(string id, FileInfo? fileInfo, FileParameter? files, CancellationToken cancellationToken) =>
        SendAsync<ICollection<UploadFile>>(HttpMethod.Post, $"upload", cancellationToken,
            Form(files == null ? null : [files], ("fileInfo", fileInfo == null ? null : JsonConvert.SerializeObject(fileInfo, Settings))), [("id", id)]);
    public Task<ICollection<UploadFile>> FilesGetAsync(CancellationToken cancellationToken) => SendAsync<ICollection<UploadFile>>(HttpMethod.Get, $"upload/files", cancellationToken);
    public Task<UploadFile> FilesGetAsync(string id, CancellationToken cancellationToken) => SendAsync<UploadFile>(HttpMethod.Get, $"upload/files/{id}", cancellationToken);
    public Task<UploadFile> FilesDeleteAsync(string id, CancellationToken cancellationToken) => SendAsync<UploadFile>(HttpMethod.Delete, $"upload/files/{id}", cancellationToken);

    /// <summary>multipart/form-data with the fields that are not null and each file as a part named "files".</summary>
    private static MultipartFormDataContent Form(IEnumerable<FileParameter>? files, params (string Name, string? Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
            if (value != null) form.Add(new StringContent(value), name);
        foreach (var file in files ?? [])
        {
            var part = new StreamContent(file.Data);
            if (file.ContentType != null) part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType);
            form.Add(part, "files", file.FileName ?? "file");
        }
        return form;
    }
}
