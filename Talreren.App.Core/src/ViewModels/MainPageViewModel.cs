using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// The menu of the main page (Shell flyout, or the Burger menu): sign out, change user,
    /// settings and about.
    /// </summary>
    public class MainPageViewModel : TalrerenPageViewModelBase
    {
        public MainPageViewModel()
        {
            LogoutCommand = new Command(Logout);
            ChangeUserCommand = new Command(ChangeUser);
            SettingsCommand = new Command(async () => await ShowSettingsAsync(this));
            AboutCommand = new Command(async () => await Nav.PushPopupAsync(Page, EPopupPage.AboutPage));
        }

        /// <summary>
        /// Ends the session and forgets the user on this device, so the login page comes back
        /// empty and the name is no longer offered among the known users.
        /// </summary>
        public ICommand LogoutCommand { get; }

        /// <summary>
        /// Ends the session but keeps the user known, so the login page comes back with the name
        /// filled in.
        /// </summary>
        public ICommand ChangeUserCommand { get; }

        public ICommand SettingsCommand { get; }

        public ICommand AboutCommand { get; }

        void Logout()
        {
            LocalSettings.RemoveUser(AllServices.MainService.SessionLogin);
            AllServices.MainService.Logout();
            Nav.SetMainPage();
        }

        void ChangeUser()
        {
            // Read before Logout, which clears it.
            var username = AllServices.MainService.SessionLogin;
            AllServices.MainService.Logout();
            Nav.SetMainPage(username);
        }

        /// <summary>
        /// Offers the settings pages: the UI language (named by the current language), the
        /// image compression and the other (advanced) settings.
        /// </summary>
        internal static async Task ShowSettingsAsync(TalrerenViewModelBase vm)
        {
            var language = LanguageName(AppResources.Iso);
            var choice = await vm.DisplayActionSheet(AppResources.Settings, AppResources.Cancel, null, language, AppResources.SelectCompression, AppResources.Others);
            if (choice == language)
            {
                await Nav.PushModalAsync(vm.Page, EModalPage.UiLanguagesPage);
            }
            else if (choice == AppResources.SelectCompression)
            {
                await Nav.PushModalAsync(vm.Page, EModalPage.UploadImageSizePage);
            }
            else if (choice == AppResources.Others)
            {
                await Nav.PushPopupAsync(vm.Page, EPopupPage.AdvancedSettingsPage);
            }
        }

        /// <summary>
        /// The language's name in itself ("English", "Français"), or its code when the system
        /// does not know it.
        /// </summary>
        static string LanguageName(string iso)
        {
            try
            {
                var name = CultureInfo.GetCultureInfo(iso).NativeName;
                if (!string.IsNullOrEmpty(name) && name != iso)
                {
                    return char.ToUpper(name[0], CultureInfo.GetCultureInfo(iso)) + name.Substring(1);
                }
            }
            catch (CultureNotFoundException)
            {
            }
            return iso.ToUpperInvariant();
        }
    }
}
