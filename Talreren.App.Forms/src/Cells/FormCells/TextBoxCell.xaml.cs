using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextBoxCell : Frame
    {
        public TextBoxCell()
        {
            // Bindings are compiled against FormCellViewModel; the caller must set BindingContext.
            // FormPage focuses myEntry when the row is tapped.
            InitializeComponent();
        }

        /// <summary>
        /// The keyboard follows the field's kind (numeric, phone or text) and the length its
        /// maximum; a maximum of zero or less means no limit.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (!(BindingContext is FormCellViewModel cell))
            {
                return;
            }
            myEntry.Keyboard = cell.IsNumber ? Keyboard.Numeric : cell.IsPhone ? Keyboard.Telephone : Keyboard.Text;
            myEntry.MaxLength = cell.Max > 0 ? cell.Max : int.MaxValue;
        }
    }
}
