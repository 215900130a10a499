/*
 * Code-behind for a content view whose layout comes from compiled XAML.
 */
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Common.Layouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingLayout : ContentView
    {
        public LoadingLayout()
        {
            // Builds the child views declared in the XAML.
            InitializeComponent();
        }
    }
}
