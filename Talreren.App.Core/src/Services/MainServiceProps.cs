/*
 * Holds shared, mutable state with no locking: the cached structure, the favorites map and limit,
 * and the last search, geo search and mindmap results.
 */
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using System.Collections.Generic;
using System.Linq;

namespace Talreren.App.Core.Services
{
    public class MainServiceProps
    {
        public TalrerenResult<MetadataContainer> cachedStructure;
        public int maxFavoritesCount = 0;
        public Dictionary<string, bool> LocalFavorites { get; set; } = new Dictionary<string, bool>();
        /// <summary>
        /// Only entries set to true are counted, so false entries stay in the map without counting.
        /// </summary>
        public int FavoritesCount => LocalFavorites.Count(x => x.Value);
        public DataContainer lastSearch;

        public DataContainer lastGeoSearch;
        public TalrerenResult<DataContainer> lastMindmap;
    }
}
