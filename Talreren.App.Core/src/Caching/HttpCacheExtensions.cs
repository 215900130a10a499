/*
 * Turns a cached request's URL into a structured query and classifies the request from it.
 * ToQueryItem splits the URL into its last path segment and its query parameters, and adds the
 * RemoteId hash. UpdateNewProps builds that item and writes DataType back onto the same metadata
 * object, plus Uid for shortcuts and mind maps.
 */
using Talreren.App.Core.Network;
using Talreren.App.Core.WsModel;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Talreren.App.Core.Caching
{
    public static class HttpCacheExtensions
    {
        public static WsQueryItem ToQueryItem(
            this IHttpBaseRequestMetadata @this)
        {
            // Create a new Uri object.
            var uri = new System.Uri(@this.Url);
            // Repeated keys such as a=1&a=2 come back as one entry whose value is "1,2", so the
            // dictionary gets one pair for each distinct key.
            var query = HttpUtility.ParseQueryString(uri.Query);

            IDictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (string key in query.AllKeys)
            {
                dictionary.Add(key, query[key]);
            }

            return new WsQueryItem
            {
                Service = uri.Segments.LastOrDefault(),
                Hash = @this.RemoteId,
                Parameters = dictionary.Select(x => new WsQueryItemParameter
                {
                    Key = x.Key,
                    Value = x.Value
                }).ToArray()
            };
        }

        public static void UpdateNewProps(
            this IHttpBaseRequestMetadata @this)
        {
            var queryItem = @this.ToQueryItem();
            // Checks run in this order and the first match wins; if none match, DataType and Uid
            // keep their earlier values.
            if (queryItem.IsShortcut())
            {
                @this.DataType = CacheDataInfoType.Shortcut;
                @this.Uid = queryItem.Get("fId");
            }
            else if (queryItem.IsMindmap())
            {
                @this.DataType = CacheDataInfoType.Mindmap;
                @this.Uid = queryItem.Get("uid");
            }
            else if (queryItem.IsForm())
            {
                @this.DataType = CacheDataInfoType.Form;
            }
            else if (queryItem.IsLayouts())
            {
                @this.DataType = CacheDataInfoType.Layouts;
            }
        }

        public static SerializableHttpContent GetSerializableHttpContent(
            this HttpPostRequestMetadata @this,
            string content = null)
        {
            return new SerializableHttpContent
            {
                Content = content,
                MediaType = @this.MediaType
            };
        }
    }
}
