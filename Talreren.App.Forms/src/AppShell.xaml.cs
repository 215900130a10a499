/*
 * Builds the app's Shell. The tab bar's tabs depend on the app configuration, and the flyout menu
 * items are bound to a MainPageViewModel. Routes are registered for concrete pages deriving from
 * BaseContentPage<>. Refresh switches to a tab by route, passing load arguments as JSON in the
 * query string, then resets the navigation stacks. When that tab was already showing, Refresh also
 * calls its view model's OnShow. When the user switches tabs, the Navigating handler pops the tab
 * bar's stack to its root.
 */
using Newtonsoft.Json;
using Talreren.App.Core;
using static Talreren.App.Core.PlatformSpecific.AllServices;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common;
using Talreren.App.Forms.Tabs;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell, IPage, IRootPage
    {
#pragma warning disable CA1416
        readonly MainPageViewModel viewModel;

        public AppShell()
        {
            Visual = VisualMarker.Material;

            InitializeComponent();

            userNameLabel.Text = MainService.SessionLogin;

            // The home tab is added first, and only when the config service resolves and reports
            // HasHomePage; a missing service counts as false.
            if (DependencyService.Get<ITalrerenAppConfig>()?.HasHomePage ?? false)
            {
                myTabbar.Items.Add(new ShellContent()
                {
                    Content = new ShortcutListPage(),
                    Route = "home",
                    Title = AppResources.HomeBarButtonText,
                    Icon = "home.png"
                });
            }
                
            myTabbar.Items.Add(new ShellContent()
            {
                Content = new MindMapPage(),
                Route = "mindmap",
                Title = AppResources.MindMapButtonText,
                Icon = "mindmap.png"
            });

            // The cartography tab uses the same rule as the home tab, so tab order depends on
            // which optional tabs are present.
            if (DependencyService.Get<ITalrerenAppConfig>()?.HasCartography ?? false)
            {
                myTabbar.Items.Add(new ShellContent()
                {
                    Content = new GeolocationPage(),
                    Route = "geolocation",
                    Title = AppResources.GeolocationButtonText,
                    Icon = "geolocation.png"
                });
            }

            myTabbar.Items.Add(new ShellContent()
            {
                Content = new FavoritesPage(),
                Route = "favorites",
                Title = AppResources.FavoritesButtonText,
                Icon = "favorites.png"
            });
            myTabbar.Items.Add(new ShellContent()
            {
                Content = new SearchPage(),
                Route = "search",
                Title = AppResources.FindButtonLabel,
                Icon = "search.png"
            });
#pragma warning restore CA1416

            // The same instance becomes both the binding context and the field, so the menu
            // commands below and LoadState act on the view model the shell binds to.
            BindingContext = viewModel = new MainPageViewModel();
            viewModel.Page = this;

            Xamarin.Forms.MenuItem logoutMenuItem = new Xamarin.Forms.MenuItem
            {
                Text = AppResources.SignoutButtonLabel,
                IconImageSource = "menu_logout.png",
                Command = viewModel.LogoutCommand,
            };

            Xamarin.Forms.MenuItem changeUserMenuItem = new Xamarin.Forms.MenuItem
            {
                Text = AppResources.ChangeUser,
                IconImageSource = "more.png",
                Command = viewModel.ChangeUserCommand,
            };

            Xamarin.Forms.MenuItem settingsMenuItem = new Xamarin.Forms.MenuItem
            {
                Text = AppResources.Settings,
                IconImageSource = "menu_setting.png",
                Command = viewModel.SettingsCommand,
            };

            Xamarin.Forms.MenuItem aboutMenuItem = new Xamarin.Forms.MenuItem
            {
                Text = AppResources.AboutButtonLabel,
                IconImageSource = "menu_help.png",
                Command = viewModel.AboutCommand
            };

            // Logout and change-user appear only when login is not anonymous; settings and about
            // are always added, after them.
            if (!TalrerenInfo.AnonymousLogin)
            {
                Items.Add(logoutMenuItem);
                Items.Add(changeUserMenuItem);
            }

            Items.Add(settingsMenuItem);
            Items.Add(aboutMenuItem);

            viewModel.LoadState(null);
            Navigating += AppShell_Navigating;

            // Only concrete types whose direct base class is a constructed BaseContentPage<T>
            // qualify, so a page two levels below it is skipped; each route name is the type's
            // simple name.
            foreach (var type in typeof(NavService).Assembly.GetTypes().Select(x => new { Type = x, BaseType = x.BaseType }).Where(t => !t.Type.IsAbstract && !t.Type.IsInterface && t.BaseType != default(Type) && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(BaseContentPage<>)).Select(t => t.Type))
            {
                Routing.RegisterRoute(type.Name, type);
            }
        }
        
        public async Task PopToRootAsync()
        {
            await myTabbar.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// ShellSectionChanged is raised when the shell moves to another section, and the tab bar's
        /// stack is then popped back to its root.
        /// </summary>
        async void AppShell_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            if (e.Source == ShellNavigationSource.ShellSectionChanged)
            {
                await PopToRootAsync();
            }
        }

        public async void Refresh(Page fromPage, TalrerenTab tab, LoadStateEventArgs args)
        {
            // Compared before navigating, since afterwards the location always matches. For
            // TalrerenTab.MindMap this checks "//mindmap", so tab names lowercased must equal the
            // routes registered above.
            bool requiresOnshow = CurrentState.Location.ToString().ToLower() == "//" + tab.ToString().ToLower();

            // For tab MindMap this gives "//mindmap?args=" followed by the escaped JSON, so braces
            // and quotes in the serialized args survive inside the URI.
            ShellNavigationState state = new ShellNavigationState("//" + tab.ToString().ToLower() + "?args=" + Uri.EscapeDataString(JsonConvert.SerializeObject(args)));

            // Captured before navigating, so the tab being left can still be reset once
            // CurrentItem has changed.
            var left = myTabbar.CurrentItem;
            await GoToAsync(state, false);

            // Target tab is reset to its root after the route change, and so is the tab left: a
            // pop asked while the route changes does not hold.
            await PopToRootAsync();
            if (left != myTabbar.CurrentItem)
                await left.Navigation.PopToRootAsync();

            if (requiresOnshow)
            {
                // Pages not deriving from TabPageBase are skipped by the null check and get no
                // OnShow.
                var pageView = CurrentPage as TabPageBase;

                if (pageView != null)
                {
                    await pageView.ViewModel.OnShow();
                }
            }
        }

        /// <summary>
        /// The task is returned rather than awaited, so the caller observes the pop's completion
        /// and any exception.
        /// </summary>
        public Task PopAsync()
        {
            return myTabbar.Navigation.PopAsync();
        }

        public Task PopModalAsync()
        {
            return myTabbar.Navigation.PopModalAsync();
        }
    }
}
