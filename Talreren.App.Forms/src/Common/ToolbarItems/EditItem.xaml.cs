/*
 * Toolbar button built from compiled XAML, then left without a text label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Common.ToolbarItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditItem : ToolbarItem
    {
        public EditItem()
        {
            InitializeComponent();

            // Must follow InitializeComponent, or markup Text would win.
            Text = string.Empty;
        }
    }
}
