using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.EntityCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadCell : Frame
    {
        /// <summary>
        /// The record's document: name and size, and a lock while it must be bought. A tap (handled by the page) downloads or buys it; BindingContext must be a DlViewModel.
        /// </summary>
        public DownloadCell()
        {
            InitializeComponent();
        }
    }
}
