/*
 * Supplies fixed settings for this app variant through ITalrerenAppConfig, registered with the
 * Xamarin.Forms DependencyService so shared code can resolve it.
 */
using Talreren.App.Core;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.Origin.AppConfig))]
namespace Talreren.App.Forms.Droid.Origin
{
    public class AppConfig : ITalrerenAppConfig
    {
        public string ProductId => "N";
        public bool HasHomePage => true;
        public bool HasCartography => true;
        public MainPageLayout MainPageLayout => MainPageLayout.LeftMenu;
        /// <summary>
        /// Null here, so no OAuth configuration is provided.
        /// </summary>
        public OAuthConfig OAuthConfig { get; } = null;
        public bool SendCredentials { get; } = false;
        public bool EnableRegistration { get; } = false;
        /// <summary>
        /// Demo mode is on while registration and anonymous login are off.
        /// </summary>
        public bool EnableDemoMode { get; } = true;
        public bool CanEditLayout { get; } = true;
        public bool AnonymousLogin { get; } = false;
        public bool UseGlyphs { get; } = false;
        public bool HasDalvarexAuthentication { get; } = false;
    }
}
