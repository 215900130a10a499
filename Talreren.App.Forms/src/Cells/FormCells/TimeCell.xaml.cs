using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Cells.FormCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeCell : Frame
    {
        public TimeCell()
        {
            // Loads the XAML layout, whose compiled bindings expect a TimeCellViewModel context;
            // the time is edited through NullableTimePicker's popup.
            InitializeComponent();
        }
    }
}
