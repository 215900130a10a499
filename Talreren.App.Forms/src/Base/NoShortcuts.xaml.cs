/*
 * A content view whose label shows the app's empty-home message from resources, with the
 * application name formatted into it.
 */
using Talreren.App.Core.PlatformSpecific;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Base
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoShortcuts : ContentView
	{
		public NoShortcuts ()
		{
            InitializeComponent ();
            label.Text = string.Format(Core.Resx.AppResources.MainHomeEmptyContent, AllServices.Res.ApplicationName);
        }
	}
}
