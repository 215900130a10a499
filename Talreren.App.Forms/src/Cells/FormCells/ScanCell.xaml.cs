/*
 * A Frame subclass whose visual content comes entirely from its compiled XAML markup, with no
 * added code behavior.
 */
using System.Runtime.CompilerServices;
using Talreren.App.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanCell : Frame
    {
        public ScanCell()
        {
            // Builds the elements declared in the markup; named elements are unset until this call
            // runs.
            InitializeComponent();
        }
    }
}
