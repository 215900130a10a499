/*
 * Holds outgoing requests waiting to be sent, keyed by string, each with its relative URL,
 * serialized content, draft flag and the LocalSettings.UserId current when it was queued,
 * persisted to pending_data.xml through AllServices.NetCache. Clear, CacheDataAsync and RemoveItem
 * change Items under lockObject and then rewrite the file before returning, and a completed write
 * raises ItemsChanged. LoadAsync restores the saved list, or an empty one when the file is missing
 * or unreadable.
 */
using Talreren.App.Core.Network;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Talreren.App.Core.PlatformSpecific
{
    public class PendingData
    {
        private const string DataFileName = "pending_data.xml";
        private readonly object lockObject = new object();

        [XmlElement("PendingItem")]
        public List<PendingDataItem> Items { get; set; } = new List<PendingDataItem>();

        public void Clear()
        {
            lock (lockObject)
            {
                Items.Clear();
                Task.Run(async () => await SaveAsync()).Wait();
            }
        }

        /// <summary>
        /// Reads without taking lockObject.
        /// </summary>
        public int Count()
        {
            return Items.Count;
        }

        /// <summary>
        /// Runs synchronously despite its name. An existing item with the same key is replaced, so
        /// a key appears at most once, and SingleOrDefault throws if several already match. A blank
        /// key leaves Key at its default.
        /// </summary>
        public void CacheDataAsync(string relativeUrl, SerializableHttpContent value, string key, bool isDraft = false)
        {
            lock (lockObject)
            {
                PendingDataItem item = Items.SingleOrDefault(x => x.Key == key);
                if (Items.Contains(item))
                    Items.Remove(item);

                item = new PendingDataItem
                {
                    RelativeUrl = relativeUrl,
                    Value = value,
                    IsDraft = isDraft,
                    UserId = LocalSettings.UserId
                };

                if (!string.IsNullOrWhiteSpace(key))
                    item.Key = key;
                Items.Add(item);

                Task.Run(async () => await SaveAsync()).Wait();
            }
        }

        static XmlSerializer ser = new XmlSerializer(typeof(PendingData));

        /// <summary>
        /// Raised with null args on the thread running the save, only after serialization succeeds;
        /// an exception thrown by a handler is swallowed with the save.
        /// </summary>
        public event EventHandler ItemsChanged;

        private async Task SaveAsync()
        {
            try
            {
                using (var stream = await AllServices.NetCache.OpenForWriteAsync(DataFileName))
                {
                    ser.Serialize(stream, this);
                    ItemsChanged?.Invoke(this, null);
                }
            }
            catch
            {
            }
        }

        public static async Task<PendingData> LoadAsync()
        {
            return await CreateInstance();
        }

        private static async Task<PendingData> CreateInstance()
        {
            try
            {
                using (Stream stream = await AllServices.NetCache.OpenForReadAsync(DataFileName))
                    if (stream != null)
                        return (PendingData)ser.Deserialize(stream);
            }
            catch
            {
            }
            return new PendingData();
        }

        /// <summary>
        /// Saves only when a matching item was found and removed.
        /// </summary>
        public void RemoveItem(string key)
        {
            lock (lockObject)
            {
                PendingDataItem item = Items.SingleOrDefault(x => x.Key == key);
                if (Items.Contains(item))
                {
                    Items.Remove(item);
                    Task.Run(async () => await SaveAsync()).Wait();
                }
            }
        }

        public SerializableHttpContent GetItem(string key)
        {
            lock (lockObject)
            {
                return InternalGetItem(key)?.Value;
            }
        }

        /// <summary>
        /// Callers must hold lockObject. Returns the first match, or null when the key is absent,
        /// so GetItem then yields null.
        /// </summary>
        private PendingDataItem InternalGetItem(string key)
        {
            return Items.FirstOrDefault(i => i.Key == key);
        }
    }
}
