/*
 * Declares the asynchronous operations a concrete client must supply against the remote service:
 * fetching documents, PDFs, images, configuration, localization, structure and data containers,
 * managing favorites, searching, logging in, registering, purchasing and saving forms and layouts.
 * Every operation returns a TalrerenResult wrapper, which carries ErrorType, ServerError and
 * Exception alongside the payload and can report a postponed call as a success. Read operations
 * that accept a CacheStrategy leave it to the implementation whether a cached copy may answer.
 * Every operation except LoginAsync and RegisterAsync takes a CancellationToken.
 */
using Talreren.App.Core.Model;
using Talreren.App.Core.WsModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Talreren.App.Core.Network
{
    public abstract class ApiClient : TalrerenWebClientBase
    {
        /// <summary>
        /// Returns a TalrerenFile, whose Name is derived by hashing its Uri string, so the same
        /// document address always maps to the same local file name.
        /// </summary>
        public abstract Task<TalrerenResult<TalrerenFile>> GetDocumentAsync(string uid, CacheStrategy cache, CancellationToken cancellation);

        /// <summary>
        /// Unlike GetDocumentAsync and GetImageAsync, this takes no CacheStrategy, so whether a
        /// cache is used rests entirely with the implementation.
        /// </summary>
        public abstract Task<TalrerenResult<TalrerenFile>> GetPdfAsync(string template, string uid, string format, CancellationToken cancellation);

        public abstract Task<TalrerenResult<TalrerenFile>> GetImageAsync(string uid, CacheStrategy cache, CancellationToken cancellation);

        /// <summary>
        /// Favorite edits return EmptyResponse, so only the success state of the result carries
        /// information.
        /// </summary>
        public abstract Task<TalrerenResult<EmptyResponse>> ReorderFavorites(string[] uids, CancellationToken cancellation);

        public abstract Task<TalrerenResult<EmptyResponse>> CreateFavorites(string[] uids, CancellationToken cancellation);

        public abstract Task<TalrerenResult<EmptyResponse>> DestroyFavorites(string uid, CancellationToken cancellation);

        public abstract Task<TalrerenResult<DataContainer>> GeoSearchAsync(double latitude, double longitude, double deltaLatitude, double deltaLongitude, CancellationToken cancellation);

        public abstract Task<TalrerenResult<DynamicAppConfig>> GetAppConfigAsync(CacheStrategy cache, CancellationToken cancellation);

        public abstract Task<TalrerenResult<DataContainer>> GetDynamicAsync(string fId, CacheStrategy cache, CancellationToken cancellation);

        public abstract Task<TalrerenResult<DataContainer>> GetEntityByTraceIdAsync(string id, CancellationToken cancellation);

        public abstract Task<TalrerenResult<EmptyResponse>> PurchaseAsync(PurchaseRequest request, CancellationToken cancellation);

        public abstract Task<TalrerenResult<ArrayOfQueryItem>> GetQueryItemsAsync(ArrayOfQueryItem items, CancellationToken cancellation);

        public abstract Task<TalrerenResult<ArrayOfFavorite>> GetFavoritesAsync(CacheStrategy cache, CancellationToken cancellation);

        public abstract Task<TalrerenResult<string>> GetLocalizationAsync(string id, CacheStrategy cache, CancellationToken cancellation);

        public abstract Task<TalrerenResult<DataContainer>> GetDataContainerAsync(object parameters, CacheStrategy cache, CancellationToken cancellation);

        public abstract Task<TalrerenResult<DataContainer>> GetMindmapAsync(string uid, CacheStrategy cache, CancellationToken cancellation);

        public abstract Task<TalrerenResult<MetadataContainer>> GetStructureAsync(CacheStrategy cache, CancellationToken cancellation);

        /// <summary>
        /// LoginAsync and RegisterAsync take no CancellationToken, so they cannot be cancelled
        /// through a token.
        /// </summary>
        public abstract Task<TalrerenResult<LoginResponse>> LoginAsync(string login, string password, string token, string authenticator);

        public abstract Task<TalrerenResult<EmptyResponse>> RegisterAsync(string email, string password, string civility, string lastName, string firstName, string phoneNumber, string companyName);

        public abstract Task<TalrerenResult<SaveFormResponse>> SaveFormAsync(SaveFormRequest saveFormRequest, SaveFormRequestAppContext context, CancellationToken cancellation);

        public abstract Task<TalrerenResult<EmptyResponse>> SaveLayoutAsync(SaveLayoutRootRequest request, CancellationToken cancellation);

        public abstract Task<TalrerenResult<DataContainer>> SearchAsync(string query, string entity, string country, CancellationToken cancellation);

        public abstract Task<TalrerenResult<DataContainer>> GetPortfolioAsync(string fId, CacheStrategy cache, CancellationToken cancellation);

        public abstract Task<TalrerenResult<EmptyResponse>> UpdateNotificationTokenAsync(string value, CancellationToken cancellation);

        /// <summary>
        /// Passes xdevHash to TalrerenWebClientBase unchanged and stores nothing itself.
        /// </summary>
        public ApiClient(string xdevHash) : base(xdevHash)
        { }
    }
}
