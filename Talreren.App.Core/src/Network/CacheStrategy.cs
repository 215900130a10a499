/*
 * Cache strategy options; Default is zero, the enum's default value.
 */
namespace Talreren.App.Core.Network
{
    public enum CacheStrategy
    {
        Default,
        ForceRefreshOnline,
        ForceRefreshOffline,
        NoCache
    }
}
