/*
 * Code-behind for a compiled XAML page tied to WebPageViewModel; it only loads its markup.
 */
using Talreren.App.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebPage : Common.BaseContentPage<WebPageViewModel>
    {
        public WebPage()
		{
			InitializeComponent();
        }
    }
}
