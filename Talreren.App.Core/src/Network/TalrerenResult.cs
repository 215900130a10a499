/*
 * Reports the outcome of a network call: error category, server error body, exception, source,
 * etag and request metadata, with the generic subclass adding the payload.
 */
using Talreren.App.Core.Caching;
using Talreren.App.Core.Logging;
using Talreren.App.Core.WsModel;
using System;

namespace Talreren.App.Core.Network
{
    public class TalrerenResult
    {
        public ErrorResponse ServerError { get; set; }

        /// <summary>
        /// A postponed call counts as success even though the postponed constructor sets ErrorType
        /// to WEB.
        /// </summary>
        public bool IsSuccess => ErrorType == ErrorType.SUCCESS || IsPostponed;

        public bool IsPostponed { get; set; }

        public ErrorType ErrorType { get; set; }

        public SourceResult Source { get; set; }

        public string Etag { get; internal set; }

        public Exception Exception { get; set; }

        public TalrerenResult()
        {
        }

        /// <summary>
        /// With postponed true the result is a success; with false it is a WEB failure.
        /// </summary>
        public TalrerenResult(bool postponed)
        {
            ErrorType = ErrorType.WEB;
            IsPostponed = postponed;
        }

        public HttpGetRequestMetadata HttpGetRequestMetadata { get; set; }

        public override string ToString()
        {
            return IsSuccess ? "OK" + (IsPostponed ? " (postponed)" : "") : "KO " + ErrorType.ToString();
        }
    }

    public class TalrerenResult<T> : TalrerenResult
    {
        public T Result { get; set; }

        /// <summary>
        /// False whenever Result is null, including results built by the bool constructor.
        /// </summary>
        public bool HasResult => IsSuccess && Result != null;

        public TalrerenResult()
        { }

        public TalrerenResult(T data)
        {
            Result = data;
        }

        public TalrerenResult(bool postponed) : base(postponed)
        {
        }
    }
}
