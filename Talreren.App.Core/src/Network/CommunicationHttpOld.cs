/*
 * Two plain holders describe a request before it is sent: a GET with a relative URL, optional
 * parameters and a CacheStrategy, and a POST with a relative URL, a payload, an optional form
 * context and a flag for postponing when there is no access. Neither class sends anything itself.
 */
using Talreren.App.Core.Logging;
using Talreren.App.Core.Caching;
using Talreren.App.Core.WsModel;
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using System.Net.Http;
using Plugin.Settings;

namespace Talreren.App.Core.Network
{
    public class TalrerenGetRequest
    {
        public TalrerenGetRequest(string relativeUrl)
        {
            RelativeUrl = relativeUrl;
        }

        public string RelativeUrl { get; set; }

        public object Parameters { get; set; }

        public CacheStrategy Cache { get; set; }
    }

    public class TalrerenPostRequest
    {
        /// <summary>
        /// The only constructor always assigns this property, so the initializer value is always
        /// replaced; the effective default comes from the constructor's postponeIfNoAccess = true.
        /// </summary>
        public bool PostponeIfNoAccess { get; set; } = true;

        public TalrerenPostRequest(string relativeUrl, object data, SaveFormRequestAppContext context = null, bool postponeIfNoAccess = true)
        {
            RelativeUrl = relativeUrl;
            Data = data;
            PostponeIfNoAccess = postponeIfNoAccess;
            SaveFormRequestAppContext = context;
        }

        public string RelativeUrl { get; set; }

        public object Data { get; set; }

        public SaveFormRequestAppContext SaveFormRequestAppContext { get; set; }
    }
}
