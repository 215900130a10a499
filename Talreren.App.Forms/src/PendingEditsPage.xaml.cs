using System.Linq;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    /// <summary>
    /// Pushed from the mind map's pending counter: the posts waiting for the network and the
    /// drafts. A tap on a draft opens its form again.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingEditsPage : Common.BaseContentPage<PendingEditsPageViewModel>
    {
        public PendingEditsPage()
        {
            InitializeComponent();
            Title = AppResources.Forms;
        }

        void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(e.CurrentSelection.FirstOrDefault() is ReadOnlyFormViewModel item))
            {
                return;
            }
            ViewModel.OpenCommand.Execute(item);
            // Cleared afterwards, so the same row can be tapped again.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((CollectionView)sender).SelectedItem = null;
            });
        }
    }
}
