/*
 * A Frame whose contents come from its companion XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaptureCell : Frame
    {
        public CaptureCell()
        {
            // Builds the XAML-defined children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
