using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.EntityCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstFieldItemCell : Frame
    {
        /// <summary>
        /// The leading field of the record, with the record type's icon on its colour in front of the label and value; BindingContext must be a FieldViewModel with an icon.
        /// </summary>
        public FirstFieldItemCell()
        {
            InitializeComponent();
        }
    }
}
