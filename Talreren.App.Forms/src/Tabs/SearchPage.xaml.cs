/*
 * Code-behind for a search tab. It sets up the search bar. Three handlers, one for each kind of
 * list control, pass the tapped or selected EntityViewModel this page, run its ShowCommand, and
 * then clear the selection. A button opens the country list as a modal page and reloads the view
 * model's countries when that page sends its edit message.
 */
using Talreren.App.Core.ViewModels;
using Talreren.App.Core.Resx;
using Talreren.App.Forms.Common.Layouts;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Talreren.App.Forms.NativeViews;
using Xamarin.Essentials;

namespace Talreren.App.Forms.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : TabPageBase
    {
        /// <summary>
        /// Set while the country list is being pushed, so taps made during that await return early.
        /// </summary>
        bool button_is_busy;

        public SearchPage() : base(typeof(SearchPageViewModel))
        {
            InitializeComponent();

            this.searchBar.Placeholder = AppResources.TypeYourSearchHere;
            this.searchBar.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Spellcheck);

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android only, the search bar gets a fixed height of 40.
                this.searchBar.HeightRequest = 40;
            }
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (!(e.Item is EntityViewModel entity))
                return;

            // Page is assigned before ShowCommand runs, so the command sees this page.
            entity.Page = this;
            entity.ShowCommand.Execute(null);

            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

        void MySfListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (!(e.ItemData is EntityViewModel entity))
                return;

            entity.Page = this;
            entity.ShowCommand.Execute(null);

            // Clearing is queued on the main thread instead of being done inside the tap handler.
            Device.BeginInvokeOnMainThread(() => {
                ((SfListView)sender).SelectedItems.Clear();
            });
        }

        void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentSelection = e.CurrentSelection;
            // Only the first selected item is used. An empty selection returns here, including the
            // one caused by clearing SelectedItem below.
            if (!(currentSelection.FirstOrDefault() is EntityViewModel entity))
                return;

            entity.Page = this;
            entity.ShowCommand.Execute(null);

            Device.BeginInvokeOnMainThread(() => {
                ((CollectionView)sender).SelectedItem = null;
            });
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            if (button_is_busy)
                return;

            button_is_busy = true;

            // Subscribed again on every tap while not busy, the previous subscription removed first,
            // so the country list reloads once whenever CountryListPage sends EditCountryList.
            MessagingCenter.Unsubscribe<CountryListPage>(this, CountryListPage.EditCountryListMessage);
            MessagingCenter.Subscribe<CountryListPage>(this, CountryListPage.EditCountryListMessage, obj =>
            {
                (this.ViewModel as SearchPageViewModel).LoadCountries();
            });

            await Navigation.PushModalAsync(new CustomNavigationPage(new CountryListPage()));

            // Reset once the push completes, which is when the modal is shown, not when it is
            // closed.
            button_is_busy = false;
        }
    }
}
