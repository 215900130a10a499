/*
 * Toolbar item whose setup comes from its XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Common.ToolbarItems
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SearchItem : ToolbarItem
	{
		public SearchItem ()
		{
			InitializeComponent ();
			// Runs after InitializeComponent, so any Text set in the markup is overwritten.
			Text = string.Empty;
		}
	}
}
