using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.EntityCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineSwitchCell : Frame
    {
        /// <summary>
        /// The record's favourite switch (a favourite is kept for offline use); BindingContext must be a FavoriteViewModel.
        /// </summary>
        public OfflineSwitchCell()
        {
            InitializeComponent();
        }
    }
}
