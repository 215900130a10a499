/*
 * A Frame whose content is built from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignCell : Frame {

        public SignCell() {
            // Named XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}
