/*
 * Maps each app operation onto an HTTP call through the ApiClient base class. Each call chooses a
 * verb, a route from TalrerenRoutes, a body or an anonymous parameter object, and a cache
 * strategy. LoginAsync is the only method that keeps state: it resets and then fills sessionId and
 * sessionLogin, writes user and session data to LocalSettings, and refreshes the default request
 * headers. Every other method returns the base call's task directly, without awaiting it. Several
 * reads share EntityRoute and differ only in the parameters they send.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Utils;
using Talreren.App.Core.WsModel;

namespace Talreren.App.Core.Network
{
    public class V1ApiClient : ApiClient
    {
        /// <summary>
        /// Hands "text/xml" to ApiClient, whose GetAsync, PostAsync, PutAsync and DeleteAsync carry
        /// every call below.
        /// </summary>
        public V1ApiClient() : base("text/xml")
        {
        }

        public override async Task<TalrerenResult<LoginResponse>> LoginAsync(string login, string password, string token, string authenticator)
        {
            ConnectionRequest request = new ConnectionRequest {Username = login, Password = password, Token = token, Authenticator = authenticator, IMEI = CustomDeviceInfo.DeviceId, Device = CustomDeviceInfo.Device, Resolution = CustomDeviceInfo.Resolution};

            // The previous session is cleared before the post, so a failed login leaves sessionId
            // and sessionLogin empty rather than holding an older session.
            sessionId = string.Empty;
            sessionLogin = string.Empty;

            TalrerenResult<LoginResponse> res = await this.PostAsync<LoginResponse>(new TalrerenPostRequest(TalrerenRoutes.SessionRoute, request)).ConfigureAwait(false);

            // On failure res is returned unchanged, with nothing stored and the headers left
            // untouched.
            if (res.IsSuccess)
            {
                sessionId = res.Result.ContractID;
                // When SendCredentials is on and no ContractID came back, a fixed literal takes
                // its place, so sessionId is not null after a successful login in that mode.
                if (TalrerenInfo.SendCredentials && sessionId == null)
                {
                    sessionId = "FAKE_SESSION";
                }

                // User id and session expiry are saved on every successful login, whether or not
                // KeepConnected is set.
                LocalSettings.UserId = res.Result.UserID;
                LocalSettings.SessionExpiration = res.Result.SessionExpiration;

                sessionLogin = login;

                // The protected id is computed on every success but stored only when KeepConnected
                // is set.
                string protectedSessionId = await stringProtector.ProtectAsync(sessionId).ConfigureAwait(false);
                if (LocalSettings.KeepConnected)
                {

                    LocalSettings.SessionId = protectedSessionId;
                    LocalSettings.SessionLogin = sessionLogin;
                    // The password is stored, protected as the session id is, only when SendCredentials
                    // is on.
                    if (TalrerenInfo.SendCredentials)
                    {
                        sessionPassword = password;
                        LocalSettings.SessionPassword = await stringProtector.ProtectAsync(password).ConfigureAwait(false);
                    }


                    // The login is added to the user list only for kept sessions, after
                    // SessionLogin has been written.
                    LocalSettings.AddUser(LocalSettings.SessionLogin);
                }

                // Runs last, once sessionId and sessionLogin hold the values from this login.
                UpdateDefaultRequestHeaders();
            }

            return res;
        }

        /// <summary>
        /// Posts the registration without a cancellation token. The email is sent as Username and
        /// phoneNumber as Number.
        /// </summary>
        public override Task<TalrerenResult<EmptyResponse>> RegisterAsync(string email, string password, string civility, string lastName,
                                                            string firstName, string phoneNumber, string companyName)
        {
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

        /// <summary>
        /// Uses the four-argument request form with true as the last argument, as purchase,
        /// favorite creation, form saving and layout saving do. It passes null in the third slot,
        /// where SaveFormAsync passes its context.
        /// </summary>
        public override Task<TalrerenResult<EmptyResponse>> UpdateNotificationTokenAsync(string value, CancellationToken cancellation)
        {
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.FirebaseRoute,
                new FirebaseRegistrationTokenRequest
                {
                    Value = value
                }, null, true), cancellation);
        }

        /// <summary>
        /// Structure defaults to CacheStrategy.Default, while app config and localization below
        /// default to NoCache.
        /// </summary>
        public override Task<TalrerenResult<MetadataContainer>> GetStructureAsync(CacheStrategy cache = CacheStrategy.Default, CancellationToken cancellation = default)
        {
            return this.GetAsync<MetadataContainer>(new TalrerenGetRequest(TalrerenRoutes.StructureRoute) { Cache = cache }, cancellation);
        }

        public override Task<TalrerenResult<DynamicAppConfig>> GetAppConfigAsync(CacheStrategy cache = CacheStrategy.NoCache, CancellationToken cancellation = default)
        {
            return this.GetAsync<DynamicAppConfig>(new TalrerenGetRequest(TalrerenRoutes.AppConfigRoute) { Cache = cache },
                cancellation);
        }

        public override Task<TalrerenResult<string>> GetLocalizationAsync(string id, CacheStrategy cache = CacheStrategy.NoCache, CancellationToken cancellation = default)
        {
            // new { id } produces one property named id, taken from the variable name.
            return this.GetAsync<string>(new TalrerenGetRequest(TalrerenRoutes.LocalizationRoute) { Parameters = new { id }, Cache = cache }, cancellation);
        }

        /// <summary>
        /// The caller supplies the whole parameter object for EntityRoute; the methods below build
        /// it for fixed cases.
        /// </summary>
        public override Task<TalrerenResult<DataContainer>> GetDataContainerAsync(object parameters, CacheStrategy cache, CancellationToken cancellation = default)
        {
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = parameters, Cache = cache }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> GetMindmapAsync(string uid, CacheStrategy cache, CancellationToken cancellation = default)
        {
            // Queries EntityRoute by uid. GetEntityByTraceIdAsync uses id, and the portfolio and
            // dynamic reads use fId.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { uid }, Cache = cache }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> GetEntityByTraceIdAsync(string id, CancellationToken cancellation = default)
        {
            // Always bypasses the cache, unlike the uid and fId reads, where the caller picks the
            // strategy.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { id = id }, Cache = CacheStrategy.NoCache }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> GetPortfolioAsync(string fId, CacheStrategy cache, CancellationToken cancellation = default)
        {
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { fId }, Cache = cache }, cancellation);
        }

        /// <summary>
        /// Sends exactly the same request as GetPortfolioAsync; only the method name differs.
        /// </summary>
        public override Task<TalrerenResult<DataContainer>> GetDynamicAsync(string fId, CacheStrategy cache, CancellationToken cancellation = default)
        {
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { fId }, Cache = cache }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> GeoSearchAsync(double latitude, double longitude, double deltaLatitude, double deltaLongitude, CancellationToken cancellation = default)
        {
            // The four values go out as separate parameters, for example latitude 48.0, longitude
            // 2.0, deltaLatitude 0.5 and deltaLongitude 0.5. ForceRefreshOnline is always used for
            // this search.
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute) { Parameters = new { latitude, longitude, deltaLatitude, deltaLongitude }, Cache = CacheStrategy.ForceRefreshOnline }, cancellation);
        }

        public override Task<TalrerenResult<DataContainer>> SearchAsync(string query, string entity, string country, CancellationToken cancellation = default)
        {
            object parameters;
            // Null or empty filters are left out of the parameter object rather than sent blank.
            // For example, entity "city" with an empty country gives { query, entity }. query
            // itself is always included, even when empty.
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
                parameters = new { query };
            }
            return this.GetAsync<DataContainer>(new TalrerenGetRequest(TalrerenRoutes.EntityRoute)
            {
                Parameters = parameters,
                Cache = CacheStrategy.NoCache
            }, cancellation);
        }

        public override Task<TalrerenResult<EmptyResponse>> PurchaseAsync(PurchaseRequest request, CancellationToken cancellation)
        {
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.PurchaseRoute, request, null, true), cancellation);
        }

        public override Task<TalrerenResult<ArrayOfQueryItem>> GetQueryItemsAsync(ArrayOfQueryItem items, CancellationToken cancellation)
        {
            // Posts the given items to SyncRoute using the two-argument request form and reads
            // back an ArrayOfQueryItem.
            return this.PostAsync<ArrayOfQueryItem>(new TalrerenPostRequest(TalrerenRoutes.SyncRoute, items), cancellation);
        }

        public override Task<TalrerenResult<ArrayOfFavorite>> GetFavoritesAsync(CacheStrategy cache = CacheStrategy.Default, CancellationToken cancellation = default)
        {
            return this.GetAsync<ArrayOfFavorite>(new TalrerenGetRequest(TalrerenRoutes.FavoriteRoute) { Cache = cache }, cancellation);
        }

        /// <summary>
        /// Sends the uids in array order by PUT. uids must not be null, because Select throws on
        /// null, and an empty array sends an empty Favorites list.
        /// </summary>
        public override Task<TalrerenResult<EmptyResponse>> ReorderFavorites(string[] uids, CancellationToken cancellation)
        {
            return this.PutAsync<EmptyResponse>(TalrerenRoutes.FavoriteRoute,
                new ArrayOfFavorite
                {
                    Favorites = uids.Select(uid => new WsFavorite
                    {
                        Uid = uid
                    }).ToArray()
                }, cancellation);
        }

        /// <summary>
        /// Builds the same body as ReorderFavorites but sends it by POST, using the four-argument
        /// form.
        /// </summary>
        public override Task<TalrerenResult<EmptyResponse>> CreateFavorites(string[] uids, CancellationToken cancellation)
        {
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.FavoriteRoute,
                new ArrayOfFavorite
                {
                    Favorites = uids.Select(uid => new WsFavorite
                    {
                        Uid = uid
                    }).ToArray()
                }, null, true), cancellation);
        }

        /// <summary>
        /// Deletes a single favorite, passing its uid to DeleteAsync alongside the route.
        /// </summary>
        public override Task<TalrerenResult<EmptyResponse>> DestroyFavorites(string uid, CancellationToken cancellation)
        {
            return this.DeleteAsync<EmptyResponse>(TalrerenRoutes.FavoriteRoute, uid, cancellation);
        }

        /// <summary>
        /// The form context travels in the request's third slot, which the other four-argument
        /// posts leave null.
        /// </summary>
        public override Task<TalrerenResult<SaveFormResponse>> SaveFormAsync(SaveFormRequest saveFormRequest, SaveFormRequestAppContext context, CancellationToken cancellation)
        {
            return this.PostAsync<SaveFormResponse>(new TalrerenPostRequest(TalrerenRoutes.FormRoute, saveFormRequest, context, true), cancellation);
        }

        public override Task<TalrerenResult<EmptyResponse>> SaveLayoutAsync(SaveLayoutRootRequest request, CancellationToken cancellation)
        {
            return this.PostAsync<EmptyResponse>(new TalrerenPostRequest(TalrerenRoutes.LayoutRoute, request, null, true), cancellation);
        }

        /// <summary>
        /// Document and image reads let the caller choose the cache strategy, unlike GetPdfAsync.
        /// </summary>
        public override Task<TalrerenResult<TalrerenFile>> GetDocumentAsync(string uid, CacheStrategy cache, CancellationToken cancellation = default)
        {
            return this.GetAsync<TalrerenFile>(new TalrerenGetRequest(TalrerenRoutes.DocumentRoute)
            {
                Parameters = new {uid},
                Cache = cache
            }, cancellation);
        }

        /// <summary>
        /// The document is rendered from a template for one record, in the format asked ("pdf" or
        /// "docx"). It is always fetched again; the copy kept is the one the viewer opens.
        /// </summary>
        public override Task<TalrerenResult<TalrerenFile>> GetPdfAsync(string template, string uid, string format, CancellationToken cancellation = default)
        {
            return this.GetAsync<TalrerenFile>(new TalrerenGetRequest(TalrerenRoutes.PdfRoute)
            {
                Parameters = new { template, uid, format },
                Cache = CacheStrategy.ForceRefreshOnline
            }, cancellation);
        }

        public override Task<TalrerenResult<TalrerenFile>> GetImageAsync(string uid, CacheStrategy cache, CancellationToken cancellation = default)
        {
            return this.GetAsync<TalrerenFile>(new TalrerenGetRequest(TalrerenRoutes.ImageRoute)
            {
                Parameters = new { uid },
                Cache = cache
            }, cancellation);
        }

        /// <summary>
        /// Route names used by the calls above. The entity reads use EntityRoute, whose value is
        /// "Form", while form saving uses FormRoute, whose value is "Formular", so choose routes by
        /// constant name rather than by their text.
        /// </summary>
        public class TalrerenRoutes
        {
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
            public const string DocumentRoute = "Document";
            public const string PdfRoute = "Pdf";
            public const string ImageRoute = "Image";
            public const string PurchaseRoute = "Purchase";
        }
    }
}
