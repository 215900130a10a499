/*
 * Holds one queued HTTP payload with its relative URL, owning user and draft flag, stamped at
 * creation.
 */
using Talreren.App.Core.Network;
using System;

namespace Talreren.App.Core.PlatformSpecific
{
    public class PendingDataItem
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string unless one is assigned.
        /// </summary>
        public string Key { get; set; } = Guid.NewGuid().ToString();

        public DateTime Date { get; set; } = DateTime.UtcNow;

        public bool IsDraft { get; set; }

        public string RelativeUrl { get; set; }

        public SerializableHttpContent Value { get; set; }

        public string UserId { get; set; }
    }
}
