/*
 * Maps per-row cache metadata to the HttpGetRequestDataRowMetadata table, linked to its parent
 * request metadata by foreign key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace Talreren.App.Core.Caching
{
    [Table("HttpGetRequestDataRowMetadata")]
    public class CacheDataRowInfo
    {
        [Key]
        [XmlIgnore]
        public int Id { get; set; }

        public string Uid { get; set; }

        public string RemoteId { get; set; }
        public bool IsModified { get; set; }

        public bool IsSeen { get; set; }

        /// <summary>
        /// The key and its navigation property below are left out of XML serialization, as is Id.
        /// </summary>
        [XmlIgnore]
        public int HttpGetRequestMetadataId { get; set; }

        [XmlIgnore]
        public HttpGetRequestMetadata HttpGetRequestMetadata { get; set; }
    }
}
