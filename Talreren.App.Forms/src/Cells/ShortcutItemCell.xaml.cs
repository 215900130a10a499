/*
 * Code-behind for a StackLayout whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShortcutItemCell : StackLayout
	{
		public ShortcutItemCell()
		{
			// Builds the XAML-declared child views; named elements are null before this.
			InitializeComponent();
		}
	}
}
