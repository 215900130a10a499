/*
 * Code-behind for a XAML-defined AbsoluteLayout whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShortcutCategoryCell : AbsoluteLayout
    {
        public ShortcutCategoryCell()
        {
            // Builds the child views declared in the paired XAML.
            InitializeComponent();
        }
    }
}
