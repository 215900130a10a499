/*
 * Builds the favorites tab, adding a search bar bound to FilterQuery, and routes taps or
 * selections from three kinds of list control to the chosen item's ShowCommand. Each handler
 * ignores items that are not EntityViewModel, sets the item's Page to this page, runs ShowCommand,
 * then clears the control's selection.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.NativeViews;
using Talreren.App.Forms.ToolbarItems;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesPage : TabPageBase
    {
        public FavoritesPage() : base(typeof(FavoritesPageViewModel))
        {
            InitializeComponent();

            ExtendedSearchBar extendedSearchBar = new ExtendedSearchBar
            {
                Placeholder = AppResources.SearchInThisList,
                BackgroundColor = Color.FromHex("#FFFEFD")
            };
            // The path is resolved against the page's binding context, so typed text flows into
            // its FilterQuery property.
            extendedSearchBar.SetBinding(SearchBar.TextProperty, "FilterQuery");

            if (Device.RuntimePlatform == Device.Android)
            {
                // Only Android gets a fixed height of 40; other platforms keep the default size.
                extendedSearchBar.HeightRequest = 40;
            }

            // Index 0 puts the search bar above whatever the XAML already placed in contentStack.
            contentStack.Children.Insert(0, extendedSearchBar);

            Title = AppResources.FavoritesButtonText;
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // A null item fails the type test too, so it is ignored.
            if (!(e.Item is EntityViewModel entityViewModel))
            {
                return;
            }

            // Page is assigned before ShowCommand runs, so the command executes with this page
            // already set.
            entityViewModel.Page = this;
            entityViewModel.ShowCommand.Execute(null);

            ((ListView)sender).SelectedItem = null;
        }

        void SfListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (!(e.ItemData is EntityViewModel entityViewModel))
            {
                return;
            }

            entityViewModel.Page = this;
            entityViewModel.ShowCommand.Execute(null);

            // The clear is queued on the main thread and runs after this handler returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((SfListView)sender).SelectedItems.Clear();
            });
        }

        void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = e.CurrentSelection.FirstOrDefault();

            if (!(selected is EntityViewModel entityViewModel))
            {
                return;
            }

            entityViewModel.Page = this;
            entityViewModel.ShowCommand.Execute(null);

            // Resetting SelectedItem raises SelectionChanged again with an empty selection;
            // FirstOrDefault then returns null and the handler exits early.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((CollectionView)sender).SelectedItem = null;
            });
        }
    }
}
