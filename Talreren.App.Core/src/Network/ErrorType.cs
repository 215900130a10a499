namespace Talreren.App.Core.Network
{
    /// <summary>
    /// SUCCESS is the default value.
    /// </summary>
    public enum ErrorType
    {
        SUCCESS,
        WEB,
        TIMEOUT,
        SERVER,
        UNKNOWN,
        CANCELED
    }

    public enum SourceResult
    {
        Server,
        ServerSameHash,
        Disk
    }
}
