/*
 * Wraps one HttpClient that talks to the web service in the content type given by accept_header,
 * adds session and device headers to its requests, and puts an ETag cache and an offline post
 * queue in front of it. InitAsync must run before any request: it builds the client, restores the
 * stored session, sets the headers, loads the cache and then flushes queued posts. GETs check
 * CacheDataService before and after going to the network, send If-None-Match, and turn 304 replies
 * into cached content. POSTs can be parked in the same cache when offline or when sending fails,
 * and SendPendingData replays them when connectivity changes. When sending fails, the methods
 * return a TalrerenResult with an ErrorType rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Talreren.App.Core.Caching;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Serialization;
using Talreren.App.Core.WsModel;
using Xamarin.Essentials;

namespace Talreren.App.Core.Network
{
  /// <summary>
  /// Subclasses build their service calls on the protected Get/Post/Put/Delete helpers, all of
  /// which share the single httpClient and its default headers.
  /// </summary>
  public class TalrerenWebClientBase
  {
    #region fields

    private const string IfNoneMatchHeader = "If-None-Match";
    private const string ETagHeader = "ETag";

    /// <summary>
    /// Stays null until InitAsync runs, so the request helpers need InitAsync to have completed
    /// first.
    /// </summary>
    private HttpClient httpClient;
    /// <summary>
    /// This one media type is used for the Accept header, for serializing request bodies, for
    /// deserializing responses and for storing cache entries.
    /// </summary>
    public readonly string accept_header;
    /// <summary>
    /// Guards SendPendingData so that a connectivity event arriving during a replay does not start
    /// a second pass over the same queue.
    /// </summary>
    private bool sending;

    /// <summary>
    /// Static, so header rebuilds are serialized across every instance of this class, not only
    /// within one.
    /// </summary>
    private static readonly object headersLock = new object();

    /// <summary>
    /// Sent as the Talreren-Session header; it is empty until InitAsync restores it from
    /// LocalSettings, and ClearSessionAsync empties it again.
    /// </summary>
    protected string sessionId = string.Empty;
    protected string customerId = string.Empty;
    protected string sessionLogin = string.Empty;
    protected string sessionPassword = string.Empty;
    /// <summary>
    /// Resolved through the Xamarin.Forms DependencyService when the instance is created, and used
    /// to unprotect the stored session ID and password.
    /// </summary>
    protected IStringProtection stringProtector = Xamarin.Forms.DependencyService.Get<IStringProtection>();

    #endregion

    #region ctors

    public TalrerenWebClientBase(string accept_header)
    {
      this.accept_header = accept_header;
    }

    #endregion

    public string SessionLogin => sessionLogin;

    /// <summary>
    /// Must complete before any request helper is called; later calls replace the client and run
    /// the same setup again.
    /// </summary>
    public async Task InitAsync()
    {
      HttpClientHandler handler;
      // On Android and iOS the native handler carries its own 3-minute timeout and has caching
      // disabled, because response caching is handled by CacheDataService through ETags.
      if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
      {
        handler = new ModernHttpClient.NativeMessageHandler
        {
          AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
          Timeout = new TimeSpan(0, 3, 0),
          DisableCaching = true
        };
      }
      else
      {
        handler = new HttpClientHandler
        {
          AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
          MaxConnectionsPerServer = 10
        };
      }
      httpClient = new HttpClient(handler)
      {
        Timeout = new TimeSpan(0, 3, 0)
      };
      // This is a process-wide ServicePointManager setting, so it affects other HttpClient users
      // in the app as well.
      ServicePointManager.DefaultConnectionLimit = 10;

      if (!string.IsNullOrWhiteSpace(LocalSettings.SessionId))
      {
        //The session ID does not have to be protected,
        //but the conversion from Base64 to string can take a while,
        //so we do it on a different thread to get a speed-up
        sessionId = await stringProtector.UnprotectAsync(LocalSettings.SessionId).ConfigureAwait(false);
      }

      // The login is stored in plain form, while the password, like the session ID, has to be
      // unprotected first.
      sessionLogin = LocalSettings.SessionLogin;
      if (!string.IsNullOrEmpty(LocalSettings.SessionPassword))
      {
        sessionPassword = await stringProtector.UnprotectAsync(LocalSettings.SessionPassword).ConfigureAwait(false);
      }

      // Called after the session fields are restored so that the Session and Authorization headers
      // carry the stored values.
      UpdateDefaultRequestHeaders();

      // Subscribing only on a known platform means a connectivity change on an Unknown platform
      // never triggers a replay; there, the queue is flushed only by the call at the end of this
      // method.
      if (DeviceInfo.Platform != DevicePlatform.Unknown)
      {
        Connectivity.ConnectivityChanged +=
          delegate
          {
            SendPendingData();
          };
      }

      // The cache is loaded before the first SendPendingData because that method reads its queued
      // posts from the cache.
      await CacheDataService.LoadAsync().ConfigureAwait(false);
      SendPendingData();
    }

    /// <summary>
    /// The in-memory fields are cleared and the headers rebuilt before the persisted settings are
    /// nulled, so requests made afterwards on this client carry an empty session.
    /// </summary>
    public void ClearSessionAsync()
    {
      sessionId = string.Empty;
      sessionLogin = string.Empty;
      sessionPassword = string.Empty;
      UpdateDefaultRequestHeaders();

      LocalSettings.SessionId = null;
      LocalSettings.SessionLogin = null;
      LocalSettings.SessionPassword = null;
      LocalSettings.SessionExpiration = null;
      LocalSettings.UserId = null;
      LocalSettings.LastUid = null;
      LocalSettings.SelectedCountries = null;
    }

    /// <summary>
    /// Rebuilds every default header from the current fields and LocalSettings; call it again after
    /// any session, language or location change. It does nothing before InitAsync has created the
    /// client.
    /// </summary>
    public void UpdateDefaultRequestHeaders()
    {
      lock (headersLock)
      {
        if (httpClient == null)
        {
          return;
        }
        httpClient.DefaultRequestHeaders.Clear();
        httpClient.DefaultRequestHeaders.Accept.Clear();
        httpClient.DefaultRequestHeaders.AcceptEncoding.Clear();
        httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
        httpClient.DefaultRequestHeaders.UserAgent.Clear();
        httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("Talreren HTTP Client/" + CustomDeviceInfo.AppVersion);
        httpClient.DefaultRequestHeaders.Add("Talreren-CustomerID", customerId);
        httpClient.DefaultRequestHeaders.Add("Talreren-Session", sessionId);
        httpClient.DefaultRequestHeaders.Add("Talreren-IMEI", CustomDeviceInfo.DeviceId);
        // A stored UI language takes precedence; otherwise the current culture's two-letter code
        // is lower-cased, for example "en".
        httpClient.DefaultRequestHeaders.Add("Talreren-Language", LocalSettings.LastUiIso ?? System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower());
        httpClient.DefaultRequestHeaders.Add("Talreren-Culture",
          System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_'));
        httpClient.DefaultRequestHeaders.Add("Talreren-Device", CustomDeviceInfo.Device);
        httpClient.DefaultRequestHeaders.Add("Talreren-OS", CustomDeviceInfo.OperatingSystem);
        httpClient.DefaultRequestHeaders.Add("Talreren-Version", TalrerenInfo.ProductId + "/" + CustomDeviceInfo.AppVersion);
        httpClient.DefaultRequestHeaders.Add("Talreren-OSVersion", CustomDeviceInfo.OperatingSystemVersion);
        // Both coordinates use the invariant culture and up to six decimals, so 52.1234567 and 4.5
        // are sent as "52.123457,4.5".
        httpClient.DefaultRequestHeaders.Add("Talreren-Geolocation", LocalSettings.LastKnownLatitude.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture)+","+LocalSettings.LastKnownLongitude.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture));

        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(accept_header));

        // The Authorization header is set only when SendCredentials is on; otherwise it stays
        // cleared after the DefaultRequestHeaders.Clear above.
        if (TalrerenInfo.SendCredentials)
        {
          // An anonymous login uses the device ID as the user name, and the password is still the
          // one kept at sign-in. For example, "dev1:pw" is Base64-encoded into the Basic header.
          var login = TalrerenInfo.AnonymousLogin ? CustomDeviceInfo.DeviceId : LocalSettings.SessionLogin;
          httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Basic",
              Convert.ToBase64String(
                Encoding.ASCII.GetBytes(login + ":" +
                                        sessionPassword)));
        }
      }
    }

    /// <summary>
    /// Declared async void so it can be fired from the connectivity event and InitAsync without
    /// being awaited; its exceptions are caught and logged here.
    /// </summary>
    private async void SendPendingData()
    {
      if (!CustomDeviceInfo.IsConnected)
      {
        return;
      }
      // A replay that is already running skips this call, and nothing queues it for later.
      if (sending)
      {
        return;
      }
      sending = true;

      try
      {
        AllServices.Logger.Info("sending pending data");

        // Drafts are never sent here; they stay in the cache until something else changes them.
        var pendingItems = await CacheDataService.GetNotDraftItems().ConfigureAwait(false);
        foreach (var pendingItem in pendingItems)
        {
          var jsonStr = await CacheDataService.GetSaveFormRequestAsString(pendingItem.Filename).ConfigureAwait(false);
          if (jsonStr != null)
          {
            // postponeIfNoAccess is false so that a failed replay returns an error instead of
            // adding the same post to the cache a second time.
            var res = await PostAsync<EmptyResponse>(new Uri(pendingItem.Url), pendingItem.GetSerializableHttpContent(jsonStr), null, false).ConfigureAwait(false);
            // An item is removed only when the server accepted it, so failures stay queued for the
            // next connectivity change.
            if (res.IsSuccess)
            {
              await CacheDataService.RemoveItem(pendingItem.Filename).ConfigureAwait(false);
            }
            AllServices.Logger.Info<EmptyResponse>("pending post result: {0}", res);
          }
        }
      }
      catch (Exception exception)
      {
        AllServices.Logger.Error("Failed to send pending data", exception);
      }
      finally
      {
        sending = false;
      }
    }


    /// <summary>
    /// The server sees DELETE at the base URI plus relativeUrl plus "/" plus id, for example
    /// ".../orders/42". Send exceptions are reported as UNKNOWN without distinguishing timeouts.
    /// </summary>
    protected async Task<TalrerenResult<T>> DeleteAsync<T>(string relativeUrl, string id, CancellationToken cancellation) where T : class
    {
      var url = new Uri(LocalSettings.WsServiceUriBase + relativeUrl);

      AllServices.Logger.Info("POST " + relativeUrl);
      if (!CustomDeviceInfo.IsConnected)
      {
        AllServices.Logger.Error("No internet access");
        return new TalrerenResult<T> { ErrorType = ErrorType.WEB };
      }

      HttpResponseMessage response;
      try
      {
        response = await httpClient.DeleteAsync(url?.ToString() + "/" + id).ConfigureAwait(false);
      }
      catch (Exception exception)
      {
        AllServices.Logger.Warn("Web error " + exception.Message);
        return new TalrerenResult<T> { ErrorType = ErrorType.UNKNOWN, Exception = exception };
      }

      // The response is never treated as cacheable, because ForceRefreshOnline is passed.
      return await GetResult<T>(response, CacheStrategy.ForceRefreshOnline, cancellation).ConfigureAwait(false);
    }

    /// <summary>
    /// Unpacks the request object so that its postpone flag and draft context reach the Uri-based
    /// overload.
    /// </summary>
    protected Task<TalrerenResult<T>> PostAsync<T>(TalrerenPostRequest request, CancellationToken cancellation = default(CancellationToken)) where T : class
    {
      return this.PostAsync<T>(request.RelativeUrl, request.Data, request.SaveFormRequestAppContext, request.PostponeIfNoAccess, cancellation );
    }

    protected Task<TalrerenResult<T>> PostAsync<T>(string relativeUrl, object data, SaveFormRequestAppContext context = null, bool postponeIfNoAccess = true, CancellationToken cancellation = default(CancellationToken)) where T : class
    {
      var url = new Uri(LocalSettings.WsServiceUriBase + relativeUrl);

      return PostAsync<T>(url, data, context, postponeIfNoAccess, cancellation);
    }

    /// <summary>
    /// Has three outcomes: draft data is cached and never sent, a postponable post is cached when
    /// offline or when sending fails, and anything else goes to GetResult. Cached posts report
    /// success immediately, with no server response.
    /// </summary>
    protected async Task<TalrerenResult<T>> PostAsync<T>(Uri url, object data, SaveFormRequestAppContext context = null, bool postponeIfNoAccess = true, CancellationToken cancellation = default(CancellationToken)) where T : class
    {
      // Data that is already a SerializableHttpContent is sent as is; any other object is
      // serialized in the accept_header format.
      var serializableContent = data is SerializableHttpContent ? (SerializableHttpContent)data : data.GetSerializableContent(accept_header);

      // A draft is only stored locally, and SendPendingData skips it because it asks for non-draft
      // items.
      if (context?.IsDraft ?? false)
      {
        await CacheDataService.CacheDataAsync(url, serializableContent, context, cancellation).ConfigureAwait(false);
        return new TalrerenResult<T>(true);
      }

      var content = serializableContent.ToHttpContent();

      AllServices.Logger.Info("POST " + url.OriginalString + " " + content.ToString());
      if (!CustomDeviceInfo.IsConnected)
      {
        AllServices.Logger.Error("No internet access");
        if (postponeIfNoAccess)
        {
          await CacheDataService.CacheDataAsync(url, serializableContent, context, cancellation).ConfigureAwait(false);
          return new TalrerenResult<T>(true);
        }
        return new TalrerenResult<T> { ErrorType = ErrorType.WEB };
      }

      // The linked source follows the caller's token, so caller cancellation is checked first and
      // reported as CANCELED before any queueing.
      var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
      HttpResponseMessage response;
      try
      {
        response = await httpClient.PostAsync(url, content, cts.Token).ConfigureAwait(false);
      }
      catch (Exception exception)
      {
        if (cancellation.IsCancellationRequested)
        {
          return new TalrerenResult<T> { ErrorType = ErrorType.CANCELED };
        }
        // When postponeIfNoAccess is true, any send exception other than the caller's cancellation
        // queues the post and reports success. The TIMEOUT and SERVER results below therefore only
        // occur when it is false.
        if (postponeIfNoAccess)
        {
          await CacheDataService.CacheDataAsync(url, serializableContent, context, cancellation).ConfigureAwait(false);
          return new TalrerenResult<T>(true);
        }

        // A TaskCanceledException that arrives while the token was not cancelled comes from the
        // HttpClient's 3-minute timeout.
        var timeoutReached = exception is TaskCanceledException &&
                             !cts.IsCancellationRequested;

        if (timeoutReached)
        {
          return new TalrerenResult<T> { ErrorType = ErrorType.TIMEOUT };
        }
        return new TalrerenResult<T> { ErrorType = ErrorType.SERVER };
      }

      return await GetResult<T>(response, CacheStrategy.ForceRefreshOnline, cancellation).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike POST, PUT is never queued: when offline it returns WEB at once.
    /// </summary>
    protected Task<TalrerenResult<T>> PutAsync<T>(string relativeUrl, object data, CancellationToken cancellation) where T : class
    {
      var url = new Uri(LocalSettings.WsServiceUriBase + relativeUrl);

      return PutAsync<T>(url, data, cancellation);
    }

    protected async Task<TalrerenResult<T>> PutAsync<T>(Uri url, object data, CancellationToken cancellation) where T : class
    {
      var content = (data is SerializableHttpContent ? (SerializableHttpContent)data : data.GetSerializableContent(accept_header)).ToHttpContent();

      AllServices.Logger.Info("PUT " + url.OriginalString + " " + content.ToString());
      if (!CustomDeviceInfo.IsConnected)
      {
        AllServices.Logger.Error("No internet access");
        return new TalrerenResult<T> { ErrorType = ErrorType.WEB };
      }

      // Nothing in this method cancels this source, so any TaskCanceledException thrown by
      // PutAsync is reported as TIMEOUT.
      var cts = new CancellationTokenSource();
      HttpResponseMessage response;
      try
      {
        response = await httpClient.PutAsync(url, content, cts.Token).ConfigureAwait(false);
      }
      catch (Exception exception)
      {
        var timeoutReached = exception is TaskCanceledException &&
                             !cts.IsCancellationRequested;

        if (timeoutReached)
        {
          return new TalrerenResult<T> { ErrorType = ErrorType.TIMEOUT };
        }
        return new TalrerenResult<T> { ErrorType = ErrorType.SERVER };
      }

      return await GetResult<T>(response, CacheStrategy.ForceRefreshOnline, cancellation).ConfigureAwait(false);
    }

    protected Task<TalrerenResult<T>> GetAsync<T>(TalrerenGetRequest request, CancellationToken cancellation) where T : class
    {
      return this.GetAsync<T>(request.RelativeUrl, request.Parameters, request.Cache, cancellation);
    }

    /// <summary>
    /// Cache use depends on the strategy. With Default, a cached entry is returned without any
    /// network call. With ForceRefreshOffline, the cache is used only when offline. When the send
    /// itself fails, any cached entry is returned whatever the strategy.
    /// </summary>
    protected async Task<TalrerenResult<T>> GetAsync<T>(string relativeUrl, object parameters = null,
      CacheStrategy cache = CacheStrategy.Default, CancellationToken cancellation = default(CancellationToken)) where T : class
    {
      var url = UriUtils.BuildUrl(LocalSettings.WsServiceUriBase, relativeUrl, parameters);
      // A URL that cannot be built gives an empty result with no error type, and no request is
      // sent.
      if (url == null)
      {
        return new TalrerenResult<T>();
      }

      var item = await CacheDataService.GetCacheDataItem(url).ConfigureAwait(false);
      // remoteId is the ETag that was stored with the cached response; null means this URL has
      // nothing cached.
      var remoteId = item?.RemoteId;

      if (remoteId != null && cache == CacheStrategy.Default)
      {
        var cachedResult = await CacheDataService.GetObjectAsync<T>(item, accept_header).ConfigureAwait(false);
        if (cachedResult != null)
        {
          return cachedResult;
        }
      }

      if (!CustomDeviceInfo.IsConnected)
      {
        if (remoteId != null && cache == CacheStrategy.ForceRefreshOffline)
        {
          var cachedOfflineResult = await CacheDataService.GetObjectAsync<T>(item, accept_header).ConfigureAwait(false);
          if (cachedOfflineResult != null)
          {
            return cachedOfflineResult;
          }
        }
        AllServices.Logger.Warn("No internet access");
        return new TalrerenResult<T> { ErrorType = ErrorType.WEB };
      }

      var request = new HttpRequestMessage(HttpMethod.Get, url);
      // Sending the stored ETag lets the server answer 304, which GetResult then serves from the
      // cache.
      if (remoteId != null)
      {
        request.Headers.TryAddWithoutValidation(IfNoneMatchHeader, remoteId);
      }
      var cts = new CancellationTokenSource();
      HttpResponseMessage response;
      try
      {
        AllServices.Logger.Info(url.OriginalString);
        response = await httpClient.SendAsync(request, cts.Token).ConfigureAwait(false);
        AllServices.Logger.Info("END:" + url.OriginalString);
      }
      catch (Exception exception)
      {
        AllServices.Logger.Warn("Web error " + exception.Message);
        if (remoteId != null)
        {
          var cachedResult = await CacheDataService.GetObjectAsync<T>(item, accept_header).ConfigureAwait(false);
          if (cachedResult != null)
          {
            return cachedResult;
          }
        }

        var timeoutReached = exception is TaskCanceledException &&
                             !cts.IsCancellationRequested;

        if (timeoutReached)
        {
          return new TalrerenResult<T> { ErrorType = ErrorType.TIMEOUT, Exception = exception };
        }
        return new TalrerenResult<T> { ErrorType = ErrorType.UNKNOWN, Exception = exception };
      }

      // Files are read as bytes. The cast is valid because T is TalrerenFile in this branch.
      if (typeof(T) == typeof(TalrerenFile))
      {
        // The as-cast never yields null here, because T equals TalrerenFile in this branch.
        return await GetFileResult(response, cache, cancellation).ConfigureAwait(false) as TalrerenResult<T>;
      }

      return await GetResult<T>(response, cache, cancellation).ConfigureAwait(false);
    }

    /// <summary>
    /// Only 200 and 304 count as success. A 304 takes its body from the cache using the ETag sent
    /// in If-None-Match, while a 200 is cached under its ETag unless the strategy is NoCache. Other
    /// statuses are deserialized as an error body, or become WEB for an empty 404 and UNKNOWN for
    /// other empty replies.
    /// </summary>
    protected async Task<TalrerenResult<T>> GetResult<T>(HttpResponseMessage response, CacheStrategy cache, CancellationToken cancellation) where T : class
    {
      // A cancellation noticed after the response arrived discards it, and nothing is cached.
      if (cancellation.IsCancellationRequested)
      {
        return new TalrerenResult<T> { ErrorType = ErrorType.CANCELED };
      }

      var content = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);

      if (new List<HttpStatusCode> {HttpStatusCode.OK, HttpStatusCode.NotModified}.Contains(response.StatusCode))
      {
        var uri = response.RequestMessage.RequestUri;

        HttpGetRequestMetadata updated = null;

        SourceResult source;
        string etag;
        if (response.StatusCode == HttpStatusCode.NotModified)
        {
          source = SourceResult.ServerSameHash;
          // A 304 carries no ETag of its own, so the one sent in the request identifies the cached
          // entry.
          etag = response.RequestMessage.Headers.GetValues(IfNoneMatchHeader).FirstOrDefault();
          content = await CacheDataService.GetDataAsync(uri, etag).ConfigureAwait(false);
          // UpdateItem refreshes the cache entry's metadata, which is returned to the caller in
          // HttpGetRequestMetadata.
          updated = await CacheDataService.UpdateItem(uri, cancellation).ConfigureAwait(false);
        }
        else
        {
          source = SourceResult.Server;
          response.Headers.TryGetValues(ETagHeader, out var values);
          etag = values?.FirstOrDefault();

          if (cache != CacheStrategy.NoCache && !string.IsNullOrEmpty(etag))
          {
            // Quotes are stripped before storing, so a header value of "abc" in quotes is stored
            // as abc.
            updated = await CacheDataService.CacheDataAsync(content, accept_header, uri, etag.Trim('"'), cancellation).ConfigureAwait(false);
          }
        }

        // The untrimmed ETag is passed along with the content for deserialization.
        var result = await GenericDeserializer.Deserialize<T>(content, etag, accept_header).ConfigureAwait(false);

        result.Source = source;
        result.HttpGetRequestMetadata = updated;

        return result;
      }
      if (!string.IsNullOrEmpty(content))
      {
        return GenericDeserializer.DeserializeError<T>(content, accept_header);
      }
      return new TalrerenResult<T>
      {
        ErrorType = response.StatusCode == HttpStatusCode.NotFound
          ? ErrorType.WEB
          : ErrorType.UNKNOWN
      };
    }

    /// <summary>
    /// Works like GetResult but on raw bytes: the bytes go into the cache, and the result holds
    /// only a TalrerenFile built from the request URI.
    /// </summary>
    protected async Task<TalrerenResult<TalrerenFile>> GetFileResult(HttpResponseMessage response, CacheStrategy cache, CancellationToken cancellation)
    {
      var data = response.Content == null ? null : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

      if (new List<HttpStatusCode> {HttpStatusCode.OK, HttpStatusCode.NotModified}.Contains(response.StatusCode))
      {
        var uri = response.RequestMessage.RequestUri;

        HttpGetRequestMetadata updated = null;

        SourceResult source;
        string etag;
        if (response.StatusCode == HttpStatusCode.NotModified)
        {
          source = SourceResult.ServerSameHash;
          etag = response.RequestMessage.Headers.GetValues(IfNoneMatchHeader).FirstOrDefault();
          // Unlike GetResult, a 304 reads no cached data here; only the entry's metadata is
          // refreshed.
          updated = await CacheDataService.UpdateItem(uri, cancellation).ConfigureAwait(false);
        }
        else
        {
          source = SourceResult.Server;
          response.Headers.TryGetValues(ETagHeader, out var values);
          etag = values?.FirstOrDefault();

          if (cache != CacheStrategy.NoCache && !string.IsNullOrEmpty(etag))
          {
            updated = await CacheDataService.CacheDataAsync(data, accept_header, uri, etag.Trim('"'), cancellation).ConfigureAwait(false);
          }
        }

        return new TalrerenResult<TalrerenFile>(new TalrerenFile(response.RequestMessage.RequestUri)) { Source = source, HttpGetRequestMetadata = updated };
      }
      if (data != null)
      {
        // Error bodies are decoded with Encoding.Default before being parsed with the same error
        // deserializer as text responses.
        return GenericDeserializer.DeserializeError<TalrerenFile>(Encoding.Default.GetString(data), accept_header);
      }
      return new TalrerenResult<TalrerenFile>
      {
        ErrorType = response.StatusCode == HttpStatusCode.NotFound
          ? ErrorType.WEB
          : ErrorType.UNKNOWN
      };
    }
  }
}
