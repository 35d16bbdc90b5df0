/*
 * Typed HTTP clients for a content API in which every public method names a route, an optional
 * body or query and a result type, and ends in ClientBase.SendAsync. SendAsync appends the
 * non-null query pairs and serializes the body as camel-case JSON unless it is already
 * HttpContent. It sends the request on the injected HttpClient and deserializes the reply into the
 * result type, raising ApiException on a failing status. ContentClient adds the list, create, get,
 * update and delete calls that the two content types share; the two differ only in route and model
 * types. The upload client builds multipart forms instead of JSON.
 */
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using static System.Net.Http.HttpMethod;

namespace Torvovex.RenveRix.Content.Client;

/// <summary>
/// Holds the shared HttpClient and the single send path; derived clients supply routes, bodies and
/// result types.
/// </summary>
public abstract class ClientBase : IRenveRixContentApiClient
{
    /// <summary>
    /// Used for request bodies, replies and the upload fileInfo field: properties go out
    /// camel-cased (Data as "data") and null properties are left out. On reading, a JSON null is
    /// skipped, so a property such as ContentResponse.Data keeps its initialized value.
    /// </summary>
    protected static readonly JsonSerializerSettings Settings = new() { ContractResolver = new CamelCasePropertyNamesContractResolver(), NullValueHandling = NullValueHandling.Ignore };
    /// <summary>
    /// Injected and not disposed here; its BaseAddress, if set, is what the relative routes below
    /// resolve against.
    /// </summary>
    private readonly HttpClient _httpClient;

    protected ClientBase(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient) => _httpClient = httpClient;

    /// <summary>
    /// Sends one request and returns the reply body as T; anyStatus lets a failing reply be
    /// deserialized into T instead of raising ApiException.
    /// </summary>
    protected async Task<T> SendAsync<T>(HttpMethod method, string url, CancellationToken cancellationToken, object? body = null,
        IEnumerable<(string Key, object? Value)>? query = null, bool anyStatus = false)
    {
        // Null values are dropped, so an omitted optional argument adds no key; keys and values
        // are percent-escaped, e.g. ("pagination[page]", 2) becomes pagination%5Bpage%5D=2.
        var pairs = (query ?? []).Where(q => q.Value != null).Select(q => $"{Uri.EscapeDataString(q.Key)}={Uri.EscapeDataString(Format(q.Value))}").ToList();
        // With no surviving pairs the route goes out without a "?".
        if (pairs.Count > 0) url += "?" + string.Join("&", pairs);
        using var request = new HttpRequestMessage(method, url);
        // An HttpContent body (the upload forms) is sent as is; any other non-null body becomes
        // JSON through Settings; null sends no content, as on GET and DELETE.
        request.Content = body as HttpContent ?? (body == null ? null : new StringContent(JsonConvert.SerializeObject(body, Settings), null, "application/json"));
        // Disposing the request after the call also disposes its content, including a form's file
        // streams.
        using var response = await _httpClient.SendAsync(request, cancellationToken);
        // The body is read before the status check so the ApiException can carry the server's
        // error text along with the status, e.g. 404 and the raw JSON.
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode && !anyStatus) throw new ApiException((int)response.StatusCode, text);
        // For the long and double results the reply must be a bare JSON number, e.g. "3".
        return JsonConvert.DeserializeObject<T>(text, Settings)!;
    }

    /// <summary>
    /// bool.ToString gives "True", so booleans are lowered to "true" or "false"; other values use
    /// the invariant culture, so 2.5 stays "2.5" where the local decimal separator is a comma.
    /// </summary>
    private static string Format(object? value) => value is bool ? $"{value}".ToLower() : FormattableString.Invariant($"{value}");

    // deepObject keys: {"title":{"$eq":"A"}} under "filters" is filters[title][$eq]=A.
    protected static IEnumerable<(string Key, object? Value)> DeepObject(string key, JToken? token) => token switch
    {
        JObject o => o.Properties().SelectMany(p => DeepObject($"{key}[{p.Name}]", p.Value)),
        JValue v => [(key, v.Value)],
        _ => []
    };
}

/// <summary>
/// Shared CRUD for one content type: type is the route segment, TList the list reply model and
/// TResponse the single-entry reply model.
/// </summary>
public abstract class ContentClient<TList, TResponse>(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient, string type)
    : ClientBase(options, httpClient)
{
    /// <summary>
    /// Order matters, because ListAsync pairs these keys by position with its values: sort, then
    /// pagination[withCount], pagination[page], pagination[pageSize], pagination[start] and
    /// pagination[limit], then fields, populate and locale.
    /// </summary>
    private static readonly string[] ListKeys =
        ["sort", .. "withCount page pageSize start limit".Split(' ').Select(key => $"pagination[{key}]"), "fields", "populate", "locale"];

    /// <summary>
    /// Zip stops at the shorter side, so surplus values are ignored and missing ones send no key.
    /// Filters become deepObject pairs through JToken.FromObject, which is not given Settings. E.g.
    /// sort "title" with filters {kind:{$eq:"sale"}} gives sort=title and filters[kind][$eq]=sale.
    /// </summary>
    protected Task<TList> ListAsync(object? filters, CancellationToken cancellationToken, params object?[] valuesOfListKeys) =>
        SendAsync<TList>(Get, type, cancellationToken, query: ListKeys.Zip(valuesOfListKeys).Concat(DeepObject("filters", filters == null ? null : JToken.FromObject(filters))));

    /// <summary>
    /// Create posts to the bare type route; get, update and delete address one entry as
    /// {type}/{id}.
    /// </summary>
    protected Task<TResponse> CreateAsync(object body, CancellationToken cancellationToken) => SendAsync<TResponse>(Post, type, cancellationToken, body);
    /// <summary>
    /// The double id is interpolated into the path, so 3 gives main-banners/3.
    /// </summary>
    protected Task<TResponse> GetAsync(double id, CancellationToken cancellationToken) => SendAsync<TResponse>(Get, $"{type}/{id}", cancellationToken);
    protected Task<TResponse> UpdateAsync(double id, object body, CancellationToken cancellationToken) => SendAsync<TResponse>(Put, $"{type}/{id}", cancellationToken, body);
    /// <summary>
    /// The reply must be the id alone, as a bare number.
    /// </summary>
    protected Task<long> DeleteAsync(double id, CancellationToken cancellationToken) => SendAsync<long>(Delete, $"{type}/{id}", cancellationToken);
}

/// <summary>
/// Binds the content routes to "main-banners" and the banner models; each method forwards its
/// arguments unchanged.
/// </summary>
public class MainBannerClient(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient)
    : ContentClient<MainBannerListResponse, MainBannerResponse>(options, httpClient, "main-banners"), IMainBannerClient
{
    /// <summary>
    /// Arguments reach ListAsync in ListKeys order, with filters passed separately because it
    /// expands into several keys.
    /// </summary>
    public Task<MainBannerListResponse> MainBannersGetAsync(string? sort, bool? paginationwithCount, int? paginationpage, int? paginationpageSize, int? paginationstart,
        int? paginationlimit, string? fields, string? populate, object? filters, string? locale, CancellationToken cancellationToken) =>
        ListAsync(filters, cancellationToken, sort, paginationwithCount, paginationpage, paginationpageSize, paginationstart, paginationlimit, fields, populate, locale);
    public Task<MainBannerResponse> MainBannersPostAsync(MainBannerRequest body, CancellationToken cancellationToken) => CreateAsync(body, cancellationToken);
    public Task<MainBannerResponse> MainBannersGetAsync(double id, CancellationToken cancellationToken) => GetAsync(id, cancellationToken);
    public Task<MainBannerResponse> MainBannersPutAsync(double id, MainBannerRequest body, CancellationToken cancellationToken) => UpdateAsync(id, body, cancellationToken);
    public Task<long> MainBannersDeleteAsync(double id, CancellationToken cancellationToken) => DeleteAsync(id, cancellationToken);
}

/// <summary>
/// Same shape as MainBannerClient, with the "partner-offers" route and the offer models.
/// </summary>
public class PartnerOfferClient(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient)
    : ContentClient<PartnerOfferListResponse, PartnerOfferResponse>(options, httpClient, "partner-offers"), IPartnerOfferClient
{
    public Task<PartnerOfferListResponse> PartnerOffersGetAsync(string? sort, bool? paginationwithCount, int? paginationpage, int? paginationpageSize, int? paginationstart,
        int? paginationlimit, string? fields, string? populate, object? filters, string? locale, CancellationToken cancellationToken) =>
        ListAsync(filters, cancellationToken, sort, paginationwithCount, paginationpage, paginationpageSize, paginationstart, paginationlimit, fields, populate, locale);
    public Task<PartnerOfferResponse> PartnerOffersPostAsync(PartnerOfferRequest body, CancellationToken cancellationToken) => CreateAsync(body, cancellationToken);
    public Task<PartnerOfferResponse> PartnerOffersGetAsync(double id, CancellationToken cancellationToken) => GetAsync(id, cancellationToken);
    public Task<PartnerOfferResponse> PartnerOffersPutAsync(double id, PartnerOfferRequest body, CancellationToken cancellationToken) => UpdateAsync(id, body, cancellationToken);
    public Task<long> PartnerOffersDeleteAsync(double id, CancellationToken cancellationToken) => DeleteAsync(id, cancellationToken);
}

/// <summary>
/// Media calls: writes go to "upload" as multipart forms, while reads and deletes go to
/// "upload/files".
/// </summary>
public class Upload__FileClient(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient) : ClientBase(options, httpClient), IUpload__FileClient
{
    /// <summary>
    /// Each non-null text field and every file become form parts; a null field is left out of the
    /// form.
    /// </summary>
    public Task<ICollection<UploadFile>> UploadAsync(string? path, string? refId, string? @ref, string? field, IEnumerable<FileParameter>? files, CancellationToken cancellationToken) =>
        SendAsync<ICollection<UploadFile>>(Post, "upload", cancellationToken, Form(files, ("path", path), ("refId", refId), ("ref", @ref), ("field", field)));
    /// <summary>
    /// Posts to the same "upload" route with ?id={id} in the query. The single file, if any, is
    /// wrapped in a one-item list, and fileInfo is sent as a JSON text field, camel-cased with
    /// nulls dropped, e.g. {"caption":"Hi"}.
    /// </summary>
    public Task<ICollection<UploadFile>> IndexAsync(string id, FileInfo? fileInfo, FileParameter? files, CancellationToken cancellationToken) =>
        SendAsync<ICollection<UploadFile>>(Post, "upload", cancellationToken,
            Form(files == null ? null : [files], ("fileInfo", fileInfo == null ? null : JsonConvert.SerializeObject(fileInfo, Settings))), [("id", id)]);
    public Task<ICollection<UploadFile>> FilesGetAsync(CancellationToken cancellationToken) => SendAsync<ICollection<UploadFile>>(Get, "upload/files", cancellationToken);
    public Task<UploadFile> FilesGetAsync(string id, CancellationToken cancellationToken) => SendAsync<UploadFile>(Get, $"upload/files/{id}", cancellationToken);
    public Task<UploadFile> FilesDeleteAsync(string id, CancellationToken cancellationToken) => SendAsync<UploadFile>(Delete, $"upload/files/{id}", cancellationToken);

    /// <summary>
    /// Builds the multipart body with the text fields first, then one part per file.
    /// </summary>
    private static MultipartFormDataContent Form(IEnumerable<FileParameter>? files, params (string Name, string? Value)[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields)
            if (value != null) form.Add(new StringContent(value), name);
        foreach (var file in files ?? [])
        {
            var part = new StreamContent(file.Data);
            // Headers.Add validates the value, so a malformed content type throws here; with none
            // given, the part carries no Content-Type of its own.
            if (file.ContentType != null) part.Headers.Add("Content-Type", file.ContentType);
            // Every file shares the part name "files"; a missing file name falls back to "file".
            form.Add(part, "files", file.FileName ?? "file");
        }
        return form;
    }
}

/// <summary>
/// Role and user routes; ids and role keys are put into the path as given, without escaping.
/// </summary>
public class UsersPermissions_Users_and_RolesClient(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient)
    : ClientBase(options, httpClient), IUsersPermissions_Users_and_RolesClient
{
    public Task<Response3> PermissionsAsync(CancellationToken cancellationToken) => SendAsync<Response3>(Get, "users-permissions/permissions", cancellationToken);
    public Task<Response4> RolesGetAsync(CancellationToken cancellationToken) => SendAsync<Response4>(Get, "users-permissions/roles", cancellationToken);
    /// <summary>
    /// Untyped role bodies are serialized as they are, e.g. new { name = "Editor" } becomes
    /// {"name":"Editor"}.
    /// </summary>
    public Task<Response5> RolesPostAsync(object? body, CancellationToken cancellationToken) => SendAsync<Response5>(Post, "users-permissions/roles", cancellationToken, body);
    public Task<Response6> RolesGetAsync(string id, CancellationToken cancellationToken) => SendAsync<Response6>(Get, $"users-permissions/roles/{id}", cancellationToken);
    public Task<Response7> RolesPutAsync(string role, object? body, CancellationToken cancellationToken) => SendAsync<Response7>(Put, $"users-permissions/roles/{role}", cancellationToken, body);
    public Task<Response8> RolesDeleteAsync(string role, CancellationToken cancellationToken) => SendAsync<Response8>(Delete, $"users-permissions/roles/{role}", cancellationToken);
    public Task<ICollection<UsersPermissionsUser>> UsersGetAsync(CancellationToken cancellationToken) => SendAsync<ICollection<UsersPermissionsUser>>(Get, "users", cancellationToken);
    public Task<Response9> UsersPostAsync(Body7 body, CancellationToken cancellationToken) => SendAsync<Response9>(Post, "users", cancellationToken, body);
    public Task<UsersPermissionsUser> UsersGetAsync(string id, CancellationToken cancellationToken) => SendAsync<UsersPermissionsUser>(Get, $"users/{id}", cancellationToken);
    public Task<Response10> UsersPutAsync(string id, Body8 body, CancellationToken cancellationToken) => SendAsync<Response10>(Put, $"users/{id}", cancellationToken, body);
    public Task<UsersPermissionsUser> UsersDeleteAsync(string id, CancellationToken cancellationToken) => SendAsync<UsersPermissionsUser>(Delete, $"users/{id}", cancellationToken);
    public Task<UsersPermissionsUser> MeAsync(CancellationToken cancellationToken) => SendAsync<UsersPermissionsUser>(Get, "users/me", cancellationToken);
    /// <summary>
    /// The count reply is a bare number.
    /// </summary>
    public Task<double> CountAsync(CancellationToken cancellationToken) => SendAsync<double>(Get, "users/count", cancellationToken);
}

/// <summary>
/// Sign-in, registration, password and email-confirmation calls; most replies are the
/// token-plus-user model.
/// </summary>
public class UsersPermissions__AuthClient(IOptions<RenveRixContentApiClientConfig> options, HttpClient httpClient) : ClientBase(options, httpClient), IUsersPermissions__AuthClient
{
    /// <summary>
    /// With anyStatus, a failing reply still returns its body as Error instead of throwing, so
    /// callers read Error1 for the status and message.
    /// </summary>
    public Task<Error> ConnectAsync(string provider, CancellationToken cancellationToken) => SendAsync<Error>(Get, $"connect/{provider}", cancellationToken, anyStatus: true);
    public Task<UsersPermissionsUserRegistration> LocalAsync(Body body, CancellationToken cancellationToken) => SendAsync<UsersPermissionsUserRegistration>(Post, "auth/local", cancellationToken, body);
    public Task<UsersPermissionsUserRegistration> RegisterAsync(Body2 body, CancellationToken cancellationToken) => SendAsync<UsersPermissionsUserRegistration>(Post, "auth/local/register", cancellationToken, body);
    public Task<UsersPermissionsUserRegistration> CallbackAsync(string provider, CancellationToken cancellationToken) => SendAsync<UsersPermissionsUserRegistration>(Get, $"auth/{provider}/callback", cancellationToken);
    public Task<Response> ForgotPasswordAsync(Body3 body, CancellationToken cancellationToken) => SendAsync<Response>(Post, "auth/forgot-password", cancellationToken, body);
    public Task<UsersPermissionsUserRegistration> ResetPasswordAsync(Body4 body, CancellationToken cancellationToken) => SendAsync<UsersPermissionsUserRegistration>(Post, "auth/reset-password", cancellationToken, body);
    public Task<UsersPermissionsUserRegistration> ChangePasswordAsync(Body5 body, CancellationToken cancellationToken) => SendAsync<UsersPermissionsUserRegistration>(Post, "auth/change-password", cancellationToken, body);
    /// <summary>
    /// A null confirmation is dropped from the query, so the request then carries no confirmation
    /// key; errors come back in the Error result, as with ConnectAsync.
    /// </summary>
    public Task<Error> EmailConfirmationAsync(string? confirmation, CancellationToken cancellationToken) =>
        SendAsync<Error>(Get, "auth/email-confirmation", cancellationToken, query: [("confirmation", confirmation)], anyStatus: true);
    public Task<Response2> SendEmailConfirmationAsync(Body6 body, CancellationToken cancellationToken) => SendAsync<Response2>(Post, "auth/send-email-confirmation", cancellationToken, body);
}
