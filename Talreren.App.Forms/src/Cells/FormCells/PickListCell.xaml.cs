/*
 * Code-behind for a Frame whose content is defined in XAML compiled at build time.
 */
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickListCell : Frame
    {
        public PickListCell()
        {
            // Builds the XAML-declared content, so named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
