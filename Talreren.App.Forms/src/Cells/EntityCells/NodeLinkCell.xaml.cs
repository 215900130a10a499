using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.EntityCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NodeLinkCell : Frame
    {
        /// <summary>
        /// A link to the records of a group of the mind map (a lock while the group must be bought). A tap (handled by the page) opens them; BindingContext must be a GroupNodeLinkViewModel.
        /// </summary>
        public NodeLinkCell()
        {
            InitializeComponent();
        }
    }
}
