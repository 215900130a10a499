/*
 * A bordered list cell whose content is defined in its compiled XAML markup.
 */
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntityItemCell : Syncfusion.XForms.Border.SfBorder
    {
        public EntityItemCell()
        {
            // Builds the children declared in XAML; they are null before this call.
            InitializeComponent();
        }
    }
}
