/*
 * Supplies fixed per-product settings through ITalrerenAppConfig, and registers them with the
 * Xamarin.Forms Dependency attribute so shared code can resolve them through DependencyService.
 * Every member returns a constant, so no value changes at runtime.
 */
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.Nortara.AppConfig))]
namespace Talreren.App.Forms.Droid.Nortara
{
    public class AppConfig : ITalrerenAppConfig
    {
        public string ProductId
        {
            get
            {
                return "N";
            }
        }

        public bool HasHomePage
        {
            get
            {
                return true;
            }
        }

        public bool HasCartography
        {
            get
            {
                return true;
            }
        }

        public MainPageLayout MainPageLayout
        {
            get
            {
                return MainPageLayout.List;
            }
        }

        public OAuthConfig OAuthConfig
        {
            // Returns null, so this product supplies no OAuth settings.
            get { return null; }
        }

        public bool SendCredentials => false;
        public bool EnableRegistration => false;
        public bool EnableDemoMode => true;
        public bool CanEditLayout => true;
        public bool AnonymousLogin => false;

        public bool UseGlyphs => false;
        public bool HasDalvarexAuthentication => false;
    }
}
