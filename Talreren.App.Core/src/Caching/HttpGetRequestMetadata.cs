/*
 * Cache record for a GET request, stored in its own table and serialized to XML. The Url goes out
 * under the element name "Request", while Id, MediaType, DataType and Uid are left out of the XML.
 * The two row counts are computed from Items and are not stored in the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Xml.Serialization;

namespace Talreren.App.Core.Caching
{
    [Table("HttpGetRequestMetadata")]
    public class HttpGetRequestMetadata : IHttpBaseRequestMetadata
    {
        [Key]
        [XmlIgnore]
        public int Id { get; set; }

        [XmlElement("Filename")]
        public string Filename { get; set; }

        [XmlIgnore]
        public string MediaType { get; set; }

        [XmlElement("LastModifiedDate")]
        public DateTime LastModifiedDate { get; set; }

        [XmlElement("RemoteId")]
        public string RemoteId { get; set; }

        [XmlElement("Request")]
        public string Url { get; set; }

        [XmlIgnore]
        public CacheDataInfoType DataType { get; set; }

        [XmlIgnore]
        public string Uid { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new record reports zero rows instead of failing.
        /// </summary>
        [XmlElement("DataRowInfo")]
        public List<CacheDataRowInfo> Items { get; set; } = new List<CacheDataRowInfo>();

        [NotMapped]
        [XmlIgnore]
        public int RowsCount => Items.Count();

        [NotMapped]
        [XmlIgnore]
        public int NewRowsCount => Items.Count(x => !x.IsSeen || x.IsModified);
    }
}
