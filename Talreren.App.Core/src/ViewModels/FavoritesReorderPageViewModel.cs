/*
 * Lets the user remove favourites and reorder them, then saves the result. OnCreate reads the
 * favourite uid list, adds a placeholder EntityViewModel per uid and starts a background fill that
 * loads each uid's mindmap in parallel while Progress rises. Removed entries move from Entities to
 * Deleted, and Modified compares the current order with the loaded uids. Validate saves only when
 * something changed: removals, then the new order, then a refetch of the list, a "Modified"
 * message and closing the modal.
 */
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    public class FavoritesReorderPageViewModel : TalrerenPageViewModelBase
    {
        /// <summary>
        /// Fraction of entities that have finished loading: with 4 entities of which 3 are no
        /// longer loading this gives 0.75. An empty list gives 0 instead of dividing by zero.
        /// </summary>
        public float Progress => Entities.Any() ? (float)Entities.Where(x => !x.IsLoading).Count() / Entities.Count() : 0;
        private bool _ListLoaderVisibility;
        public bool ListLoaderVisibility
        {
            get => _ListLoaderVisibility; set
            {
                _ListLoaderVisibility = value;
                RaisePropertyChanged(nameof(ListLoaderVisibility));
            }
        }
        public List<EntityViewModel> Deleted { get; private set; } = new List<EntityViewModel>();
        public ObservableCollection<EntityViewModel> Entities { get; private set; } = new ObservableCollection<EntityViewModel>();
        /// <summary>
        /// Holds the order as loaded. While it and Entities are both empty, Modified is false.
        /// </summary>
        private string[] uids = Array.Empty<string>();
        public FavoritesReorderPageViewModel()
        {
        }
        protected override async Task OnCreate()
        {
            var uidsResult = await AllServices.MainService.GetFavoriteIDListAsync().ConfigureAwait(true);
            if (!uidsResult.HasResult) { return; }
            uids = uidsResult.Result.GetUidArray();
            uids.Select(f => new EntityViewModel(f)).ToList().ForEach(x => Entities.Add(x));
            // Not awaited, so the page shows the placeholders at once and fills them in as each
            // mindmap arrives.
            _ = FillEntitiesAsync();
        }
        private async Task FillEntitiesAsync()
        {
            await Task.Delay(200);
            RaisePropertyChanged(nameof(Progress));
            ListLoaderVisibility = true;
            await Task.WhenAll(Entities.Select(async x =>
            {
                var result = await AllServices.MainService.GetMindmapAsync(x.Uid).ConfigureAwait(false);
                if (result.HasResult)
                {
                    // Falls back to the mindmap's main data entity; if neither exists, the
                    // placeholder stays as it is and Progress is not raised for it.
                    var entity = result.Result.GetEntityByUid(x.Uid) ?? result.Result.GetMainDataEntity();
                    if (entity != null)
                    {
                        x.Update(entity, metadata, result.Result);
                        RaisePropertyChanged(nameof(Progress));
                    }
                }
            })).ConfigureAwait(false);
            ListLoaderVisibility = false;
        }
        public ICommand ToggleActivationCommand => new Command<object>(Toggle);
        internal void Toggle(object obj)
        {
            if (obj is EntityViewModel e)
            {
                // Removal is one-way here, and removing any entry alone makes Modified true.
                Entities.Remove(e);
                Deleted.Add(e);
            }
        }

        public bool Modified => !uids.SequenceEqual(Entities.Select(x => x.Uid).ToArray());
        public async Task<bool> CanGoBack()
        {
            // Asks for confirmation only when the list differs from the loaded order; with no
            // changes it returns true directly.
            return !Modified || await DisplayAlert(AppResources.Warning, AppResources.ConfirmDiscard, AppResources.Yes, AppResources.No);
        }
        public ICommand ValidateCommand => new Command(async () =>
        {
            // Ignores taps while a save is running, so the save cannot start twice.
            if (LoaderVisibility)
            {
                return;
            }
            if (Modified)
            {
                LoaderVisibility = true;
                await SaveAsync();
                LoaderVisibility = false;
            }
            else
            {
                await PopModalAsync();
            }
        });
        public ICommand DiscardCommand => new Command(async () =>
        {
            if (await CanGoBack())
            {
                await PopModalAsync();
            }
        });
        private async Task SaveAsync()
        {
	        await Task.WhenAll(Deleted.Select(async (entity) => await AllServices.MainService.RemoveFromFavorites(entity.Uid)));
	        if (Entities.Any())
	        {
	            // The uids are sent last to first. It is skipped when every favourite was removed.
	            await AllServices.MainService.ReorderFavorites(Entities.Reverse().Select(x => x.Uid).ToArray());
	        }
	        await AllServices.MainService.GetFavoriteIDListAsync(true);
            // Subscribers to "Modified" from this view model learn that the favourites were saved.
            MessagingCenter.Send(this, "Modified");
            await PopModalAsync();
        }

    }
}
