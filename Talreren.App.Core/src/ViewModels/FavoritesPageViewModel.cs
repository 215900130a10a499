/*
 * Keeps a searchable list of favorite entities for a tab page. Refresh fetches the favorite ID
 * list and rebuilds the private list only when the IDs change, then FillEntitiesAsync loads the
 * mindmap for each entry still loading and raises Progress as entries finish. The private entities
 * list holds every favorite; the bound Entities collection holds only those matching FilterQuery
 * and is replaced by ApplyFilterAsync. Layout changes reload metadata before refreshing.
 */
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Services;
using Talreren.App.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    public class FavoritesPageViewModel : TabPageViewModelBase
    {
        public float Progress
        {
            get
            {
                // Fraction of entries no longer loading, from 0 to 1; with 3 of 4 loaded it
                // returns 0.75. A null or empty list returns 0, which avoids dividing by zero.
                if (entities != null && entities.Any())
                    return (float)entities.Where(x => !x.IsLoading).Count() / entities.Count();
                else
                    return 0;
            }
        }

        private bool _ListLoaderVisibility = false;
        public bool ListLoaderVisibility
        {
            get
            {
                return _ListLoaderVisibility;
            }
            set
            {
                _ListLoaderVisibility = value;
                RaisePropertyChanged(nameof(ListLoaderVisibility));
            }
        }

        public ObservableRangeCollection<EntityViewModel> Entities { get; private set; } = new ObservableRangeCollection<EntityViewModel>();
        /// <summary>
        /// All favorites in ID-list order. It stays null until the first successful Refresh, and
        /// ApplyFilterAsync does nothing while it is null.
        /// </summary>
        private List<EntityViewModel> entities;
        private string filterQuery = string.Empty;
        /// <summary>
        /// Stops filter passes from overlapping. filteringRequested records that the query changed
        /// during a pass, so the loop runs again.
        /// </summary>
        private bool filtering = false;
        private bool filteringRequested = false;

        public FavoritesPageViewModel()
        {
            AllServices.MainService.LayoutChanged += MainService_LayoutChanged;
        }

        private async void MainService_LayoutChanged(object sender, EventArgs e)
        {
            // Metadata is reloaded first because FillEntitiesAsync passes it to each entry's
            // Update.
            await InitMetadata();
            await Refresh();
        }

#pragma warning disable VSTHRD100

        protected override async Task OnCreate()
        {
            // The first call is awaited with forceRefresh false. The second passes true and is not
            // awaited, so OnCreate returns without waiting for it.
            await Refresh();
            Refresh(true);
        }

        protected override async Task OnTabResumed()
        {
            await Refresh();
            Refresh(true);
        }

        public async Task Refresh(bool forceRefresh = false)
        {
            var entity_list_result = await AllServices.MainService.GetFavoriteIDListAsync(forceRefresh).ConfigureAwait(true);
            if (entity_list_result.HasResult)
            {
                var entity_ids = entity_list_result.Result.GetUidArray();
                // The list is replaced only when the IDs differ in content or order, so entries
                // already loaded survive a refresh that returns the same list.
                if (entities == null || !(entities.Select(x => x.Uid).SequenceEqual(entity_ids)))
                {
                    entities = entity_ids.Select(f => new EntityViewModel(f)).ToList();
                    ApplyFilterAsync();
                }
                // Not awaited, so Refresh returns before the entries are filled.
                FillEntitiesAsync().ConfigureAwait(false);
            }
        }

        private async Task FillEntitiesAsync()
        {
            await Task.Delay(200);

            // Only entries still loading are fetched, so a repeated fill skips entries already
            // loaded.
            var ids = entities.Where(x => x.IsLoading).Select(x => x.Uid).ToArray();
            RaisePropertyChanged(nameof(Progress));

            ListLoaderVisibility = true;
            // Each group from MainService.Chunk is fetched in parallel and awaited before the next
            // group starts.
            foreach (var uid_list in MainService.Chunk(ids, 5))
            {
                await Task.WhenAll(uid_list.Select(async uid =>
                {
                    var mindmapResult = await AllServices.MainService.GetMindmapAsync(uid, false).ConfigureAwait(false);
                    if (mindmapResult.HasResult)
                    {
                        var entity = mindmapResult.Result.GetEntityByUid(uid);
                        if (entity != null)
                        {
                            // A failed result or a missing entity leaves the entry loading, so
                            // Progress stays below 1 and a later fill tries it again.
                            entities.FirstOrDefault(x => x.Uid == uid)?.Update(entity, metadata, mindmapResult.Result);
                            RaisePropertyChanged(nameof(Progress));
                        }
                    }
                })).ConfigureAwait(false);
            }
            ListLoaderVisibility = false;
        }

        public string FilterQuery
        {
            get => filterQuery;
            set
            {
                filterQuery = value;
                RaiseAllPropertyChanged();
                ApplyFilterAsync();
            }
        }

        private async void ApplyFilterAsync()
        {
            if (entities == null)
                return;

            // While a pass is running, this only sets the flag, and the running loop repeats after
            // its 30 ms delay.
            if (filtering)
                filteringRequested = true;
            else
            {
                filtering = true;

                IEnumerable<EntityViewModel> shownEntities;
                // An empty query shows every entry with no delay.
                if (string.IsNullOrEmpty(FilterQuery))
                    shownEntities = entities;
                else
                    do
                    {
                        filteringRequested = false;
                        // Where is lazy, so the match is evaluated when ReplaceRange enumerates
                        // it.
                        shownEntities = entities.Where(Filter);
                        await Task.Delay(30);
                    }
                    while (filteringRequested);

                filtering = false;
                Entities.ReplaceRange(shownEntities);
            }
        }

        /// <summary>
        /// The match ignores case and diacritics and checks the title and every field value; the
        /// query "ca" matches "Café".
        /// </summary>
        private bool Filter(EntityViewModel item) => item.Title.ToLower().RemoveDiacritics().Contains(filterQuery.ToLower().RemoveDiacritics()) || item.All.Any(field => field.Value.ToLower().RemoveDiacritics().Contains(FilterQuery.ToLower().RemoveDiacritics()));

        public ICommand ShowReorderCommand => new Command(() => {
            // The handler unsubscribes itself, so it runs once for each time the reorder page is
            // opened.
            MessagingCenter.Subscribe<FavoritesReorderPageViewModel>(this, nameof(Model.FavoritesReorder.Modified), async (_viewModel) => {
                MessagingCenter.Unsubscribe<FavoritesReorderPageViewModel>(this, nameof(Model.FavoritesReorder.Modified));
                if (TalrerenInfo.MainPageLayout != MainPageLayout.Shell)
                    await Refresh();
            });
            PushModalAsync<FavoritesReorderPageViewModel>(new LoadStateEventArgs());
        });
    }
}
