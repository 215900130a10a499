/*
 * Code-behind that loads the advanced settings page from compiled XAML and binds it to a newly
 * created view model.
 */
using Talreren.App.Core.ViewModels;
using Talreren.App.Core.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talreren.App.Core.PlatformSpecific;
using Rg.Plugins.Popup.Animations;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSettingsPage
    {
        private readonly AdvancedSettingsPageViewModel viewModel;

        public AdvancedSettingsPage()
        {
            InitializeComponent();
            // The view model is also kept in a field, so the code-behind can reach it without
            // casting BindingContext.
            BindingContext = viewModel = new AdvancedSettingsPageViewModel();
        }
    }
}
