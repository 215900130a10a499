/*
 * Builds the login screen: the constructor fills labels from localized resources, shows the
 * registration and alternative sign-in links according to app settings, and binds a
 * LoginPageViewModel built from the optional arguments. Token arguments trigger login at once,
 * while a supplied username only prefills the email field. Completing the email entry moves focus
 * to the password, completing the password runs the login command, and tapped labels open
 * registration or a sign-in menu.
 */
using Talreren.App.Core;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using System;

using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : Common.BaseContentPage
    {
        private readonly LoginPageViewModel viewModel;
        public LoginPage() : this(null)
        {
        }
        public LoginPage(LoginPageViewModelArgs args)
        {

            // A blank token is turned into null before the view model gets the arguments, so
            // IsToken with Token "  " passes null rather than whitespace.
            if (args != null && args.IsToken && string.IsNullOrWhiteSpace(args.Token))
            {
                args.Token = null;
            }

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            emailLabel.Text = AppResources.LoginTextBlockText;

            passwordLabel.Text = AppResources.Password;
            registerLabel.Text = AppResources.NotACustomerYet;

            registerLabel.IsVisible = TalrerenInfo.EnableRegistration;
            SignInWithAnotherMethodLabel.Text = AppResources.SignInWithAnotherMethod;
            SignInWithAnotherMethodLabel.IsVisible = TalrerenInfo.HasDalvarexAuthentication;

            BindingContext = viewModel = new LoginPageViewModel(args);
            // Page is assigned before the token branch below executes LoginCommand, so that login
            // already runs with the page attached.
            viewModel.Page = this;


            // With null arguments, as from the parameterless constructor, there is neither
            // auto-login nor prefill.
            if (args != null)
            {
                if (args.IsToken)
                {
                    viewModel.LoginCommand.Execute(null);
                }
                else
                {
                    if (args.Username != null)
                    {
                        emailEntry.Text = args.Username;
                    }
                }
            }

            // KeyboardFlags.None disables capitalization, spellcheck and suggestions for the email
            // entry.
            emailEntry.Keyboard = Keyboard.Create(KeyboardFlags.None);
            emailEntry.Completed += (s, e) =>
            {
                passwordEntry.Focus();
            };
            passwordEntry.Completed += (s, e) =>
            {
                viewModel.LoginCommand.Execute(null);
            };

          
            registerLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {

                Command = new Command(async () =>
                {

                    await Navigation.PushAsync(new RegisterPage());
                })
            });
            SignInWithAnotherMethodLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {

                Command = new Command(async () =>
                {

                    var options = new[] {
                        "Apple",
                        "Google",
                        "Facebook",
                        "Dalvarex"
                    };

                    var result = await DisplayActionSheet("", AppResources.Cancel, null, options);
                    // The action sheet yields null when dismissed without a choice and the cancel
                    // text when Cancel is tapped; both end the handler.
                    if (result == null || result == AppResources.Cancel) return;


                    var selectedOption = options.FirstOrDefault(l => l == result);

                    // Only Dalvarex starts a real sign-in; every other option only shows the
                    // "coming soon" alert.
                    if (selectedOption == "Dalvarex")
                    {
                        var authService = new DalvarexOAuthService(this);
                        authService.OnSignInSignOut();
                    }
                    else
                    {
                        // The alert task is discarded, so the handler finishes without waiting for
                        // the alert to close.
                        _ = DisplayAlert("", AppResources.FeatureComingSoon, AppResources.Cancel);
                    }


                })
            });

        }
    }
}
