using System;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : PopupPage
    {
		/// <summary>
		/// Read only once, in the constructor, so changes after the page opens are not shown; null
		/// displays an asterisk.
		/// </summary>
		public static string CultureException;

		public AboutPage()
        {
            this.BindingContext = this;
		
			InitializeComponent();
            
			copyright.Text = string.Format(AppResources.CopyrightText, DateTime.Now.Year);
			CuExc.Text = CultureException ?? "*";
			
			EULA.Text = AppResources.Eula;
			PrivacyPolicy.Text = AppResources.PrivacyPolicy;

			EULA.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(()=> AllServices.Res.LaunchUriAsync(new Uri(AppResources.EulaUri))) });
            PrivacyPolicy.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => AllServices.Res.LaunchUriAsync(new Uri(AppResources.PrivacyPolicyUri))) });
            // Links whose URI is not absolute and well formed are hidden, so their tap commands
            // cannot run.
            EULA.IsVisible = Uri.IsWellFormedUriString(AppResources.EulaUri, UriKind.Absolute);
            PrivacyPolicy.IsVisible = Uri.IsWellFormedUriString(AppResources.PrivacyPolicyUri, UriKind.Absolute);
        }

        public string AppName
        {
            get { return AllServices.Res.ApplicationName; }
        }

        public string AppVersion
        {
            get { return AppResources.VersionText + " " + CustomDeviceInfo.AppVersion; }
        }

        public string AppLogo
        {
            get
            {
                // Later keyword checks override earlier ones, so a name matching several gets the
                // last; no match yields img_logo_full_Origin.png.
                var appLogo = "Origin";
                if (AppName.ToLower().Contains("microsoft"))
                {
                    appLogo = "Microsoft";
                }
                if (AppName.ToLower().Contains("salesforce"))
                {
                    appLogo = "Salesforce";
                }
                if (AppName.ToLower().Contains("sugar"))
                {
                    appLogo = "SugarCRM";
                }
                return "img_logo_full_" + appLogo + ".png";
            }
        }
    }
}
