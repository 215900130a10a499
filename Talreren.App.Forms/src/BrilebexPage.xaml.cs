/*
 * Code-behind for an about-style page that binds to itself to show the app name, a version line
 * and a brand logo, and opens the address shown in a label when that label is tapped.
 */
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrilebexPage
    {
        public static string CultureException;
        public BrilebexPage()
        {
            BindingContext = this;
            InitializeComponent();
            copyright.Text = "Accès Extranet:";
            PrivacyPolicy.Text = "https://www.extranet-portal.example/";
            
            // The command reads PrivacyPolicy.Text at tap time, so the opened address follows the
            // label's current text.
            PrivacyPolicy.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { AllServices.Res.LaunchUriAsync(new Uri(PrivacyPolicy.Text)); })
            });
        }

        public string AppName => AllServices.Res.ApplicationName;

        public string AppVersion => AppResources.VersionText + " " + CustomDeviceInfo.AppVersion;

        public string AppLogo {
            get {

                // Later matches win: a name with both "microsoft" and "sugar" gives
                // img_logo_full_SugarCRM.png, and a name with none gives img_logo_full_Origin.png.
                var brand = "Origin";
                if (AppName.ToLower().Contains("microsoft"))
                    brand = "Microsoft";
                if (AppName.ToLower().Contains("salesforce"))
                    brand = "Salesforce";
                if (AppName.ToLower().Contains("sugar"))
                    brand = "SugarCRM";

                return $"img_logo_full_{brand}.png";
            }
        }

    }
}
