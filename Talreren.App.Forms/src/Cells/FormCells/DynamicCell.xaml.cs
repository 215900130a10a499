/*
 * Code-behind for a Frame whose XAML layout is compiled at build time and built on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talreren.App.Core.ViewModels;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicCell : Frame
    {
        public DynamicCell()
        {
            // Builds the XAML-defined children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
