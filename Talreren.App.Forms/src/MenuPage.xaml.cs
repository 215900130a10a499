/*
 * Builds the menu's item list, leaving out sign-out and change-user for anonymous logins, and
 * sends each selection to the matching command on the detail page's view model. It then clears the
 * selection, pausing first on Android, and closes the drawer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talreren.App.Core.Resx;
using Talreren.App.Core.PlatformSpecific;

namespace Talreren.App.Forms
{
	[DesignTimeVisible(false)]
	public partial class MenuPage : ContentPage
	{
		public MenuPage()
		{
			Visual = VisualMarker.Material;

			InitializeComponent();
			userNameLabel.Text = AllServices.MainService.SessionLogin;

            var menuItems = new List<HomeMenuItem>();

            if (!TalrerenInfo.AnonymousLogin)
            {
                menuItems.Add(new HomeMenuItem { Id = MenuItemType.Signout, Title = AppResources.SignoutButtonLabel, Icon = "menu_logout.png" });

                menuItems.Add(new HomeMenuItem { Id = MenuItemType.ChangeUser, Title = AppResources.ChangeUser, Icon = "more.png" });
            }

            menuItems.Add(new HomeMenuItem { Id = MenuItemType.Settings, Title = AppResources.Settings, Icon = "menu_setting.png" });

            menuItems.Add(new HomeMenuItem { Id = MenuItemType.About, Title = AppResources.AboutButtonLabel, Icon = "menu_help.png" });

            ListViewMenu.ItemsSource = menuItems;

			ListViewMenu.ItemSelected += async (sender, e) =>
			{
				// Clearing SelectedItem below raises ItemSelected again with a null item; this
				// return ends that second call.
				if (e.SelectedItem == null)
					return;

				switch ((e.SelectedItem as HomeMenuItem).Id)
				{
					case MenuItemType.Signout:
						MainPage.viewModel.LogoutCommand.Execute(null);
						break;
					case MenuItemType.ChangeUser:
						MainPage.viewModel.ChangeUserCommand.Execute(null);
						break;
                    case MenuItemType.Settings:
                        MainPage.viewModel.SettingsCommand.Execute(null);
                        break;
                    case MenuItemType.About:
						MainPage.viewModel.AboutCommand.Execute(null);
						break;
					default:
						System.Console.WriteLine("Default case");
						break;
				}

				if (Device.RuntimePlatform == Device.Android)
					await Task.Delay(100);

				((ListView)sender).SelectedItem = null;

				if (RootPage != null)
					RootPage.IsPresented = false;
			};
		}

		/// <summary>
		/// Null when the application's main page is not a BurgerMainPage, which the drawer-closing
		/// check relies on.
		/// </summary>
		BurgerMainPage RootPage => Application.Current.MainPage as BurgerMainPage;

		/// <summary>
		/// The drawer's detail page, whose view model holds the menu commands.
		/// </summary>
		MainPage MainPage => RootPage.Detail as MainPage;
	}
}
