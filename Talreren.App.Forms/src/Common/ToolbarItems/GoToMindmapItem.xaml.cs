/*
 * Toolbar button defined wholly by its compiled XAML, with any markup text kept.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Common.ToolbarItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoToMindmapItem : ToolbarItem
    {
        public GoToMindmapItem()
        {
            InitializeComponent();
        }
    }
}
