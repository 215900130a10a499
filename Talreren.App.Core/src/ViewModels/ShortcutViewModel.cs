/*
 * Presents one saved shortcut: its title, category, colors, row counts, a badge of new rows and a
 * relative sync time, all filled from the local shortcut cache. RefreshAsync reads that cache and
 * fetches the portfolio only when nothing is cached or a refresh is forced. It then publishes the
 * counts and notifies the owning group. ShowCommand opens the entity list for the shortcut,
 * listens for that page's "Refresh" message for this uid, and clears the badge. A background loop
 * re-announces the sync label every second while the object is alive.
 */
using Talreren.App.Core.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Caching;

namespace Talreren.App.Core.ViewModels
{
    public class ShortcutViewModel : TalrerenViewModelBase
    {
        private readonly MetadataContainer metadata;
        private readonly Shortcut model;
        private DateTime? SyncDate { get; set; }
        private string _Title;
        private string _Category;
        private bool _IsLoading;
        private Color _ProgressColor = Xamarin.Forms.Color.Green;
        private bool _WarningVisible;


        public ShortcutViewModel(Shortcut shortcut, MetadataContainer structure, IPage page)
        {
            Page = page;
            model = shortcut;
            metadata = structure;
            var layout = metadata?.GetLayoutById(model.EntityId);
            // An explicit hex color on the shortcut wins. Otherwise the layout's color name is
            // mapped, with silver for a missing or unknown one.
            Color = model.HexColor ?? ColorHelper.GetHexColorOrDefault(layout?.Color);
            TextColor = ColorHelper.IsDark(Color) ? Xamarin.Forms.Color.White : Xamarin.Forms.Color.Black;
            Icon = layout?.Icon + ".png";
            Title = model.Title;
            Category = model.Category;
            // Not awaited; it ticks every second for the object's lifetime, so the relative sync
            // label stays current. It holds the object weakly, so a discarded one is freed and
            // its loop ends.
            InfiniteLoopAsync(new WeakReference<ShortcutViewModel>(this));
        }

        private static async Task InfiniteLoopAsync(WeakReference<ShortcutViewModel> owner)
        {
            while (true)
            {
                await Task.Delay(1000);
                // TryGetTarget fails once the object has been collected, which ends the loop.
                if (!owner.TryGetTarget(out var shortcut))
                    return;
                shortcut.RaisePropertyChanged(nameof(SyncDateLabel));
            }
        }

        public string Title
        {
            get => _Title;
            set
            {
                _Title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Category
        {
            get => _Category;
            set
            {
                _Category = value;
                RaisePropertyChanged(() => Category);
            }
        }

        public bool HasCategory => !string.IsNullOrWhiteSpace(Category);

        public string Uid => model.Uid;

        public int? NbItems { get; private set; }

        public int? DeltaItemsCount { get; private set; }

        /// <summary>
        /// The badge is shown for any non-null value other than zero.
        /// </summary>
        public bool DeltaItemsCountVisible => DeltaItemsCount != null && DeltaItemsCount != 0;

        public bool IsLoading
        {
            get => _IsLoading;
            private set
            {
                _IsLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public bool WarningVisible
        {
            get => _WarningVisible;
            private set
            {
                _WarningVisible = value;
                RaisePropertyChanged(() => WarningVisible);
            }
        }

        public string SyncDateLabel => SyncDate != null ? TimeHelper.ToRelativeDate(SyncDate.Value) : null;

        public string Color { get; private set; }

        public string Icon { get; private set; }

        public Color TextColor { get; set; }

        public Color ProgressColor
        {
            get => _ProgressColor;
            set
            {
                _ProgressColor = value;
                RaisePropertyChanged("ProgressColor");
                // Orange marks a load in progress, and any other color clears IsLoading.
                if (value == Xamarin.Forms.Color.Orange)
                    IsLoading = true;
                else
                    IsLoading = false;
            }
        }

        public Color OfflineColor => model.IsOffline == true ? Xamarin.Forms.Color.Transparent : Xamarin.Forms.Color.Transparent;

        public string BackgroundColor => model.IsOffline == true ? "#dcffe2" : "White";

        public bool IsOffline => model.IsOffline;

        public GroupedShortcuts Group { get; set; }

        public async Task RefreshAsync(bool forceRefresh)
        {
            IsLoading = true;
            WarningVisible = false;
            RaisePropertyChanged(nameof(NbItems));
            var cache = await CacheDataService.GetShortcut(model.Uid);
            // The network is used only when there is no cache entry or the refresh is forced.
            // Otherwise the cached counts are simply republished.
            if (cache == null || forceRefresh)
            {
                var res = await AllServices.MainService.GetPortfolioAsync(model.Uid, forceRefresh, model.IsOffline);
                // The first successful fetch for a shortcut with no cache entry resets its mind
                // map read status to an empty string.
                if (cache == null && res.HasResult)
                {
                    await CacheDataService.UpdateShortcutMindmapReadStatus(model.Uid, string.Empty);
                }
                // The cache is read again so the counts below reflect what the fetch stored.
                cache = await CacheDataService.GetShortcut(model.Uid);
                if (forceRefresh)
                {
                    // Only a forced refresh records the result. ShowCommand later turns it into
                    // the error passed to the list page.
                    TalrerenResult = res;
                    if (res.HasResult)
                        ProgressColor = Xamarin.Forms.Color.Green;
                    // The warning shows for any error type other than SUCCESS, even when a result
                    // came back.
                    WarningVisible = res.ErrorType != ErrorType.SUCCESS;
                }
            }
            IsLoading = false;
            SyncDate = cache?.LastModifiedDate;
            DeltaItemsCount = cache?.NewRowsCount;
            NbItems = cache?.RowsCount;
            RaisePropertyChanged(nameof(NbItems));
            RaisePropertyChanged(nameof(SyncDateLabel));
            RaisePropertyChanged(nameof(DeltaItemsCount));
            RaisePropertyChanged(nameof(DeltaItemsCountVisible));
            // Lets the group header recompute its totals from the new counts.
            Group?.OnModified();
        }

        public async Task RefreshBadgeAsync()
        {
            // Updates only the new-rows badge from the cache. The group is not notified here.
            var cache = await CacheDataService.GetShortcut(model.Uid);
            DeltaItemsCount = cache?.NewRowsCount;
            RaisePropertyChanged(nameof(DeltaItemsCount));
            RaisePropertyChanged(nameof(DeltaItemsCountVisible));
        }

        public ICommand ShowCommand => new Command(async () =>
        {
            // The handler of an earlier tap is removed first, so this instance keeps one.
            MessagingCenter.Unsubscribe<EntityListPageViewModel, string>(this, "Refresh");
            MessagingCenter.Subscribe<EntityListPageViewModel, string>(this,
                "Refresh",
                async (_viewModel, uid) =>
                {
                    // The list page's refresh reloads from the cache without a forced fetch, and
                    // only for this shortcut's uid.
                    if (uid == model.Uid)
                        await RefreshAsync(false);
                });

            await this.PushAsync<EntityListPageViewModel>(new LoadStateEventArgs(new
            {
                source = "shortcut",
                fId = model.Uid,
                error = GetMessage(TalrerenResult)
            }));

            // Runs after navigation completes, marking the new rows as seen locally.
            DeltaItemsCount = 0;
            RaisePropertyChanged(nameof(DeltaItemsCount));
            RaisePropertyChanged(nameof(DeltaItemsCountVisible));

            Group?.OnModified();
        });

        public TalrerenResult TalrerenResult { get; internal set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
