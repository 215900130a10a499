/*
 * Code-behind for a Frame whose layout comes from compiled XAML.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BooleanCell : Frame
	{
		public BooleanCell ()
		{
			// Loads the XAML-defined child views into this frame.
			InitializeComponent ();
		}
	}
}
