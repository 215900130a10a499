/*
 * Wraps the V1ApiClient calls the screens use, turning a forceRefresh flag into a CacheStrategy
 * and keeping per-user state in one MainServiceProps instance. Structure loads fill
 * cachedStructure and the favourites limit. Mind-map loads, favourite calls and favourites lists
 * keep the LocalFavorites map that IsFavorite reads, and searches keep their last result for the
 * LastSearch properties. Logout drops most of that state. Events tell the screens about layout
 * changes and about the progress of background mind-map syncs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talreren.App.Core.Caching;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.WsModel;
using Xamarin.Forms;

namespace Talreren.App.Core.Services
{
    /// <summary>
    /// The app's one service: the V1 client with what the screens ask of it, a forced refresh in
    /// place of a cache strategy, and the state they share (MainServiceProps).
    /// </summary>
    public class MainService : V1ApiClient
    {
        readonly MainServiceProps props = new MainServiceProps();

        /// <summary>
        /// Raised once a record type's layout was changed, so every open screen reloads it.
        /// </summary>
        public event EventHandler LayoutChanged;

        /// <summary>
        /// Raised while mind maps sync in the background: orange while one loads, then green, or
        /// red when it failed.
        /// </summary>
        public event EventHandler<SyncCompletedEventArgs> DataChanged;

        /// <summary>
        /// A session counts as open while sessionId holds any non-blank text.
        /// </summary>
        public bool HasSession => !string.IsNullOrWhiteSpace(sessionId);

        public DataContainer LastSearchResult => props.lastSearch;

        public DataContainer LastGeoSearchResult => props.lastGeoSearch;

        public void OnLayoutChanged()
        {
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// false gives CacheStrategy.Default, and true forces an online refresh.
        /// </summary>
        static CacheStrategy Cache(bool forceRefresh) => forceRefresh ? CacheStrategy.ForceRefreshOnline : CacheStrategy.Default;

        /// <summary>
        /// After a sign-in the device's notification token goes to the server, so that its
        /// notifications reach this device.
        /// </summary>
        public override async Task<TalrerenResult<LoginResponse>> LoginAsync(string login, string password, string token, string authenticator)
        {
            var res = await base.LoginAsync(login, password, token, authenticator).ConfigureAwait(false);
            if (res.IsSuccess)
            {
                // The token is fetched only after a successful sign-in, and an empty one is not
                // sent. The update's own result is not checked, so the login result is returned
                // either way.
                var notificationToken = await AllServices.Res.GetNotificationToken().ConfigureAwait(false);
                if (!string.IsNullOrEmpty(notificationToken))
                {
                    await UpdateNotificationTokenAsync(notificationToken, CancellationToken.None).ConfigureAwait(false);
                }
            }
            return res;
        }

        /// <summary>
        /// Forgets the session and what was loaded for the user.
        /// </summary>
        public void Logout()
        {
            // The favourites limit in props is left as it is. The other user data below is
            // dropped, so the next user starts from the server.
            ClearSessionAsync();
            props.cachedStructure = null;
            props.LocalFavorites.Clear();
            props.lastSearch = props.lastGeoSearch = null;
            props.lastMindmap = null;
        }

        public async Task<TalrerenResult<MetadataContainer>> GetStructureAsync(bool forceRefresh)
        {
            // The in-memory copy is served only when it holds a result and no refresh was asked
            // for.
            if (!forceRefresh && props.cachedStructure?.HasResult == true)
            {
                return props.cachedStructure;
            }
            var res = await GetStructureAsync(Cache(forceRefresh)).ConfigureAwait(false);
            if (res.HasResult)
            {
                props.cachedStructure = res;
                // The favourites limit is taken from each structure that loads, and AddToFavorites
                // reads it.
                props.maxFavoritesCount = res.Result.MaximumFavoriteCount;
            }
            // A failed load falls back on the last good structure. If a refresh fails after an
            // earlier load succeeded, that earlier result is returned; the failed result is
            // returned only when nothing was ever cached.
            return res.HasResult || props.cachedStructure == null ? res : props.cachedStructure;
        }

        /// <summary>
        /// The mind map of a record, with its column graph built.
        /// </summary>
        public async Task<TalrerenResult<DataContainer>> GetMindmapAsync(string uid, bool forceRefresh = false)
        {
            var res = await GetMindmapAsync(uid, Cache(forceRefresh)).ConfigureAwait(false);
            if (res.HasResult && res.Result.RootNode != null)
            {
                // The column layout is computed in place on the node tree. Only results that have
                // a tree are stored as lastMindmap.
                new GraphNode(res.Result.RootNode).BuildColumnGraph();
                foreach (var entity in res.Result.Entities)
                {
                    // Each entity's flag overwrites its map entry, so a mind map also corrects
                    // favourites that were read earlier.
                    props.LocalFavorites[entity.Uid] = entity.IsFavorite;
                }
                props.lastMindmap = res;
            }
            return res;
        }

        public Task<TalrerenResult<DataContainer>> GetPortfolioAsync(string uid, bool forceRefresh, bool isOffline)
        {
            // An offline shortcut falls back on its kept copy when the network is down.
            var cache = forceRefresh ? CacheStrategy.ForceRefreshOnline : isOffline ? CacheStrategy.ForceRefreshOffline : CacheStrategy.Default;
            // forceRefresh outranks isOffline. (true, true) refreshes online, (false, true) uses
            // the offline strategy, and (false, false) uses the default.
            return GetPortfolioAsync(uid, cache);
        }

        public Task<TalrerenResult<DataContainer>> RefreshPortfolioAsync(string uid, bool isOffline)
        {
            // A refresh always goes to the network, whatever isOffline says.
            return GetPortfolioAsync(uid, true, isOffline);
        }

        public Task<HttpGetRequestMetadata> GetPortfolioCacheDataInfo(string shortcutUid)
        {
            return CacheDataService.GetShortcut(shortcutUid);
        }

        public async Task SyncMindmapsAsync(string[] uids)
        {
            foreach (var uid in uids)
            {
                // The uids are loaded one after another. Each gets an orange event before its
                // request and a green or red event with the result after it, so a listener sees
                // one pair per uid.
                DataChanged?.Invoke(this, new SyncCompletedEventArgs(Color.Orange, uid));
                var res = await GetMindmapAsync(uid, CacheStrategy.ForceRefreshOnline).ConfigureAwait(false);
                DataChanged?.Invoke(this, new SyncCompletedEventArgs(res.IsSuccess ? Color.Green : Color.Red, uid, res));
            }
        }

        public Task<TalrerenResult<DataContainer>> GetDynamicsAsync(string dynEntity)
        {
            return GetDynamicAsync(dynEntity, CacheStrategy.Default);
        }

        public async Task<TalrerenResult<DataContainer>> SearchAsync(string query, string entity)
        {
            var res = await SearchAsync(query, entity, LocalSettings.SelectedCountries, CancellationToken.None).ConfigureAwait(false);
            // Stored even when the search failed, so LastSearchResult can become null.
            props.lastSearch = res.Result;
            return res;
        }

        public async Task<TalrerenResult<DataContainer>> GeoSearchAsync(double latitude, double longitude, double deltaLatitude, double deltaLongitude)
        {
            var res = await GeoSearchAsync(latitude, longitude, deltaLatitude, deltaLongitude, CancellationToken.None).ConfigureAwait(false);
            // Likewise replaced by the null result of a failed search.
            props.lastGeoSearch = res.Result;
            return res;
        }

        #region favourites

        public async Task<TalrerenResult<ArrayOfFavorite>> GetFavoriteIDListAsync(bool forceRefresh = false)
        {
            var res = await GetFavoritesAsync(Cache(forceRefresh), CancellationToken.None).ConfigureAwait(false);
            if (res.HasResult)
            {
                // Only a successful list replaces the map, and it replaces it whole; after a
                // failure the previous flags stay.
                props.LocalFavorites.Clear();
                foreach (var uid in res.Result.GetUidArray())
                {
                    props.LocalFavorites[uid] = true;
                }
            }
            return res;
        }

        public bool IsFavorite(string uid)
        {
            // A null or unknown uid, or one marked false, counts as not a favourite.
            return uid != null && props.LocalFavorites.TryGetValue(uid, out var favorite) && favorite;
        }

        /// <summary>
        /// Refused without asking the server once the maximum count of favourites is reached.
        /// </summary>
        public async Task<TalrerenResult<EmptyResponse>> AddToFavorites(string uid)
        {
            // A limit of zero or less means there is none. Example: with a limit of 10 and 10
            // favourites already, the eleventh is refused with ErrorType.UNKNOWN.
            if (props.maxFavoritesCount > 0 && props.FavoritesCount >= props.maxFavoritesCount)
            {
                return new TalrerenResult<EmptyResponse> { ErrorType = ErrorType.UNKNOWN };
            }
            var res = await CreateFavorites(new[] { uid }, CancellationToken.None).ConfigureAwait(false);
            if (res.IsSuccess)
            {
                props.LocalFavorites[uid] = true;
            }
            return res;
        }

        public async Task<TalrerenResult<EmptyResponse>> RemoveFromFavorites(string uid)
        {
            var res = await DestroyFavorites(uid, CancellationToken.None).ConfigureAwait(false);
            if (res.IsSuccess && uid != null)
            {
                // Set to false rather than removed, and IsFavorite treats both alike.
                props.LocalFavorites[uid] = false;
            }
            return res;
        }

        public Task<TalrerenResult<EmptyResponse>> ReorderFavorites(string[] uids)
        {
            return ReorderFavorites(uids, CancellationToken.None);
        }

        #endregion

        public async Task<TalrerenResult<TalrerenFile>> DownloadDocumentAndShowAsync(Entity entity)
        {
            var res = await GetDocumentAsync(entity.Uid, CacheStrategy.Default, CancellationToken.None).ConfigureAwait(false);
            if (res.HasResult)
            {
                // The file is opened by name only when the download produced one.
                await AllServices.Res.LaunchFileAsync(res.Result.Name).ConfigureAwait(false);
            }
            return res;
        }

        public async Task<TalrerenResult<TalrerenFile>> DownloadPdfAndShowAsync(string template, string uid, string format)
        {
            var res = await GetPdfAsync(template, uid, format, CancellationToken.None).ConfigureAwait(false);
            if (res.HasResult)
            {
                await AllServices.Res.LaunchFileAsync(res.Result.Name).ConfigureAwait(false);
            }
            return res;
        }

        public Task<TalrerenResult<EmptyResponse>> SaveLayoutAsync(MetaEntityLayout layout)
        {
            return SaveLayoutAsync(new SaveLayoutRootRequest { Content = layout.Transform() }, CancellationToken.None);
        }

        public Task<TalrerenResult<SaveFormResponse>> SaveFormAsync(SaveFormRequest request, SaveFormRequestAppContext context)
        {
            return SaveFormAsync(request, context, CancellationToken.None);
        }

        /// <summary>
        /// Consecutive batches of the given size, in order.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(IEnumerable<T> source, int size)
        {
            // Each item's index divided by size is its batch number. With size 3, items 0 to 2
            // form batch 0 and items 3 to 5 form batch 1, and the last batch may be shorter.
            return source.Select((item, index) => new { item, index }).GroupBy(x => x.index / size).Select(g => g.Select(x => x.item));
        }
    }
}
