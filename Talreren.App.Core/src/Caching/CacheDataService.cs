/*
 * Keeps two indexes of the offline store in memory and mirrors them to XML files: gets for cached
 * GET answers, posts for pending posts and drafts. LoadAsync fills both lists from disk and should
 * run before the other methods, which until then see empty lists. A change that stores or drops a
 * body first writes or deletes the file, then changes the list under indexLock, then calls
 * SaveAsync, which rewrites both index files whole. The list queries return single entries or
 * ToList copies taken under the same lock. ItemsChanged is raised only by the post and draft
 * methods, and only after the save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Serialization;
using Talreren.App.Core.WsModel;

namespace Talreren.App.Core.Caching
{
    /// <summary>
    /// The offline store, kept in AllServices.NetCache: the bodies of cached GET answers with their
    /// index (cache_index.xml), and the posts waiting for the network and the drafts with theirs
    /// (pending_index.xml). A body file is named after its URL, as TalrerenFile names it.
    /// </summary>
    public static class CacheDataService
    {
        /// <summary>
        /// Fixed names of the two index files, kept in NetCache beside the body files.
        /// </summary>
        const string GetIndexFileName = "cache_index.xml";
        const string PostIndexFileName = "pending_index.xml";

        /// <summary>
        /// Built once and reused for every load and save of each index.
        /// </summary>
        static readonly XmlSerializer getSerializer = new XmlSerializer(typeof(List<HttpGetRequestMetadata>));
        static readonly XmlSerializer postSerializer = new XmlSerializer(typeof(List<HttpPostRequestMetadata>));
        /// <summary>
        /// saveLock orders the awaited file writes of SaveAsync, since a C# lock statement cannot
        /// contain an await; indexLock guards every read and change of the two lists.
        /// </summary>
        static readonly SemaphoreSlim saveLock = new SemaphoreSlim(1, 1);
        static readonly object indexLock = new object();
        /// <summary>
        /// Replaced whole by LoadAsync and changed in place by the other methods.
        /// </summary>
        static List<HttpGetRequestMetadata> gets = new List<HttpGetRequestMetadata>();
        static List<HttpPostRequestMetadata> posts = new List<HttpPostRequestMetadata>();

        /// <summary>
        /// Raised when a pending post or a draft is added or removed.
        /// </summary>
        public static event EventHandler ItemsChanged;

        public static async Task LoadAsync()
        {
            // The as-cast gives null when the file held some other type; that null, and the null
            // from a blank or damaged file, becomes an empty list below.
            var loadedGets = await ReadIndexAsync(GetIndexFileName, getSerializer).ConfigureAwait(false) as List<HttpGetRequestMetadata>;
            var loadedPosts = await ReadIndexAsync(PostIndexFileName, postSerializer).ConfigureAwait(false) as List<HttpPostRequestMetadata>;
            // Uid and DataType are not kept in the file: they come back from the URL.
            loadedGets?.ForEach(x => x.UpdateNewProps());
            // Both lists are swapped under one lock, so a reader never sees a new gets list beside
            // an old posts list.
            lock (indexLock)
            {
                gets = loadedGets ?? new List<HttpGetRequestMetadata>();
                posts = loadedPosts ?? new List<HttpPostRequestMetadata>();
            }
        }

        /// <summary>
        /// Returns null for blank content and for content that fails to parse; only a failure is
        /// logged, and a damaged index then starts empty instead of failing the load.
        /// </summary>
        static async Task<object> ReadIndexAsync(string fileName, XmlSerializer serializer)
        {
            try
            {
                var content = await AllServices.NetCache.ReadFileContentAsync(fileName).ConfigureAwait(false);
                return string.IsNullOrWhiteSpace(content) ? null : serializer.Deserialize(new StringReader(content));
            }
            catch (Exception exception)
            {
                AllServices.Logger.Warn("Unreadable cache index " + fileName + ": " + exception.Message);
                return null;
            }
        }

        static async Task SaveAsync()
        {
            string getText, postText;
            // The lists are copied and serialized to strings under indexLock, so the slower file
            // writes below run outside it.
            lock (indexLock)
            {
                getText = Write(getSerializer, gets.ToList());
                postText = Write(postSerializer, posts.ToList());
            }
            await saveLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // The get index is written before the post index; if the first write throws, the
                // second is skipped and the exception reaches the caller after the semaphore is
                // released.
                await AllServices.NetCache.WriteFileContentAsync(GetIndexFileName, getText).ConfigureAwait(false);
                await AllServices.NetCache.WriteFileContentAsync(PostIndexFileName, postText).ConfigureAwait(false);
            }
            finally
            {
                saveLock.Release();
            }
        }

        static string Write(XmlSerializer serializer, object value)
        {
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        #region posts and drafts

        /// <summary>
        /// Pending posts only: entries flagged as drafts are left out.
        /// </summary>
        public static Task<IEnumerable<HttpPostRequestMetadata>> GetNotDraftItems()
        {
            lock (indexLock)
            {
                return Task.FromResult<IEnumerable<HttpPostRequestMetadata>>(posts.Where(x => !x.IsDraft).ToList());
            }
        }

        /// <summary>
        /// Every entry, drafts included, as a copy.
        /// </summary>
        public static Task<IEnumerable<HttpPostRequestMetadata>> GetPendingEdits()
        {
            lock (indexLock)
            {
                return Task.FromResult<IEnumerable<HttpPostRequestMetadata>>(posts.ToList());
            }
        }

        /// <summary>
        /// The draft of the form with this UniqueId, or null.
        /// </summary>
        public static Task<HttpPostRequestMetadata> GetPendingEdit(string formUniqueId)
        {
            lock (indexLock)
            {
                return Task.FromResult(posts.FirstOrDefault(x => x.IsDraft && x.Uid == formUniqueId));
            }
        }

        /// <summary>
        /// The key is the entry's Filename, so this finds drafts and pending posts alike.
        /// </summary>
        public static Task<HttpPostRequestMetadata> GetPendingItem(string key)
        {
            lock (indexLock)
            {
                return Task.FromResult(posts.FirstOrDefault(x => x.Filename == key));
            }
        }

        /// <summary>
        /// The body is stored under the same name as the entry's Filename.
        /// </summary>
        public static async Task<string> GetSaveFormRequestAsString(string filename)
        {
            return await AllServices.NetCache.ReadFileContentAsync(filename).ConfigureAwait(false);
        }

        public static async Task<SaveFormRequest> GetSaveFormRequest(string filename)
        {
            var item = await GetPendingItem(filename).ConfigureAwait(false);
            var content = await GetSaveFormRequestAsString(filename).ConfigureAwait(false);
            // Both the index entry, for its MediaType, and the body are needed; without either the
            // result is null.
            if (item == null || string.IsNullOrWhiteSpace(content))
            {
                return null;
            }
            try
            {
                // The test is exact and case-sensitive: "text/xml" goes to XmlSerializer, anything
                // else, such as "application/json" or "Text/XML", to System.Text.Json with
                // camelCase names.
                return item.MediaType == "text/xml"
                    ? (SaveFormRequest)new XmlSerializer(typeof(SaveFormRequest)).Deserialize(new StringReader(content))
                    : JsonSerializer.Deserialize<SaveFormRequest>(content, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
            }
            catch (Exception exception)
            {
                AllServices.Logger.Warn("Unreadable draft " + filename + ": " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Keeps a post to send later, or a draft. A draft's context Key names the file, so saving
        /// a draft again replaces it; a post gets a file of its own, as the form then removes the
        /// item it was opened from.
        /// </summary>
        public static async Task<HttpPostRequestMetadata> CacheDataAsync(Uri url, SerializableHttpContent content, SaveFormRequestAppContext context, CancellationToken cancellation)
        {
            // Example: a draft with Key "k1" is stored as file "k1"; a post, or a draft without a
            // Key, gets a new 32-character hex name from Guid format "N".
            var filename = string.IsNullOrWhiteSpace(context?.Key) || context.IsDraft != true ? Guid.NewGuid().ToString("N") : context.Key;
            // The body is written before the index is touched, so if the write throws, the index
            // stays as it was.
            await AllServices.NetCache.WriteFileContentAsync(filename, content.Content).ConfigureAwait(false);
            var item = new HttpPostRequestMetadata
            {
                Filename = filename,
                Url = url.OriginalString,
                MediaType = content.MediaType,
                DataType = CacheDataInfoType.Form,
                IsDraft = context?.IsDraft ?? false,
                Uid = context?.UniqueId,
                RootUid = context?.RootUid,
                NodeIndex = context?.NodeIndex,
            };
            lock (indexLock)
            {
                // Drops the earlier entry for the same file, so the index holds one entry per
                // file; for a new Guid name nothing matches.
                posts.RemoveAll(x => x.Filename == filename);
                posts.Add(item);
            }
            await SaveAsync().ConfigureAwait(false);
            ItemsChanged?.Invoke(null, EventArgs.Empty);
            return item;
        }

        public static async Task RemoveItem(string filename)
        {
            // A null name is ignored: nothing is deleted and no event is raised.
            if (filename == null)
            {
                return;
            }
            int removed;
            lock (indexLock)
            {
                removed = posts.RemoveAll(x => x.Filename == filename);
            }
            // The file is deleted even when no entry matched; the index is saved and the event
            // raised only when an entry was removed.
            await AllServices.NetCache.DeleteFileAsync(filename).ConfigureAwait(false);
            if (removed > 0)
            {
                await SaveAsync().ConfigureAwait(false);
                ItemsChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        #endregion

        #region GET answers

        public static Task<HttpGetRequestMetadata> GetCacheDataItem(Uri url)
        {
            lock (indexLock)
            {
                return Task.FromResult(gets.FirstOrDefault(x => string.Equals(x.Url, url.OriginalString, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public static Task<HttpGetRequestMetadata> GetShortcut(string shortcutUid)
        {
            lock (indexLock)
            {
                // Only entries whose DataType is Shortcut can match.
                return Task.FromResult(gets.FirstOrDefault(x => x.DataType == CacheDataInfoType.Shortcut && x.Uid == shortcutUid));
            }
        }

        /// <summary>
        /// A byte body passes no rows, so the entry's record rows are left as they were.
        /// </summary>
        public static Task<HttpGetRequestMetadata> CacheDataAsync(byte[] content, string acceptHeader, Uri uri, string etag, CancellationToken cancellation)
        {
            return StoreAsync(uri, acceptHeader, etag, () => AllServices.NetCache.WriteFileContentAsync(new TalrerenFile(uri).Name, content), null);
        }

        /// <summary>
        /// For a shortcut or a mind map, the rows follow the records of the answer: a new record
        /// is unseen, and a record whose content changed is modified.
        /// </summary>
        public static async Task<HttpGetRequestMetadata> CacheDataAsync(string content, string acceptHeader, Uri uri, string etag, CancellationToken cancellation)
        {
            Tuple<string, string>[] rows = null;
            // A throwaway entry, never added to the index, used only to learn the DataType from
            // the URL.
            var kind = new HttpGetRequestMetadata { Url = uri.OriginalString };
            kind.UpdateNewProps();
            if (kind.DataType == CacheDataInfoType.Shortcut || kind.DataType == CacheDataInfoType.Mindmap)
            {
                var data = (await GenericDeserializer.Deserialize<DataContainer>(content, etag, acceptHeader).ConfigureAwait(false)).Result;
                // Each record becomes (Uid, base64 SHA-1 of the record serialized to XML as a
                // one-item list); SHA-1 gives 20 bytes, so each hash is 28 characters, and any
                // change in the record's XML changes it. If the answer deserializes to null, rows
                // stays null.
                rows = data?.Entities.Select(x => Tuple.Create(x.Uid, Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(new List<Entity> { x }.SerializeToXml()))))).ToArray();
            }
            return await StoreAsync(uri, acceptHeader, etag, () => AllServices.NetCache.WriteFileContentAsync(new TalrerenFile(uri).Name, content), rows).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the body write first, then updates the URL's entry, creating and adding it if the
        /// URL is new, and saves both indexes.
        /// </summary>
        static async Task<HttpGetRequestMetadata> StoreAsync(Uri uri, string acceptHeader, string etag, Func<Task> write, Tuple<string, string>[] rows)
        {
            await write().ConfigureAwait(false);
            var item = await GetCacheDataItem(uri).ConfigureAwait(false);
            lock (indexLock)
            {
                if (item == null)
                {
                    item = new HttpGetRequestMetadata { Url = uri.OriginalString };
                    gets.Add(item);
                }
                item.Filename = new TalrerenFile(uri).Name;
                // The etag is kept as RemoteId; GetObjectAsync hands it back to the deserializer.
                item.RemoteId = etag;
                item.MediaType = acceptHeader;
                item.LastModifiedDate = DateTime.Now;
                // Runs after Url and Filename are set, so the derived properties follow this
                // answer.
                item.UpdateNewProps();
                if (rows != null)
                {
                    var info = new CacheDataInfo { Items = item.Items };
                    info.SyncRows(rows.Select(x => x.Item1).ToArray());
                    info.SyncRows(rows);
                }
            }
            await SaveAsync().ConfigureAwait(false);
            return item;
        }

        /// <summary>
        /// The cached answer as a result from the disk, or null when its body is gone.
        /// </summary>
        public static async Task<TalrerenResult<T>> GetObjectAsync<T>(HttpGetRequestMetadata item, string acceptHeader) where T : class
        {
            // The body name comes from the URL, not from the entry's Filename field.
            var name = new TalrerenFile(new Uri(item.Url)).Name;
            TalrerenResult<T> result;
            // For a TalrerenFile only the body's existence is checked; it is neither read nor
            // parsed, and the result wraps a TalrerenFile for the URL.
            if (typeof(T) == typeof(TalrerenFile))
            {
                if (!await AllServices.NetCache.FileExistsAsync(name).ConfigureAwait(false))
                {
                    return null;
                }
                result = new TalrerenResult<T>(new TalrerenFile(new Uri(item.Url)) as T);
            }
            else
            {
                var content = await AllServices.NetCache.ReadFileContentAsync(name).ConfigureAwait(false);
                // Only a null read returns null; blank content still goes to the deserializer.
                if (content == null)
                {
                    return null;
                }
                result = await GenericDeserializer.Deserialize<T>(content, item.RemoteId, acceptHeader).ConfigureAwait(false);
            }
            // Marks the result as coming from disk, not from the server.
            result.Source = SourceResult.Disk;
            result.HttpGetRequestMetadata = item;
            return result;
        }

        public static Task<string> GetDataAsync(Uri uri, string etag)
        {
            // Reads the body under the name derived from the URL.
            return AllServices.NetCache.ReadFileContentAsync(new TalrerenFile(uri).Name);
        }

        /// <summary>
        /// Only LastModifiedDate changes; for an unknown URL nothing is saved and null is returned.
        /// </summary>
        public static async Task<HttpGetRequestMetadata> UpdateItem(Uri uri, CancellationToken cancellation)
        {
            var item = await GetCacheDataItem(uri).ConfigureAwait(false);
            if (item != null)
            {
                item.LastModifiedDate = DateTime.Now;
                await SaveAsync().ConfigureAwait(false);
            }
            return item;
        }

        /// <summary>
        /// An empty mind-map uid marks every row of the shortcut as read; else only that record's.
        /// </summary>
        public static async Task UpdateShortcutMindmapReadStatus(string shortcutUid, string mindmapUid)
        {
            var item = await GetShortcut(shortcutUid).ConfigureAwait(false);
            // An unknown shortcut changes and saves nothing.
            if (item == null)
            {
                return;
            }
            lock (indexLock)
            {
                foreach (var row in item.Items.Where(x => string.IsNullOrEmpty(mindmapUid) || x.Uid == mindmapUid))
                {
                    row.IsSeen = true;
                    row.IsModified = false;
                }
            }
            // Both indexes are saved even when no row matched.
            await SaveAsync().ConfigureAwait(false);
        }

        #endregion
    }
}
