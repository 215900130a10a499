/*
 * Implements the client calls over JSON: sign-in, registration, push token upload, structure, app
 * config and localization reads, entity lookups and searches, purchases, sync, favourites, and
 * form and layout saves. Most methods build a TalrerenGetRequest or TalrerenPostRequest with a
 * route from the nested TalrerenRoutes class and hand it to the base class's GetAsync or
 * PostAsync. Favourite reordering and deletion pass the route straight to PutAsync or DeleteAsync.
 * LoginAsync alone changes state: it resets, then fills, the session fields and device settings,
 * and then rebuilds the default request headers. Each read takes either the caller's CacheStrategy
 * or a fixed one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.WsModel;

namespace Talreren.App.Core.Network
{
    /// <summary>
    /// Client for the JSON protocol. It shares routes and sign-in logic with the XML client, but it
    /// has no document, PDF or image calls.
    /// </summary>
    public class V2ApiClient : ApiClient
    {
        /// <summary>
        /// The base class gets "application/json" as the content type. Routes and request objects
        /// are the same as in the XML client.
        /// </summary>
        public V2ApiClient() : base("application/json")
        {
        }

        /// <summary>
        /// Same sign-in sequence as the XML client. The session fields are cleared first and filled
        /// only on success, and settings are written only when KeepConnected is set.
        /// </summary>
        public override async Task<TalrerenResult<LoginResponse>> LoginAsync(string login, string password, string token, string authenticator)
        {
            // Device id, device name and resolution come from CustomDeviceInfo and travel in one
            // request object with the credentials, token and authenticator.
            ConnectionRequest request = new ConnectionRequest {Username = login, Password = password, Token = token, Authenticator = authenticator, IMEI = CustomDeviceInfo.DeviceId, Device = CustomDeviceInfo.Device, Resolution = CustomDeviceInfo.Resolution};

            // sessionPassword is not reset here. It is written only further down, when
            // KeepConnected and SendCredentials are both set.
            sessionId = string.Empty;
            sessionLogin = string.Empty;

            // The session post has no authenticated flag and is given no cancellation token.
            TalrerenResult<LoginResponse> res = await this.PostAsync<LoginResponse>(new TalrerenPostRequest(TalrerenRoutes.SessionRoute, request)).ConfigureAwait(false);

            // On failure the method goes straight to return, leaving settings and headers as they
            // were and the two session fields blank.
            if (res.IsSuccess)
            {
                // ContractID becomes the session id. It may be null, and the check below replaces
                // null only when SendCredentials is on.
                sessionId = res.Result.ContractID;
                // With SendCredentials on, a missing ContractID is replaced by a fixed placeholder
                // so the session counts as open.
                if (TalrerenInfo.SendCredentials && sessionId == null)
                {
                    // From here on, a non-null value reaches ProtectAsync and the header rebuild
                    // even when the response had no ContractID.
                    sessionId = "FAKE_SESSION";
                }

                // User id and expiration are saved on every successful sign-in, even when
                // KeepConnected is off and nothing else is stored.
                LocalSettings.UserId = res.Result.UserID;
                LocalSettings.SessionExpiration = res.Result.SessionExpiration;

                // The login is set only after a successful response, so it always pairs with the
                // session id above.
                sessionLogin = login;

                // The session id is protected before it is stored. Only this protected value ever
                // reaches settings.
                string protectedSessionId = await stringProtector.ProtectAsync(sessionId).ConfigureAwait(false);
                // With KeepConnected off, the protected id computed above is dropped and the
                // session lives only in this client's fields.
                if (LocalSettings.KeepConnected)
                {

                    LocalSettings.SessionId = protectedSessionId;
                    // Unlike the session id and password, the login is stored as given.
                    LocalSettings.SessionLogin = sessionLogin;
                    // The password is kept on the device, protected as the session id is, only when
                    // SendCredentials is on.
                    if (TalrerenInfo.SendCredentials)
                    {
                        // The raw password stays in the client's field, while settings receive
                        // only the form returned by the second ProtectAsync call.
                        sessionPassword = password;
                        LocalSettings.SessionPassword = await stringProtector.ProtectAsync(password).ConfigureAwait(false);
                    }


                    // Reads back the login just written to settings and adds it to the device's
                    // list of known users.
                    LocalSettings.AddUser(LocalSettings.SessionLogin);
                }

                // Headers are rebuilt last, after the session values are final.
                UpdateDefaultRequestHeaders();
            }

            // The same result object is returned on success and on failure, so callers must check
            // IsSuccess themselves.
            return res;
        }

        /// <summary>
        /// Registration is unauthenticated because no session exists yet.
        /// </summary>
        public override Task<TalrerenResult<EmptyResponse>> RegisterAsync(string email, string password, string civility, string lastName,
                                                            string firstName, string phoneNumber, string companyName)
        {
            // The email is sent as Username and the phone number as Number. The post carries no
            // authenticated flag.
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.RegisterRoute, new RegisterRequest
            {
                Civility = civility,
                CompanyName = companyName,
                FirstName = firstName,
                LastName = lastName,
                Number = phoneNumber,
                Password = password,
                Username = email
            }));
        }

        public override Task<TalrerenResult<EmptyResponse>> UpdateNotificationTokenAsync(string value, CancellationToken cancellation)
        {
            // The named isAuthenticated argument flags the post, and no app context is sent.
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.FirebaseRoute,
                new FirebaseRegistrationTokenRequest
                {
                    Value = value
                }, null, isAuthenticated: true), cancellation);
        }

        public override Task<TalrerenResult<MetadataContainer>> GetStructureAsync(CacheStrategy cache = CacheStrategy.Default, CancellationToken cancellation = default)
        {
            // Structure defaults to the Default cache strategy, while app config and localization
            // below default to NoCache.
            return this.GetAsync<MetadataContainer>(new TalrerenGetRequest(TalrerenRoutes.StructureRoute) { Cache = cache }, cancellation);
        }

        public override Task<TalrerenResult<DynamicAppConfig>> GetAppConfigAsync(CacheStrategy cache = CacheStrategy.NoCache, CancellationToken cancellation = default)
        {
            return this.GetAsync<DynamicAppConfig>(new TalrerenGetRequest(TalrerenRoutes.AppConfigRoute) { Cache = cache },
                cancellation);
        }

        public override Task<TalrerenResult<string>> GetLocalizationAsync(string id, CacheStrategy cache = CacheStrategy.NoCache, CancellationToken cancellation = default)
        {
            // The id is the only query parameter, and the response is returned as a plain string.
            return this.GetAsync<string>(new TalrerenGetRequest(TalrerenRoutes.LocalizationRoute) { Parameters = new { id }, Cache = cache }, cancellation);
        }

        /// <summary>
        /// All entity lookups hit EntityRoute. The backend tells them apart by parameter names.
        /// </summary>
        public override Task<TalrerenResult<DataContainer>> GetDataContainerAsync(object parameters, CacheStrategy cache, CancellationToken cancellation = default)
        {
            // The caller's anonymous object is passed on unchanged as the query parameters, so its
            // property names choose the lookup.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = parameters, Cache = cache }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> GetMindmapAsync(string uid, CacheStrategy cache, CancellationToken cancellation = default)
        {
            // A mind map lookup sends uid alone.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { uid }, Cache = cache }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> GetEntityByTraceIdAsync(string id, CancellationToken cancellation = default)
        {
            // Trace-id lookups always skip the cache.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { id = id }, Cache = CacheStrategy.NoCache }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> GetPortfolioAsync(string fId, CacheStrategy cache, CancellationToken cancellation = default)
        {
            // Sends the same fId-only request as GetDynamicAsync below.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { fId }, Cache = cache }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> GetDynamicAsync(string fId, CacheStrategy cache, CancellationToken cancellation = default)
        {
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { fId }, Cache = cache }, cancellation);
        }

        /// <summary>
        /// Example: latitude 48.85, longitude 2.35 and deltas 0.1 and 0.2 go out as four separate
        /// parameters. No bounding box is computed here.
        /// </summary>
        public override Task<TalrerenResult<DataContainer>> GeoSearchAsync(double latitude, double longitude, double deltaLatitude, double deltaLongitude, CancellationToken cancellation = default)
        {
            // The search area is a centre plus deltas, and results are always fetched fresh
            // online.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { latitude, longitude, deltaLatitude, deltaLongitude }, Cache = CacheStrategy.ForceRefreshOnline }, cancellation);
        }

        /// <summary>
        /// Only non-empty filters are sent. The query is always included, even when it is null.
        /// </summary>
        public override Task<TalrerenResult<DataContainer>> SearchAsync(string query, string entity, string country, CancellationToken cancellation = default)
        {
            object parameters;
            // Exactly one of four shapes is chosen. For example, entity "x" with a null country
            // fails this test, passes the next one, and sends query and entity only.
            if (!string.IsNullOrEmpty(entity) && !string.IsNullOrEmpty(country))
            {
                parameters = new { query, entity, country };
            }
            else if (!string.IsNullOrEmpty(entity))
            {
                parameters = new { query, entity };
            }
            else if (!string.IsNullOrEmpty(country))
            {
                parameters = new { query, country };
            }
            else
            {
                // Neither filter is set, so query alone is sent, even when it is null or empty.
                parameters = new { query };
            }
            // NoCache is used whatever the caller wants, since this method takes no cache
            // argument.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute)
            {
                Parameters = parameters,
                Cache = CacheStrategy.NoCache
            }, cancellation);
        }

        /// <summary>
        /// The purchase post is flagged authenticated and carries no app context.
        /// </summary>
        public override Task<TalrerenResult<EmptyResponse>> PurchaseAsync(PurchaseRequest request, CancellationToken cancellation)
        {
            // This call is made without passing the cancellation token.
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.PurchaseRoute, request, null, isAuthenticated: true));
        }

        public override Task<TalrerenResult<ArrayOfQueryItem>> GetQueryItemsAsync(ArrayOfQueryItem items, CancellationToken cancellation)
        {
            // Sync items are posted without the authenticated flag, and the reply is read back as
            // ArrayOfQueryItem.
            return this.PostAsync<ArrayOfQueryItem>(new TalrerenPostRequest(TalrerenRoutes.SyncRoute, items), cancellation);
        }

        public override Task<TalrerenResult<ArrayOfFavorite>> GetFavoritesAsync(CacheStrategy cache = CacheStrategy.Default, CancellationToken cancellation = default)
        {
            // The favourites list defaults to the Default cache strategy, like structure.
            return this.GetAsync<ArrayOfFavorite>(new TalrerenGetRequest(TalrerenRoutes.FavoriteRoute) { Cache = cache }, cancellation);
        }

        /// <summary>
        /// The array order is the new favourite order. A null array throws before any request is
        /// made.
        /// </summary>
        public override Task<TalrerenResult<EmptyResponse>> ReorderFavorites(string[] uids, CancellationToken cancellation)
        {
            // Each uid becomes one WsFavorite that carries only its Uid. For example, ["a","b"]
            // sends a and then b, and an empty array sends an empty list.
            return this.PutAsync<EmptyResponse>(TalrerenRoutes.FavoriteRoute,
                new ArrayOfFavorite
                {
                    Favorites = uids.Select(uid => new WsFavorite
                    {
                        Uid = uid
                    }).ToArray()
                }, cancellation);
        }

        public override Task<TalrerenResult<EmptyResponse>> CreateFavorites(string[] uids, CancellationToken cancellation)
        {
            // Creation posts the same array shape as reordering, but through PostAsync with the
            // authenticated flag set as the fourth argument.
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.FavoriteRoute,
                new ArrayOfFavorite
                {
                    Favorites = uids.Select(uid => new WsFavorite
                    {
                        Uid = uid
                    }).ToArray()
                }, null, true), cancellation);
        }

        public override Task<TalrerenResult<EmptyResponse>> DestroyFavorites(string uid, CancellationToken cancellation)
        {
            // Deletes one favourite by passing its uid to DeleteAsync beside the route.
            return this.DeleteAsync<EmptyResponse>(TalrerenRoutes.FavoriteRoute, uid, cancellation);
        }

        public override Task<TalrerenResult<SaveFormResponse>> SaveFormAsync(SaveFormRequest saveFormRequest, SaveFormRequestAppContext context, CancellationToken cancellation)
        {
            // The app context goes in the third argument and the authenticated flag in the fourth,
            // so the save is sent with both.
            return this.PostAsync<SaveFormResponse>(new TalrerenPostRequest(TalrerenRoutes.FormRoute, saveFormRequest, context, true), cancellation);
        }

        public override Task<TalrerenResult<EmptyResponse>> SaveLayoutAsync(SaveLayoutRootRequest request, CancellationToken cancellation)
        {
            // The context argument is left at its default and only the named isAuthenticated flag
            // is set.
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.LayoutRoute, request, isAuthenticated: true), cancellation);
        }

        /// <summary>
        /// Same route names as the XML client, minus Document, Pdf and Image.
        /// </summary>
        public class TalrerenRoutes
        {
            /// <summary>
            /// Entity lookups use "Form" and form saves use "Formular". These are different
            /// endpoints, so the two constants must not be swapped.
            /// </summary>
            public const string EntityRoute = "Form";
            public const string FormRoute = "Formular";
            public const string SessionRoute = "Session";
            public const string RegisterRoute = "Register";
            public const string FirebaseRoute = "Firebase";
            public const string FavoriteRoute = "Favorite";
            public const string LayoutRoute = "Layout";
            public const string StructureRoute = "Structure";
            public const string AppConfigRoute = "AppConfig";
            public const string LocalizationRoute = "Localization";
            public const string SyncRoute = "Sync";
            public const string PurchaseRoute = "Purchase";
        }
    }
}
