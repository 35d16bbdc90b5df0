/*
 * Data shapes that the clients send and receive, plus the client options and the exception raised
 * for failing replies. Content entries keep their fields in a loose JObject so that any content
 * type's attributes pass through untyped, and list replies add pagination meta. User and auth
 * models mirror the JSON fields: Newtonsoft matches names case-insensitively on reading, and the
 * clients' camel-case settings apply on writing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torvovex.RenveRix.Content.Client;

public interface IRenveRixContentApiClient { }
/// <summary>
/// BaseAddress is declared non-null but starts as null, so it has to be set; HttpClientFactory may
/// stay null.
/// </summary>
public class RenveRixContentApiClientOptions { public Uri BaseAddress { get; set; } = null!; public Func<IServiceProvider, HttpClient>? HttpClientFactory { get; set; } }
public class RenveRixContentApiClientConfig { }

/// <summary>
/// The message joins status and raw body, e.g. "HTTP 404: {...}", while StatusCode and Response
/// keep the two apart for callers.
/// </summary>
public class ApiException(int statusCode, string response) : Exception($"HTTP {statusCode}: {response}")
{
    public int StatusCode { get; } = statusCode;
    public string Response { get; } = response;
}

public class ContentRequest { public JObject Data { get; set; } = new(); }
/// <summary>
/// Id is a double to take any numeric JSON id; Attributes holds all of the entry's fields, e.g.
/// {"title":"A","kind":"sale"}.
/// </summary>
public class ContentEntry { public double Id { get; set; } public JObject Attributes { get; set; } = new(); }
public class ContentResponse { public ContentEntry Data { get; set; } = new(); }
public class ContentListResponse { public List<ContentEntry> Data { get; set; } = new(); public ContentListMeta Meta { get; set; } = new(); }
public class ContentListMeta { public Pagination Pagination { get; set; } = new(); }
/// <summary>
/// Nullable so that fields absent from a reply stay null, e.g. start and limit in a page-based
/// reply or total when counting is off.
/// </summary>
public class Pagination { public int? Page { get; set; } public int? PageSize { get; set; } public int? PageCount { get; set; } public int? Start { get; set; } public int? Limit { get; set; } public int? Total { get; set; } }
public class MainBannerRequest : ContentRequest { }
public class MainBannerResponse : ContentResponse { }
public class MainBannerListResponse : ContentListResponse { }
public class PartnerOfferRequest : ContentRequest { }
public class PartnerOfferResponse : ContentResponse { }
public class PartnerOfferListResponse : ContentListResponse { }

/// <summary>
/// FileInfo here is the class declared below, not System.IO.FileInfo, because types of the
/// enclosing namespace take precedence over imported ones.
/// </summary>
public class UploadFile : FileInfo { public double Id { get; set; } public string? Mime { get; set; } public double Size { get; set; } public string? Url { get; set; } }
/// <summary>
/// Data is read when the upload request is sent; a null file name becomes "file" and a null content
/// type adds no header.
/// </summary>
public class FileParameter(Stream data, string? fileName = null, string? contentType = null) { public Stream Data { get; } = data; public string? FileName { get; } = fileName; public string? ContentType { get; } = contentType; }
public class FileInfo { public string? Name { get; set; } public string? AlternativeText { get; set; } public string? Caption { get; set; } }

public class UsersPermissionsUser { public double Id { get; set; } public string? Username { get; set; } public string? Email { get; set; } public bool Confirmed { get; set; } }
public class UsersPermissionsUserRegistration { public string? Jwt { get; set; } public UsersPermissionsUser? User { get; set; } }
public class Response9 : UsersPermissionsUser { }
public class Response10 : UsersPermissionsUser { }

public class Body { public string? Identifier { get; set; } public string? Password { get; set; } }
public class Body2 { public string? Username { get; set; } public string? Email { get; set; } public string? Password { get; set; } }
public class Body3 { public string? Email { get; set; } }
public class Body4 { public string? Code { get; set; } public string? Password { get; set; } public string? PasswordConfirmation { get; set; } }
public class Body5 { public string? CurrentPassword { get; set; } public string? Password { get; set; } public string? PasswordConfirmation { get; set; } }
/// <summary>
/// Body6, Body7 and Body8 serialize exactly as their bases.
/// </summary>
public class Body6 : Body3 { }
public class Body7 : Body2 { }
public class Body8 : Body2 { }

public class Response { public bool Ok { get; set; } }
public class Response5 : Response { }
public class Response7 : Response { }
public class Response8 : Response { }
public class Response2 { public string? Email { get; set; } public bool Sent { get; set; } }
public class Response3 { public JObject Permissions { get; set; } = new(); }
public class Response4 { public List<JObject> Roles { get; set; } = new(); }
public class Response6 { public JObject Role { get; set; } = new(); }
/// <summary>
/// A member cannot share its enclosing type's name, so the property is Error1 and the attribute
/// maps it to the "error" field.
/// </summary>
public class Error { [JsonProperty("error")] public ErrorInfo? Error1 { get; set; } }
public class ErrorInfo { public int Status { get; set; } public string? Name { get; set; } public string? Message { get; set; } }
