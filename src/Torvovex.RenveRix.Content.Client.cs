namespace Torvovex.RenveRix.Content.Client
{
    /// <summary>A partner offer</summary>
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IPartnerOfferClient : IRenveRixContentApiClient
    {
        /// <summary>Return a list of partner offers</summary>
        /// <param name="paginationwithCount">Check to return the total number of entries</param>
        /// <param name="paginationpage">Page number (default: 1)</param>
        /// <param name="paginationpageSize">Page size (default: 25)</param>
        /// <param name="paginationstart">Response offset (default: 0)</param>
        /// <param name="paginationlimit">Response limit (default: 25)</param>
        /// <param name="fields">Fields to return (ex: title,author)</param>
        /// <param name="populate">Relations to return</param>
        /// <param name="locale">Locale to return</param>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PartnerOfferListResponse> PartnerOffersGetAsync(string sort = null, System.Nullable<bool> paginationwithCount = default, System.Nullable<int> paginationpage = default, System.Nullable<int> paginationpageSize = default, System.Nullable<int> paginationstart = default, System.Nullable<int> paginationlimit = default, string fields = null, string populate = null, object filters = null, string locale = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Create a partner offer</summary>
        /// <returns>Created</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PartnerOfferResponse> PartnerOffersPostAsync(PartnerOfferRequest body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Get a partner offer</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PartnerOfferResponse> PartnerOffersGetAsync(double id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Update a partner offer</summary>
        /// <returns>Updated</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PartnerOfferResponse> PartnerOffersPutAsync(double id, PartnerOfferRequest body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Delete a partner offer</summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<long> PartnerOffersDeleteAsync(double id, System.Threading.CancellationToken cancellationToken = default);
    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IUpload__FileClient : IRenveRixContentApiClient
    {

        /// <summary>Upload file</summary>
        /// <param name="refId">The ID of the entry which the file(s) will be linked to</param>
        /// <param name="ref">The unique ID (uid) of the model which the file(s) will be linked to</param>
        /// <param name="field">The field of the entry which the file(s) will be precisely linked to</param>
        /// <returns>Updated</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UploadFile>> UploadAsync(string path = null, string refId = null, string @ref = null, string @field = null, System.Collections.Generic.IEnumerable<FileParameter> files = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Generate an upload signature</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UploadFile>> IndexAsync(string id, FileInfo fileInfo = null, FileParameter files = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Retrieve all files</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UploadFile>> FilesGetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Retrieve a file</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UploadFile> FilesGetAsync(string id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Delete a file</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UploadFile> FilesDeleteAsync(string id, System.Threading.CancellationToken cancellationToken = default);
    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IUsersPermissions_Users_and_RolesClient : IRenveRixContentApiClient
    {

        /// <summary>Retrieve all the permissions in the application</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response3> PermissionsAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Retrieve all the available roles</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response4> RolesGetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Create a role</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response5> RolesPostAsync(object body = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Retrieve a specific role</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response6> RolesGetAsync(string id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Update a role</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response7> RolesPutAsync(string role, object body = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Delete a role</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response8> RolesDeleteAsync(string role, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Retrieve all users</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<UsersPermissionsUser>> UsersGetAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Create a user</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response9> UsersPostAsync(Body7 body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Retrieve a user</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsersPermissionsUser> UsersGetAsync(string id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Update a user</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response10> UsersPutAsync(string id, Body8 body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Delete a user</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsersPermissionsUser> UsersDeleteAsync(string id, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Retrieve authenticated user profile</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsersPermissionsUser> MeAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>count</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<double> CountAsync(System.Threading.CancellationToken cancellationToken = default);
    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IUsersPermissions__AuthClient : IRenveRixContentApiClient
    {

        /// <summary>Connect a provider</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Error> ConnectAsync(string provider, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Login</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsersPermissionsUserRegistration> LocalAsync(Body body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Register</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsersPermissionsUserRegistration> RegisterAsync(Body2 body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Onboarding Callback</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsersPermissionsUserRegistration> CallbackAsync(string provider, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Send reset password email</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response> ForgotPasswordAsync(Body3 body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Reset Password</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsersPermissionsUserRegistration> ResetPasswordAsync(Body4 body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>ChangePassword</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UsersPermissionsUserRegistration> ChangePasswordAsync(Body5 body, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Email Confirmation</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Error> EmailConfirmationAsync(string confirmation = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>Send confirmation email</summary>
        /// <returns>Default Response</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<Response2> SendEmailConfirmationAsync(Body6 body, System.Threading.CancellationToken cancellationToken = default);
    }

}
