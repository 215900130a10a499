/*
 * Code-behind for a compiled XAML page tied to VerticalPageViewModel via BaseContentPage.
 */
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerticalMindMapPage : Common.BaseContentPage<VerticalPageViewModel>
    {
        public VerticalMindMapPage()
        {
            InitializeComponent();
            // Light-theme color first, dark-theme second; Forms swaps them on theme change.
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex("#dfd9d3"), Color.FromHex("#20262c"));
        }
    }
}
