/*
 * Cache record for a POST request in its own table, with draft and position fields beyond the
 * shared metadata.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace Talreren.App.Core.Caching
{
    [Table("HttpPostRequestMetadata")]
    public class HttpPostRequestMetadata : IHttpBaseRequestMetadata
    {
        [Key]
        [XmlIgnore]
        public int Id { get; set; }

        public string Filename { get; set; }

        public string MediaType { get; set; }

        /// <summary>
        /// A new record is stamped with its creation time in UTC unless it is set otherwise.
        /// </summary>
        public DateTime LastModifiedDate { get; set; } = DateTime.UtcNow;

        public string RemoteId { get; set; }

        public string Url { get; set; }

        public CacheDataInfoType DataType { get; set; }

        public string Uid { get; set; }

        public bool IsDraft { get; set; }

        public string RootUid { get; set; }

        /// <summary>
        /// Nullable, so a record can have no node index.
        /// </summary>
        public int? NodeIndex { get; set; }
    }
}
