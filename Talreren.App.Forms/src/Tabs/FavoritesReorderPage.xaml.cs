/*
 * Hosts a drag-drop reorderable favorites list; with the navigation back button hidden, hardware
 * back runs the view model's discard command.
 */
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesReorderPage : BaseContentPage<FavoritesReorderPageViewModel>
    {
        public FavoritesReorderPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);

            // Drops also move items in the bound collection, not just on screen.
            listView.DragDropController.UpdateSource = true;
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.DiscardCommand.Execute(null);
            // Returning true stops the default page pop.
            return true;
        }
    }
}
