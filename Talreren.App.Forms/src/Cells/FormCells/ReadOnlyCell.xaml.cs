/*
 * A Frame whose content and layout come from its XAML, compiled at build time.
 */
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadOnlyCell : Frame
    {
        public ReadOnlyCell()
        {
            // Builds the XAML-declared children; without this call the frame renders empty.
            InitializeComponent();
        }
    }
}
