/*
 * Frame-based rating form cell whose layout is defined in compiled XAML and built when
 * constructed.
 */
using Talreren.App.Core.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingCell : Frame
    {
        public RatingCell()
        {
            // Creates the XAML-declared child views; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
