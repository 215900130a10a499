using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.EntityCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldItemCell : Frame
    {
        /// <summary>
        /// One field of the record: its label over its value (HTML when the field is HTML, the picture for an image field). A tap (handled by the page) runs the field's action; BindingContext must be a FieldViewModel.
        /// </summary>
        public FieldItemCell()
        {
            InitializeComponent();
        }
    }
}
