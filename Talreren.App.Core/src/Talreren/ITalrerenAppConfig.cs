/*
 * Read-only app settings: a product id, OAuth and main-page layout settings, and feature switches
 * such as registration, anonymous login, demo mode and layout editing.
 */
namespace Talreren
{
    public interface ITalrerenAppConfig
    {
        string ProductId { get; }
        bool HasHomePage { get; }
        bool HasCartography { get; }
        OAuthConfig OAuthConfig { get; }
        MainPageLayout MainPageLayout { get; }
        bool SendCredentials { get; }
        bool EnableRegistration { get; }
        bool AnonymousLogin { get; }
        bool EnableDemoMode { get; }
        bool CanEditLayout { get; }
        bool UseGlyphs { get; }
        bool HasDalvarexAuthentication { get; }
    }
}
