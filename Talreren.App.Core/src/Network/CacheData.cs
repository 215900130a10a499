/*
 * Keeps an index of cached web-service responses: each CacheDataInfo entry is keyed by its request
 * URL and names the file, built by TalrerenFile from that URL, where the response body is stored
 * through AllServices.NetCache, along with per-row uid flags. CacheDataAsync writes the body, then
 * creates or updates the entry under cacheLock and rewrites data.xml before returning;
 * GetDataAsync reads the body back. LoadAsync deserializes data.xml, or starts empty, and drops
 * entries whose body file no longer exists. The UpdateNewRowsCount overloads and GetCache* queries
 * rebuild the URL from LocalSettings.WsServiceUriBase and find an entry only when it matches the
 * cached request string, ignoring case.
 */
using Talreren.App.Core.Caching;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.WsModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;

namespace Talreren.App.Core.Network
{
    public class CacheDataInfo
    {
        public string Filename { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string RemoteId { get; set; }

        public string Request { get; set; }
        
        public WsQueryItem QueryItem
        {
            get
            {
                Uri uri = new Uri(Request);
                NameValueCollection qscoll = HttpUtility.ParseQueryString(uri.Query);
                IDictionary<string, string> qsdict = new Dictionary<string, string>();
                foreach (string k in qscoll.AllKeys)
                {
                    qsdict.Add(k, qscoll[k]);
                }

                return new WsQueryItem { Service = uri.Segments.LastOrDefault(), Hash = this.RemoteId, Parameters = qsdict.Select(x => new WsQueryItemParameter { Key = x.Key, Value = x.Value }).ToArray() };
            }
        }

        /// <summary>
        /// Each row is serialized as a repeated DataRowInfo element inside its DataInfo element.
        /// </summary>
        [XmlElement("DataRowInfo")]
        public List<CacheDataRowInfo> Items { get; set; } = new List<CacheDataRowInfo>();

        /// <summary>
        /// Always has a value; only the type is nullable.
        /// </summary>
        public int? RowsCount
        {
            get => Items.Count();
        }

        /// <summary>
        /// Counts rows that are unseen or seen but modified; for example, rows (unseen), (seen,
        /// modified) and (seen, unmodified) give 2.
        /// </summary>
        public int NewRowsCount
        {
            get => Items.Count(x => !x.IsSeen || x.IsModified);
        }

        /// <summary>
        /// Sets the row of this uid to seen and unmodified; the other rows keep their flags.
        /// </summary>
        public void SyncRow(string uid)
        {
            // An unknown uid changes nothing, and every row with a matching uid is updated.
            foreach (CacheDataRowInfo row in Items.Where(x => x.Uid == uid))
            {
                row.IsSeen = true;
                row.IsModified = false;
            }
        }

        /// <summary>
        /// Makes the row set match uidSet: missing uids are added with default flags, and rows
        /// whose uid is absent are dropped. A null array leaves the rows untouched, while an empty
        /// array removes them all.
        /// </summary>
        public void SyncRows(string[] uidSet)
        {
            if (uidSet == null)
                return;

            foreach (string uid in uidSet)
            {
                if (Items.FirstOrDefault(x => x.Uid == uid) == null)
                    Items.Add(new CacheDataRowInfo { Uid = uid });
            }

            // Enumerates a copy because removing from Items while enumerating it directly would
            // throw.
            foreach (CacheDataRowInfo item in Items.ToList())
            {
                if (uidSet.FirstOrDefault(x => x == item.Uid) == null)
                    Items.Remove(item);
            }
        }

        /// <summary>
        /// Each tuple pairs a row uid with its latest remote id. Only existing rows are updated; no
        /// row is added or removed.
        /// </summary>
        public void SyncRows(Tuple<string, string>[] uidSet)
        {
            if (uidSet == null)
                return;

            foreach (Tuple<string, string> uid in uidSet)
            {
                CacheDataRowInfo row = Items.FirstOrDefault(x => x.Uid == uid.Item1);
                if (row != null)
                {
                    // A row is flagged modified only when it already had a non-blank id that
                    // differs. For example, "" then "a" is not modified, "a" then "b" is modified,
                    // and "b" then "b" again clears the flag.
                    row.IsModified = !string.IsNullOrWhiteSpace(row.RemoteId) && row.RemoteId != uid.Item2;
                    row.RemoteId = uid.Item2;
                }
            }
        }
    }

    /// <summary>
    /// Index of cached responses, saved to data.xml. Each response body is stored in its own file,
    /// named by TalrerenFile from the request.
    /// </summary>
    public class CacheData
    {
        private const string DataFileName = "data.xml";

        /// <summary>
        /// A supplied remoteId only skips the index lookup, because the file name comes from the
        /// request alone. Without it, the method returns null when there is no entry or the entry
        /// has no RemoteId.
        /// </summary>
        public async Task<string> GetDataAsync(Uri request, string remoteId = null)
        {
            AllServices.Logger.Debug($"Get data from cache {request.OriginalString}");

            if (remoteId == null)
            {
                CacheDataInfo item = GetItem(request);
                remoteId = item?.RemoteId;
                if (remoteId == null)
                    return null;
            }

            TalrerenFile nfile = new TalrerenFile(request);

            return await AllServices.NetCache.ReadFileContentAsync(nfile.Name).ConfigureAwait(false);
        }

        /// <summary>
        /// The body file is written before cacheLock is taken. Only the index update and the
        /// data.xml rewrite happen under the lock.
        /// </summary>
        public async Task CacheDataAsync(string data, Uri request, string remoteId)
        {
            AllServices.Logger.Debug($"Cache data for {request.OriginalString}");

            TalrerenFile nfile = new TalrerenFile(request);

            await AllServices.NetCache.WriteFileContentAsync(nfile.Name, data).ConfigureAwait(false);

            lock (cacheLock)
            {
                CacheDataInfo item = InternalGetInfo(request);
                if (item == null)
                {
                    item = new CacheDataInfo { Request = request.OriginalString };
                    Items.Add(item);
                }

                item.RemoteId = remoteId;
                item.LastModifiedDate = DateTime.Now;
                item.Filename = nfile.Name;

                // Blocks until data.xml is written, so the save completes before the lock is
                // released and other threads can change Items.
                Task.Run(async () => await SaveAsync()).Wait();
            }
        }

        /// <summary>
        /// Does nothing when the URL cannot be built or nothing was cached for it; otherwise it
        /// replaces the entry's row set with uidSet and saves.
        /// </summary>
        public void UpdateNewRowsCount(string relativeUrl, string[] uidSet, object parameters = null)
        {
            Uri uri = UriUtils.BuildUrl(LocalSettings.WsServiceUriBase, relativeUrl, parameters);
            if (uri == null)
                return;

            lock (cacheLock)
            {
                CacheDataInfo item = this.InternalGetInfo(uri);
                if (item == null)
                    return;

                item.SyncRows(uidSet);

                Task.Run(async () => await SaveAsync().ConfigureAwait(false)).Wait();
            }
        }

        /// <summary>
        /// Refreshes the remote ids of already-known rows and flags those whose id changed.
        /// </summary>
        public void UpdateNewRowsCount(string relativeUrl, Tuple<string, string>[] uidSet, object parameters = null)
        {
            Uri uri = UriUtils.BuildUrl(LocalSettings.WsServiceUriBase, relativeUrl, parameters);
            if (uri == null)
                return;

            lock (cacheLock)
            {
                CacheDataInfo item = this.InternalGetInfo(uri);
                if (item == null)
                    return;

                item.SyncRows(uidSet);

                Task.Run(async () => await SaveAsync().ConfigureAwait(false)).Wait();
            }
        }

        /// <summary>
        /// Marks one row as seen and unmodified, then saves.
        /// </summary>
        public void UpdateNewRowsCount(string relativeUrl, string uid, object parameters = null)
        {
            Uri uri = UriUtils.BuildUrl(LocalSettings.WsServiceUriBase, relativeUrl, parameters);
            if (uri == null)
                return;

            lock (cacheLock)
            {
                CacheDataInfo item = this.InternalGetInfo(uri);
                if (item == null)
                    return;

                item.SyncRow(uid);

                Task.Run(async () => await SaveAsync().ConfigureAwait(false)).Wait();

            }
        }

        /// <summary>
        /// Public entry point for saving; it takes the lock that SaveAsync relies on.
        /// </summary>
        public void Save()
        {
            lock (cacheLock)
            {
                Task.Run(async () => await SaveAsync().ConfigureAwait(false)).Wait();
            }
        }

        /// <summary>
        /// Shared by every instance and also used to read data.xml; only public members such as
        /// Items are written.
        /// </summary>
        static XmlSerializer ser = new XmlSerializer(typeof(CacheData));
        /// <summary>
        /// Guards Items and every save; as a private field it is not serialized.
        /// </summary>
        private object cacheLock = new object();

        /// <summary>
        /// Every caller holds cacheLock. Any exception is swallowed, so a failed write goes
        /// unreported and the in-memory index is left as it was.
        /// </summary>
        private async Task SaveAsync()
        {
            try
            {
                using (Stream stream = await AllServices.NetCache.OpenForWriteAsync(DataFileName).ConfigureAwait(false))
                {
                    ser.Serialize(stream, this);
                }

            }
            catch
            {
            }
        }
        [XmlElement("DataInfo")]
        public List<CacheDataInfo> Items { get; set; } = new List<CacheDataInfo>();

        /// <summary>
        /// Entries with an empty Request are kept without checking for a file. The loop runs over a
        /// copy because RemoveItem changes Items.
        /// </summary>
        public static async Task<CacheData> LoadAsync()
        {
            var cacheData = await CreateInstance();

            foreach (CacheDataInfo item in cacheData.Items.Where(x => !string.IsNullOrEmpty(x.Request)).ToArray())
            {
                TalrerenFile nfile = new TalrerenFile(new Uri(item.Request));

                bool exists = await AllServices.NetCache.FileExistsAsync(nfile.Name).ConfigureAwait(false);
                if (!exists)
                {
                    // Remove this item
                    AllServices.Logger.Warn($"Missing cache file, remove it {item.Request}");

                    cacheData.RemoveItem(item);
                }
            }
            return cacheData;
        }

        /// <summary>
        /// A null stream, a read failure or invalid XML all yield an empty index, so an unreadable
        /// data.xml drops every entry.
        /// </summary>
        private static async Task<CacheData> CreateInstance()
        {
            try
            {
                using (Stream stream = await AllServices.NetCache.OpenForReadAsync(DataFileName).ConfigureAwait(false))
                    if (stream != null)
                        return (CacheData)ser.Deserialize(stream);
            }
            catch
            {
            }
            return new CacheData();
        }

        /// <summary>
        /// Removes the entry only in memory; data.xml is not rewritten and the body file is not
        /// deleted.
        /// </summary>
        public void RemoveItem(CacheDataInfo i)
        {
            lock (cacheLock)
            {
                if (Items.Contains(i))
                    Items.Remove(i);
            }
        }

        public CacheDataInfo GetItem(Uri request)
        {
            lock (cacheLock)
            {
                return InternalGetInfo(request);
            }
        }

        /// <summary>
        /// Callers must hold cacheLock. The first entry whose Request equals the URL's
        /// OriginalString, ignoring case, wins.
        /// </summary>
        private CacheDataInfo InternalGetInfo(Uri req)
        {
            return Items.FirstOrDefault(i => string.Equals(i.Request, req.OriginalString, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns null when the URL cannot be built or has no entry; otherwise it returns the time
        /// of the last CacheDataAsync call for it.
        /// </summary>
        public DateTime? GetCacheDate(string relativeUrl, object parameters = null)
        {
            Uri uri = UriUtils.BuildUrl(LocalSettings.WsServiceUriBase, relativeUrl, parameters);
            if (uri == null)
                return null;

            CacheDataInfo item = this.GetItem(uri);
            if (item == null)
                return null;

            return item.LastModifiedDate;
        }

        /// <summary>
        /// Returns null when there is no URL or entry; otherwise it returns the number of tracked
        /// rows.
        /// </summary>
        public int? GetCacheRowsCount(string relativeUrl, object parameters = null)
        {
            Uri uri = UriUtils.BuildUrl(LocalSettings.WsServiceUriBase, relativeUrl, parameters);
            if (uri == null)
                return null;

            CacheDataInfo item = this.GetItem(uri);
            if (item == null)
                return null;

            return item.RowsCount;
        }

        /// <summary>
        /// Returns null when there is no URL or entry; otherwise it returns the count of unseen or
        /// modified rows.
        /// </summary>
        public int? GetCacheNewRowsCount(string relativeUrl, object parameters = null)
        {
            Uri uri = UriUtils.BuildUrl(LocalSettings.WsServiceUriBase, relativeUrl, parameters);
            if (uri == null)
                return null;

            CacheDataInfo item = this.GetItem(uri);
            if (item == null)
                return null;

            return item.NewRowsCount;
        }
    }
}
