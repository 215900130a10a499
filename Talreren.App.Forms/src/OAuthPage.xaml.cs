using System;
using System.Linq;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    /// <summary>
    /// Sign-in through the brand's OAuth provider (ITalrerenAppConfig.OAuthConfig): its
    /// authorization page is shown, and the token it sends back to the redirect address opens a
    /// session; then the main page comes. A refusal shows why and starts again.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OAuthPage : Common.BaseContentPage
    {
        readonly OAuthConfig config = DependencyService.Get<ITalrerenAppConfig>().OAuthConfig;
        readonly string authenticator;
        readonly TalrerenPageViewModelBase viewModel;

        public OAuthPage() : this(null)
        {
        }

        /// <summary>
        /// The config's provider name wins over the one given here.
        /// </summary>
        protected OAuthPage(string authenticator)
        {
            InitializeComponent();
            this.authenticator = config.Authenticator ?? authenticator;
            BindingContext = viewModel = new TalrerenPageViewModelBase { Page = this };
            ShowAuthorizePage();
        }

        void ShowAuthorizePage()
        {
            // The implicit grant: the provider puts the token in the redirect address.
            webView.Source = config.AuthorizeUrl + (config.AuthorizeUrl.Contains("?") ? "&" : "?")
                + "response_type=token"
                + "&client_id=" + Uri.EscapeDataString(config.ClientId ?? string.Empty)
                + "&redirect_uri=" + Uri.EscapeDataString(config.RedirectUrl ?? string.Empty)
                + "&scope=" + Uri.EscapeDataString(string.Join(" ", config.Scopes ?? new string[0]));
        }

        async void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (string.IsNullOrEmpty(config.RedirectUrl) || e.Url?.StartsWith(config.RedirectUrl, StringComparison.OrdinalIgnoreCase) != true)
            {
                return;
            }
            e.Cancel = true;
            var token = GetParameter(e.Url, "access_token");
            if (token == null)
            {
                // Refused or cancelled at the provider.
                ShowAuthorizePage();
                return;
            }
            viewModel.LoaderVisibility = true;
            var result = await AllServices.MainService.LoginAsync(null, null, token, authenticator);
            viewModel.LoaderVisibility = false;
            if (result.IsSuccess)
            {
                App.Current.SetMainPage();
                return;
            }
            await DisplayAlert(AppResources.Error_network_title, viewModel.GetMessage(result), AppResources.Ok);
            ShowAuthorizePage();
        }

        /// <summary>
        /// A parameter of the query or of the fragment of the address, or null.
        /// </summary>
        static string GetParameter(string url, string name)
        {
            return url.Split('?', '#').Skip(1)
                .SelectMany(x => x.Split('&'))
                .Select(x => x.Split(new[] { '=' }, 2))
                .Where(x => x.Length == 2 && x[0] == name)
                .Select(x => Uri.UnescapeDataString(x[1]))
                .FirstOrDefault();
        }
    }
}
