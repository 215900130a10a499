// Stand-in for Plugin.DeviceInfo (not served): the app only imports its namespace and calls none of its members.
namespace Plugin.DeviceInfo
{
    internal static class NamespacePlaceholder
    {
    }
}
