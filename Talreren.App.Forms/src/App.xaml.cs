/*
 * Starts the app by fixing the culture on UWP, loading resources and showing a permission page on
 * first install or a loading page otherwise. Later, SetMainPage replaces the root with the Shell,
 * tab or burger layout chosen in TalrerenInfo.MainPageLayout when a session exists, or with a
 * login or OAuth page when it does not. SetUid hands a uid and message to the loading page while
 * it is the root; otherwise it asks the user and may open that uid's mind map. RootPage gives the
 * current layout's root page, and OnSleep saves the last activity time.
 */
using System;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Services;
using Talreren.App.Core.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talreren.App.Core.ViewModels;
using System.Globalization;
using Xamarin.Forms.Internals;

namespace Talreren.App.Forms
{
    public partial class App : Xamarin.Forms.Application
    {
        public App()
        {
            // This runs first, so on UWP the culture is already set when the XAML and resources
            // load.
            SetCurrentCultureInfo();
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            InitializeComponent();
            // When no UI language was saved, the device language's three-letter ISO name is used.
            AppResources.SetIso(LocalSettings.LastUiIso ?? Localize.ThreeLetterISOLanguageName);
            // The flag is cleared right after the permission page is chosen, so only the first
            // launch shows it.
            if (LocalSettings.FirstInstall)
            {
                MainPage = new PermissionPage();
                LocalSettings.FirstInstall = false;
                return;
            }
            MainPage = new LoadingPage();
        }

        public void SetCurrentCultureInfo()
        {
            // Only UWP is forced to French; a failure is stored as text in
            // AboutPage.CultureException instead of stopping startup.
            if (Device.RuntimePlatform == Device.UWP)
            {
                try
                {
                    CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                    CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                    CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fr-FR");
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                }
                catch (Exception ex)
                {
                    AboutPage.CultureException = ex.Message;
                }
            }
        }

        public static new App Current { get { return Application.Current as App; } }
        public IRootPage RootPage
        {
            get
            {
                // A cast that does not fit the current MainPage gives null instead of throwing;
                // for Burger, the root is the MainPage shown as the flyout's Detail.
                if (TalrerenInfo.MainPageLayout == MainPageLayout.Shell)
                    return MainPage as AppShell;
                else if (TalrerenInfo.MainPageLayout == MainPageLayout.Tabs)
                    return MainPage as MainPage;
                else if (TalrerenInfo.MainPageLayout == MainPageLayout.Burger)
                    return (MainPage as BurgerMainPage)?.Detail as MainPage;
                // Any layout value other than the three handled above throws.
                throw new Exception();
            }
        }

        public void SetMainPageWithMessage(string uid, string message)
        {
            // No username is passed, so a login page opens empty. Because the new root is never a
            // LoadingPage, SetUid then takes its alert path, and it returns silently if the root
            // is a login page.
            SetMainPage(null);
            SetUid(uid, message);
        }
        public void SetMainPage(string username = null)
        {
            // Any value other than true takes the signed-out branch.
            if (AllServices.MainService.HasSession == true)
            {
                // A sign-in starts tracking its session; at launch the loading page has started it.
                SessionManager.Instance.StartTrackSessionAsync();
                // If the layout matches none of the three, the previous MainPage stays in place.
                if (TalrerenInfo.MainPageLayout == MainPageLayout.Shell)
                    MainPage = new AppShell();
                else if (TalrerenInfo.MainPageLayout == MainPageLayout.Tabs)
                    MainPage = new MainPage();
                else if (TalrerenInfo.MainPageLayout == MainPageLayout.Burger)
                    MainPage = new BurgerMainPage();
            }
            else
            {
                // A sign-out ends the tracking of the session it closed.
                SessionManager.Instance.EndTrackSession();
                // Only the non-OAuth login receives the username; the OAuth pages are created
                // without it.
                if (TalrerenInfo.UseOAuth == false)
                    MainPage = new NavigationPage(new LoginPage(new LoginPageViewModelArgs()
                    {
                        Username = username
                    }));
                else
                {
                    if (TalrerenInfo.ProductId == "SF")
                        MainPage = new SfOAuthPage();
                    else
                        MainPage = new OAuthPage();
                }
            }
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or see when the alert closes.
        /// </summary>
        public async void SetUid(string uid, string message = null)
        {
            var currentPage = MainPage as LoadingPage;
            if (currentPage != null)
                currentPage.SetUid(uid, message);
            else
            {
                if (TalrerenInfo.MainPageLayout == MainPageLayout.Shell)
                {
                    var currentShell = MainPage as AppShell;
                    if (currentShell is null) return;

                    // An empty or whitespace uid only shows the message with OK. Otherwise a Yes
                    // answer refreshes the mind-map tab with an anonymous object carrying the uid.
                    if (string.IsNullOrWhiteSpace(uid))
                        await MainPage.DisplayAlert(string.Empty, message, AppResources.Ok);
                    else if (await MainPage.DisplayAlert(string.Empty, message, AppResources.Yes, AppResources.No))
                        currentShell.Refresh(null, TalrerenTab.MindMap, new LoadStateEventArgs(new { uid }));
                }
                else
                {
                    // The tab layout is tried first, then the MainPage inside a burger page's
                    // Detail.
                    MainPage currentTab = MainPage as MainPage;
                    if (currentTab == null)
                        currentTab = (MainPage as BurgerMainPage)?.Detail as MainPage;

                    if (currentTab is null) return;

                    if (string.IsNullOrWhiteSpace(uid))
                        await MainPage.DisplayAlert(string.Empty, message, AppResources.Ok);
                    else if (await MainPage.DisplayAlert(string.Empty, message, AppResources.Yes, AppResources.No))
                        currentTab.ShowMindmap(uid);
                }
            }


        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // The value is stored as UTC ticks.
            LocalSettings.LastActivityDate = DateTime.UtcNow.Ticks;
        }

        protected override void OnResume()
        {
        }
    }
}
