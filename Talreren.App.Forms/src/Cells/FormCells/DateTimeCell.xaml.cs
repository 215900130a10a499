/*
 * Code-behind for a Frame whose content is defined in XAML, which is compiled at build time; it
 * adds no behavior.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talreren.App.Forms;
using Talreren.App.Core.ViewModels;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimeCell : Frame
    {
        public DateTimeCell()
        {
            // Builds the child views declared in XAML; without this call the Frame stays empty.
            InitializeComponent();
        }
    }
}
