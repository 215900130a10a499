/*
 * A flyout header view that, once its XAML loads, shows the current session login from the main
 * service.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Main
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlyoutHeader : ContentView
    {
        public FlyoutHeader()
        {
            InitializeComponent();
            userNameLabel.Text = Core.PlatformSpecific.AllServices.MainService.SessionLogin;
        }
    }
}
