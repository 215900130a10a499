using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Sign-in with an email and a password, or with a token (args.IsToken). On success the
    /// user's cache folder and the structure are loaded, then the main page replaces the login
    /// page.
    /// </summary>
    public class LoginPageViewModel : TalrerenPageViewModelBase
    {
        const int StepCount = 2;

        readonly LoginPageViewModelArgs args;
        string login;
        string password;
        bool loginInProgress;
        string loginStepLabel;
        string loginStepCountLabel;

        public LoginPageViewModel(LoginPageViewModelArgs args)
        {
            this.args = args ?? new LoginPageViewModelArgs();
            login = this.args.Username;
            LoginCommand = new Command(async () => await LoginAsync());
            MoreCommand = new Command(async () => await MoreAsync());
            LogoTapCommand = new Command(async () => await Nav.PushPopupAsync(Page, EPopupPage.AboutPage));
        }

        public string Login
        {
            get => login;
            set
            {
                login = value;
                RaisePropertyChanged();
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                RaisePropertyChanged();
            }
        }

        public bool LoginInProgress
        {
            get => loginInProgress;
            set
            {
                loginInProgress = value;
                RaisePropertyChanged();
            }
        }

        public string LoginStepLabel
        {
            get => loginStepLabel;
            set
            {
                loginStepLabel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The current step out of all, e.g. "1/2".
        /// </summary>
        public string LoginStepCountLabel
        {
            get => loginStepCountLabel;
            set
            {
                loginStepCountLabel = value;
                RaisePropertyChanged();
            }
        }

        public ICommand LoginCommand { get; }

        /// <summary>
        /// The "⋮" menu: the users already signed in on this device (choosing one fills the
        /// email), and the settings.
        /// </summary>
        public ICommand MoreCommand { get; }

        /// <summary>
        /// A tap on the logo shows the About page.
        /// </summary>
        public ICommand LogoTapCommand { get; }

        async Task LoginAsync()
        {
            if (LoginInProgress)
            {
                return;
            }

            // A token sign-in does not use the fields; a blank token is sent as it is and the
            // server refuses it.
            if (!args.IsToken)
            {
                if (string.IsNullOrWhiteSpace(Login))
                {
                    await DisplayAlert(AppResources.Warning, string.Format(AppResources.FieldRequired, AppResources.LoginTextBlockText), AppResources.Ok);
                    return;
                }
                if (string.IsNullOrEmpty(Password))
                {
                    await DisplayAlert(AppResources.Warning, string.Format(AppResources.FieldRequired, AppResources.Password), AppResources.Ok);
                    return;
                }
            }

            LoginInProgress = LoaderVisibility = true;
            try
            {
                SetStep(1);
                var result = args.IsToken
                    ? await AllServices.MainService.LoginAsync(null, null, args.Token, args.Authenticator)
                    : await AllServices.MainService.LoginAsync(Login.Trim(), Password, null, args.Authenticator);
                if (!result.IsSuccess)
                {
                    LoginInProgress = LoaderVisibility = false;
                    // The server answered with a refusal: the email or the password is wrong.
                    // Otherwise it was not reached.
                    if (result.ServerError != null)
                    {
                        await DisplayAlert(AppResources.Warning, AppResources.LoginTextBlockText + " / " + AppResources.Password, AppResources.Ok);
                    }
                    else
                    {
                        await DisplayPopupIfErrorAsync(result);
                    }
                    return;
                }

                // The cache is the signed-in user's own, as at a launch with a kept session.
                SetStep(2);
                if (LocalSettings.UserId != null)
                {
                    await AllServices.NetCache.MoveToSubFolderAsync(LocalSettings.UserId);
                }
                await DisplayPopupIfErrorAsync(await AllServices.MainService.GetStructureAsync(false));

                Nav.SetMainPage();
            }
            finally
            {
                LoginInProgress = LoaderVisibility = false;
            }
        }

        void SetStep(int step)
        {
            LoginStepLabel = AppResources.Loading_metadata;
            LoginStepCountLabel = step + "/" + StepCount;
        }

        async Task MoreAsync()
        {
            var users = LocalSettings.Users;
            var choice = await DisplayActionSheet(null, AppResources.Cancel, null, users.Concat(new[] { AppResources.Settings }).ToArray());
            if (choice == AppResources.Settings)
            {
                await MainPageViewModel.ShowSettingsAsync(this);
            }
            else if (choice != null && users.Contains(choice))
            {
                Login = choice;
                Password = string.Empty;
            }
        }
    }
}
