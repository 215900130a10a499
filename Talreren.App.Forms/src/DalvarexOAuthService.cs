using System;
using Microsoft.Identity.Client;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
    /// <summary>
    /// Sign-in with a Dalvarex account through MSAL, offered on the login page. The account that
    /// MSAL kept from an earlier sign-in is signed out first, so each sign-in asks for the account;
    /// its token then goes through the login page's token sign-in.
    /// </summary>
    public class DalvarexOAuthService
    {
        const string Authenticator = "Dalvarex";
        static IPublicClientApplication client;
        readonly Page page;

        public DalvarexOAuthService(Page page)
        {
            this.page = page;
        }

        /// <summary>
        /// The Android activity MSAL shows its sign-in from; MainActivity sets it.
        /// </summary>
        public static object ParentWindow { get; set; }

        /// <summary>
        /// The brand's OAuth settings, else the placeholder client id (the one MsalActivity's scheme
        /// names).
        /// </summary>
        static OAuthConfig Config => DependencyService.Get<ITalrerenAppConfig>()?.OAuthConfig ?? new OAuthConfig();

        public async void OnSignInSignOut()
        {
            try
            {
                var config = Config;
                client ??= PublicClientApplicationBuilder.Create(config.ClientId)
                    .WithRedirectUri("msal" + config.ClientId + "://auth")
                    .Build();
                foreach (var account in await client.GetAccountsAsync())
                {
                    await client.RemoveAsync(account);
                }
                var result = await client.AcquireTokenInteractive(config.Scopes)
                    .WithParentActivityOrWindow(ParentWindow)
                    .ExecuteAsync();
                Application.Current.MainPage = new NavigationPage(new LoginPage(new LoginPageViewModelArgs
                {
                    IsToken = true,
                    Token = result.AccessToken,
                    Authenticator = Authenticator
                }));
            }
            catch (MsalClientException exception) when (exception.ErrorCode == MsalError.AuthenticationCanceledError)
            {
                // The user closed the sign-in: the login page stays as it is.
            }
            catch (Exception exception)
            {
                await page.DisplayAlert(AppResources.Warning, exception.Message, AppResources.Ok);
            }
        }
    }
}
