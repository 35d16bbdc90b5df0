using System.CodeDom.Compiler;

namespace Torvovex.RenveRix.Content.Client
{
    [GeneratedCode("NSwag", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IMainBannerClient : IRenveRixContentApiClient
    {
        /// <param name="sort">Sort by attributes ascending (asc) or descending (desc)</param>
        /// <param name="paginationwithCount">Check to return the total number of entries</param>
        /// <param name="paginationpage">Page number</param>
        /// <param name="paginationpageSize">Page size</param>
        /// <param name="paginationstart">Offset value (default: 0)</param>
        /// <param name="paginationlimit">Number of entities to return (default: 25, -1 returns all entities)</param>
        /// <param name="fields">Fields to return (ex: title,author)</param>
        /// <param name="populate">Relations to return (see the populating a field section below)</param>
        /// <param name="filters">See the filtering section below</param>
        /// <param name="locale">Locale code to filter on (ex: "en")</param>
        /// <returns>A successful request returns the list of all corresponding entries with meta data.</returns>
        Task<MainBannerListResponse> MainBannersGetAsync(string? sort = null, bool? paginationwithCount = null, int? paginationpage = null, int? paginationpageSize = null, int? paginationstart = null, int? paginationlimit = null, string? fields = null, string? populate = null, object? filters = null, string? locale = null, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="body"></param>
        /// <returns>Created</returns>
        Task<MainBannerResponse> MainBannersPostAsync(MainBannerRequest body, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="id">The entry ID.</param>
        /// <returns>A successful request returns the corresponding entry with meta data.</returns>
        Task<MainBannerResponse> MainBannersGetAsync(double id, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="id">The entry ID.</param>
        /// <param name="body"></param>
        /// <returns>A successful request returns the updated entry as well as meta data.</returns>
        Task<MainBannerResponse> MainBannersPutAsync(double id, MainBannerRequest body, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="id">The entry ID.</param>
        /// <returns>200</returns>
        Task<long> MainBannersDeleteAsync(double id, System.Threading.CancellationToken cancellationToken = default);
    }
}
