/*
 * Toolbar button loaded from compiled XAML, with its text label then emptied.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Common.ToolbarItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddItem : ToolbarItem
    {
        public AddItem()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so it overrides any Text set in markup.
            Text = string.Empty;
        }
    }
}
