/*
 * Exposes the brand settings as static properties. Each read asks DependencyService again for the
 * registered ITalrerenAppConfig, so nothing is cached here and every read needs that registration
 * in place.
 */
using Xamarin.Forms;

namespace Talreren
{
    /// <summary>
    /// The brand's settings, read from the ITalrerenAppConfig that the app head registers.
    /// </summary>
    public static class TalrerenInfo
    {
        static ITalrerenAppConfig Config => DependencyService.Get<ITalrerenAppConfig>();

        public static string ProductId => Config.ProductId;
        public static bool SendCredentials => Config.SendCredentials;
        public static bool AnonymousLogin => Config.AnonymousLogin;
        public static MainPageLayout MainPageLayout => Config.MainPageLayout;
        public static bool UseGlyphs => Config.UseGlyphs;
        public static bool CanEditLayout => Config.CanEditLayout;
        public static bool EnableRegistration => Config.EnableRegistration;
        public static bool HasDalvarexAuthentication => Config.HasDalvarexAuthentication;
        /// <summary>
        /// OAuth counts as enabled exactly when the config supplies an OAuthConfig.
        /// </summary>
        public static bool UseOAuth => Config.OAuthConfig != null;
    }
}
