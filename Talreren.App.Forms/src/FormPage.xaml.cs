/*
 * Hides the navigation back button, sends the hardware back button to the view model's discard
 * command, clears selection after taps in three list kinds so a row can be tapped again, and
 * focuses a cell's entry when the cell is tapped.
 */
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Cells.FormCells;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormPage : Common.BaseContentPage<FormPageViewModel>
    {
        public FormPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.DiscardCommand.Execute(null);
            // Returning true stops the default pop, so leaving the page is left to DiscardCommand.
            return true;
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }

        void SfListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The clearing is queued on the main thread, so it runs after the current tap event.
            Device.BeginInvokeOnMainThread(() =>
            { ((SfListView)sender).SelectedItems.Clear(); });
        }

        void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            { ((CollectionView)sender).SelectedItem = null; });
        }

        void ViewCell_Tapped(object sender, EventArgs e)
        {
            var viewcell = sender as ViewCell;
            // If the cell has no view or no element named myEntry, the tap does nothing.
            Entry fe = viewcell.View?.FindByName<Entry>("myEntry");
            if (fe == null)
                return;
            fe.Focus();
        }

    }
}
