// Stand-in for Xamarin.CommunityToolkit (not served): its start call, and the namespaces this app imports.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}

// Imported by the app with nothing used from them.
namespace Xamarin.CommunityToolkit.ObjectModel
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}
