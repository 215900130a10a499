/*
 * Frame whose content comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateCell : Frame
    {
        public DateCell()
        {
            // Creates the XAML-declared content; without this call the frame shows nothing.
            InitializeComponent();
        }
    }
}
