// Stand-in for Xamarin.Essentials (served only as a throwing reference build): the app version as the host sets it.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString { get; set; } = "1.0.0";
    }
}
