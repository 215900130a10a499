using System;
using Android.App;
using Android.Runtime;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.TestHead.AppConfig))]
namespace Talreren.TestHead
{
    /// <summary>
    /// A brand for tests only, with the sign-in options and the product no brand has: the ones
    /// named in TALREREN_TEST_OPTIONS (registration, dalvarex, oauth; bln for that product's
    /// mind-map document button and search countries).
    /// </summary>
    public class AppConfig : ITalrerenAppConfig
    {
        static bool On(string option) => (Environment.GetEnvironmentVariable("TALREREN_TEST_OPTIONS") ?? "").Contains(option);

        public string ProductId => On("bln") ? "BLN" : "N";
        public bool HasHomePage => true;
        public bool HasCartography => true;
        public OAuthConfig OAuthConfig => On("oauth") ? new OAuthConfig
        {
            AuthorizeUrl = Talreren.App.Core.PlatformSpecific.LocalSettings.WsServiceUriBase + "authorize",
            RedirectUrl = "talreren://signed-in",
        } : null;
        public MainPageLayout MainPageLayout => MainPageLayout.Tabs;
        public bool SendCredentials => false;
        public bool EnableRegistration => On("registration");
        public bool AnonymousLogin => false;
        public bool EnableDemoMode => false;
        public bool CanEditLayout => true;
        public bool UseGlyphs => false;
        public bool HasDalvarexAuthentication => On("dalvarex");
    }

    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
