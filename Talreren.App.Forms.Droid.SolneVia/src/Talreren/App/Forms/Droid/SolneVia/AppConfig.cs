/*
 * Supplies fixed feature settings for this app build; the assembly-level Dependency attribute
 * registers it so shared Xamarin.Forms code can resolve ITalrerenAppConfig.
 */
using Android.App;
using Android.Content;
using Talreren.App.Forms.Droid.Lib;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.SolneVia.AppConfig))]
namespace Talreren.App.Forms.Droid.SolneVia
{
    public class AppConfig : ITalrerenAppConfig
    {
        public string ProductId => "N";
        public bool HasHomePage => true;
        public bool HasCartography => true;
        public MainPageLayout MainPageLayout => MainPageLayout.Tile;
        /// <summary>
        /// Returns null, so this build supplies no OAuth configuration.
        /// </summary>
        public OAuthConfig OAuthConfig => null;

        public bool SendCredentials => false;

        public bool EnableRegistration => false;
        /// <summary>
        /// Demo mode is switched on while registration stays off.
        /// </summary>
        public bool EnableDemoMode => true;

        public bool CanEditLayout => true;

        public bool UseGlyphs => false;

        public bool AnonymousLogin => false;

        public bool HasDalvarexAuthentication => false;
    }
}
