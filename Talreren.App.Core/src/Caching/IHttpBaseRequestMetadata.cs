/*
 * Shared metadata contract that lets the caching extensions work on both GET and POST records.
 */
using System;

namespace Talreren.App.Core.Caching
{
    public enum CacheDataInfoType
    {
        /// <summary>
        /// Zero, so a record is None until UpdateNewProps classifies it.
        /// </summary>
        None,
        Shortcut,
        Mindmap,
        Form,
        Layouts,
    }

    public interface IHttpBaseRequestMetadata
    {
        int Id { get; set; }

        string Filename { get; set; }

        string MediaType { get; set; }

        DateTime LastModifiedDate { get; set; }

        string RemoteId { get; set; }

        string Url { get; set; }

        CacheDataInfoType DataType { get; set; }

        string Uid { get; set; }
    }
}
