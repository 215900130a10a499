/*
 * Backs a page that lists entities taken from one of three sources: a mindmap group node (rootUid
 * with gnIdx), the last geolocation search (source "geo") or a portfolio shortcut (source
 * "shortcut"). LoadState stores the navigation arguments and subscribes to service events, then
 * OnCreate loads the data into AllEntities. The AllEntities setter builds the calendar resources
 * and calendar items. ApplyFilterAsync then derives the visible Entities, GridItems, CalendarItems
 * and ChartItems from AllEntities, the text query and the selected resources. OnCreate finally
 * picks the starting view from the shortcut's or meta entity's defaults, and a layout change
 * reruns the whole load.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Talreren.App.Core.Extensions;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Caching;
using Talreren.App.Core.Resx;
using Talreren.App.Core.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Threading.Tasks;
using Talreren.App.Core.Views;
using System.Collections.Generic;

namespace Talreren.App.Core.ViewModels
{
    public class EntityListPageViewModel : TalrerenPageViewModelBase
    {
        public DataContainer data;
        public string source;
        public string rootUid;
        public string fId;
        string error;
        int? gnidx;
        string[] uids;
        /// <summary>
        /// Counts the filtered Entities, not AllEntities, so it drops as the query or resource
        /// selection narrows the list.
        /// </summary>
        public int NbItems => Entities?.Count() ?? 0;
        public bool IsEmpty => NbItems == 0;
        public MetaEntity meta_entity;
        string filterQuery = string.Empty;

        public LogicNode gNode;
        /// <summary>
        /// Null until a group node or shortcut is loaded; the geo page always shows the fixed
        /// geolocation text.
        /// </summary>
        public string Title
        {
            get
            {
                if (source == "geo")
                    return AppResources.Geolocation;

                if (source == "shortcut")
                    return shortcut?.Title;

                return gNode?.Label;
            }
        }
        Shortcut shortcut;

        /// <summary>
        /// Falls back from group node label to meta entity name, and only then to the resource text
        /// joined with the count of visible entities.
        /// </summary>
        public string Subtitle => gNode?.Label ?? meta_entity?.Name ?? AppResources.NbItems + (Entities?.Count() ?? 0);
        CalendarItemViewModel[] allCalendarItems;
        EntityViewModel[] allEntities;
        /// <summary>
        /// Every assignment, including null, rebuilds the calendar resources and resets the
        /// resource selection to all of them.
        /// </summary>
        EntityViewModel[] AllEntities
        {
            get => allEntities;
            set
            {
                allEntities = value;
                // Each distinct value of the scheduled entity's Filter field becomes one resource,
                // and a null value counts as the empty string; for example, values "A", null, "A",
                // "B" give the resources "A", "" and "B".
                var calendarResourceItems = allEntities?.Select(x => x.Model.GetFieldValue(ScheduledEntity?.Filter) ?? string.Empty).Distinct()
                    .Select(x => new CalendarResourceItemViewModel(x)).ToList() ?? new List<CalendarResourceItemViewModel>();

                for (int i = 0; i < calendarResourceItems.Count; i++)
                {
                    // Colours cycle by index, so with three colours in colorCollection the fourth
                    // resource reuses the first colour.
                    calendarResourceItems[i].Color = CalendarResourceItemViewModel.colorCollection[i % CalendarResourceItemViewModel.colorCollection.Count];
                }

                // When every entity yields the same blank value there is nothing to choose
                // between, so the lone resource is dropped; HasResources then turns false and
                // ApplyFilterAsync skips resource filtering.
                if (calendarResourceItems.Count == 1 && string.IsNullOrWhiteSpace(calendarResourceItems[0].Id))
                    calendarResourceItems.Clear();

                CalendarResourceItems.ReplaceRange(calendarResourceItems);


                // Built only when a scheduled entity exists; otherwise allCalendarItems is left as
                // it was.
                if (DisplaySchedule)
                    allCalendarItems = allEntities?.Select(x => new CalendarItemViewModel(x, ScheduledEntity, CalendarResourceItems.Cast<CalendarResourceItemViewModel>().ToArray())).ToArray();

                // The handler is detached while the selection is reset to every resource, so the
                // setter itself does not trigger a filter pass; OnCreate and RefreshCommand call
                // ApplyFilterAsync after loading.
                CalendarSelectedResourceItems.CollectionChanged -= CalendarSelectedResourceItems_CollectionChanged;
                CalendarSelectedResourceItems.ReplaceRange(CalendarResourceItems);
                CalendarSelectedResourceItems.CollectionChanged += CalendarSelectedResourceItems_CollectionChanged;
            }
        }
        /// <summary>
        /// Entities, GridItems, CalendarItems and ChartItems are the filtered outputs;
        /// ApplyFilterAsync replaces their contents instead of reassigning them, so bindings stay
        /// attached.
        /// </summary>
        public ObservableRangeCollection<EntityViewModel> Entities { get; private set; } = new ObservableRangeCollection<EntityViewModel>();
        public ObservableRangeCollection<CalendarItemViewModel> CalendarItems { get; private set; } = new ObservableRangeCollection<CalendarItemViewModel>();
        public ObservableRangeCollection<object> CalendarResourceItems { get; private set; } = new ObservableRangeCollection<object>();
        public ObservableRangeCollection<object> CalendarSelectedResourceItems { get; private set; } = new ObservableRangeCollection<object>();
        public ObservableRangeCollection<GroupChartItemViewModel> ChartItems { get; private set; } = new ObservableRangeCollection<GroupChartItemViewModel>();
        public ObservableRangeCollection<DynamicModel> GridItems { get; set; } = new ObservableRangeCollection<DynamicModel>();
        /// <summary>
        /// gnIdx is read as nullable so a missing index can be told apart from index 0.
        /// LayoutChanged is always subscribed, but DataChanged only on shortcut pages; both
        /// handlers unsubscribe themselves once the page has no parent.
        /// </summary>
        public override void LoadState(LoadStateEventArgs args)
        {
            rootUid = args.GetValueOrDefault<string>("rootUid");
            gnidx = args.GetValueAsNullable<int>("gnIdx");
            uids = args.GetValueOrDefault<string[]>("uids");
            source = args.GetValueOrDefault<string>("source");
            fId = args.GetValueOrDefault<string>("fId");
            error = args.GetValueOrDefault<string>("error");
            
            AllServices.MainService.LayoutChanged += MainService_LayoutChanged;
            if (source == "shortcut")
                AllServices.MainService.DataChanged += MainService_DataChanged;
        }
        /// <summary>
        /// Any change to the resource selection refilters and refreshes bindings, including
        /// IsCheckedColor, but only while resources exist.
        /// </summary>
        public void CalendarSelectedResourceItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (HasResources)
            {
                ApplyFilterAsync();
                RaiseAllPropertyChanged();
            }
        }
        private void MainService_DataChanged(object sender, SyncCompletedEventArgs e)
        {
            // A page taken off its stack stops listening.
            if (((Xamarin.Forms.Page)Page).Parent == null)
            {
                AllServices.MainService.DataChanged -= MainService_DataChanged;
                return;
            }
            // The update runs on the main thread because it changes a property bound to the UI;
            // entities not currently visible are not touched.
            Device.BeginInvokeOnMainThread(() =>
            {
                var entity = Entities.FirstOrDefault(x => x.Uid == e.Uid);
                if (entity != null)
                {
                    entity.ProgressColor = e.ProgressColor;
                }
            });
        }
        /// <summary>
        /// A layout change reloads metadata first, then rebuilds the whole page from the same
        /// navigation arguments. A page taken off its stack stops listening instead.
        /// </summary>
        async void MainService_LayoutChanged(object sender, EventArgs e)
        {
            if (((Xamarin.Forms.Page)Page).Parent == null)
            {
                AllServices.MainService.LayoutChanged -= MainService_LayoutChanged;
                return;
            }
            await InitMetadata();
            await OnCreate();
        }
        /// <summary>
        /// A group node takes precedence over source; the geo load is synchronous, while the other
        /// two await the service.
        /// </summary>
        protected override async Task OnCreate()
        {
            if (rootUid != null && gnidx != null)
            {
                await LoadGroupNodeAsync();
            }
            else if (source != null)
            {
                if (source == "geo")
                    LoadUidList();
                else if (source == "shortcut")
                    await LoadShortcutAsync();
            }
            ApplyFilterAsync();

            // The shortcut's defaults apply only when its DefaultView is non-blank; otherwise both
            // view and subview come from the meta entity, even if the shortcut had a subview.
            string defaultView = shortcut?.DefaultView;
            string defaultSubView = shortcut?.DefaultSubView;
            if (string.IsNullOrWhiteSpace(defaultView))
            {
                defaultView = meta_entity?.DefaultView;
                defaultSubView = meta_entity?.DefaultSubView;
            }

            // A parsed view is honoured only when that view is available; for example "calendar"
            // without a scheduled entity leaves SelectedView as it was. An unparseable view
            // instead picks the first available of calendar, chart and grid.
            if (Enum.TryParse(defaultView, true, out ViewType viewType))
            {
                if (DisplaySchedule && viewType == ViewType.Calendar)
                {
                    SelectedView = ViewType.Calendar;
                }
                else if (DisplayChart && viewType == ViewType.Chart)
                {
                    SelectedView = ViewType.Chart;
                }
                else if (DisplayGrid && viewType == ViewType.Grid)
                {
                    SelectedView = ViewType.Grid;
                }
            }
            else if (DisplaySchedule)
            {
                SelectedView = ViewType.Calendar;
            }
            else if (DisplayChart)
            {
                SelectedView = ViewType.Chart;
            }
            else if (DisplayGrid)
            {
                SelectedView = ViewType.Grid;
            }
            
            // SelectedView is not reset on a layout reload, so a previously chosen view survives
            // unless one of the branches above replaces it.
            if (SelectedView == ViewType.None)
                SelectedView = ViewType.List;

            // An unparseable or missing subview yields default(SubViewType).
            Enum.TryParse(defaultSubView, true, out SubViewType selectedSubView);
            SelectedSubView = selectedSubView;
            
            RaiseAllPropertyChanged();
            // The sync is started without awaiting. With an empty filter query, ApplyFilterAsync
            // finishes without awaiting, so Entities already holds the filtered list here.
            Task.Run(() => AllServices.MainService.SyncMindmapsAsync(Entities.Select(x => x.Uid).ToArray()));
        }

        public string ErrorMessage => error;
        public ViewType SelectedView { get;set; }
        public SubViewType SelectedSubView { get; set; }

        /// <summary>
        /// The plain list is shown only when no calendar, chart or grid applies.
        /// </summary>
        public bool DisplayList => !DisplaySchedule && !DisplayChart && !DisplayGrid;

        /// <summary>
        /// The first scheduled entity whose EntityId matches the meta entity; its presence alone
        /// switches on the calendar.
        /// </summary>
        ScheduledEntity ScheduledEntity => metadata?.ScheduledEntities.FirstOrDefault(x => x.EntityId == meta_entity?.Id);
        public bool DisplaySchedule => ScheduledEntity != null;

        /// <summary>
        /// Dragging is allowed only when the schedule's form is found in metadata and IsEdition
        /// returns true on it.
        /// </summary>
        public bool AllowAppointmentDrag => metadata?.GetMetaForm(ScheduledEntity?.EntityId, ScheduledEntity?.Form)?.IsEdition() == true;

        public bool HasResources => CalendarResourceItems.Any();

        public ICommand ToggleSelectedResourcesCommand
        => new Command(() => ToggleSelectedResources());

        /// <summary>
        /// Three states for the select-all toggle: white when none is selected (including when
        /// there are no resources), black when all are selected, gray for a partial selection.
        /// </summary>
        public Xamarin.Forms.Color IsCheckedColor
        {
            get
            {
                if (CalendarSelectedResourceItems.Count == 0)
                {
                    return Color.White;
                }

                if (CalendarSelectedResourceItems.Count == CalendarResourceItems.Count)
                {
                    return Color.Black;
                }

                return Color.Gray;
            }
        }

        /// <summary>
        /// Any selection clears everything; an empty selection selects every resource. Either
        /// change raises CollectionChanged, which refilters through the handler above.
        /// </summary>
        public void ToggleSelectedResources()
        {
            if (CalendarSelectedResourceItems.Any())
            {
                CalendarSelectedResourceItems.Clear();
                return;
            }

            CalendarSelectedResourceItems.ReplaceRange(CalendarResourceItems);
        }
        /// <summary>
        /// The cast holds because the selection is only ever filled from CalendarResourceItems,
        /// which the AllEntities setter fills with CalendarResourceItemViewModel objects.
        /// </summary>
        public string[] CalendarSelectedResourceId => CalendarSelectedResourceItems.Cast<CalendarResourceItemViewModel>().Select(x => x.Id).ToArray();

        public Xamarin.Forms.Color Color => Color.Brown;

        /// <summary>
        /// Axis titles are the display names of the chart entity's X and Y fields, or null when no
        /// chart applies.
        /// </summary>
        public string XAxisTitle => meta_entity?.GetField(ChartEntity?.X)?.DisplayName;
        public string YAxisTitle => meta_entity?.GetField(ChartEntity?.Y)?.DisplayName;
        ChartEntity ChartEntity => metadata?.ChartEntities.FirstOrDefault(x => x.EntityId == meta_entity?.Id);
       
        public bool DisplayChart => ChartEntity != null;

        public bool DisplayGrid => meta_entity?.IsGridView ?? false;

        protected override async Task OnResume()
        {
        }
        /// <summary>
        /// Works only on shortcut pages, since it reads shortcut.Uid. It is ignored while the
        /// loader is visible, so repeated taps do not start overlapping refreshes. The query field
        /// is cleared directly, and bindings see it at RaiseAllPropertyChanged below.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
{
    if (LoaderVisibility)
        return;

    filterQuery = string.Empty;

    var result = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.RefreshPortfolioAsync(shortcut.Uid, shortcut.IsOffline), () => LoaderVisibility);
    if (!result.IsSuccess)
        return;
    
    data = result.Result;

    AllEntities = data.Entities.Select(f => EntityViewModel.CreateRootLess(f, metadata, data)).ToArray();

    var cacheDataRowInfo = await AllServices.MainService.GetPortfolioCacheDataInfo(fId);

    // Cache rows mark entities as new when not yet seen and as modified; rows whose Uid matches no
    // loaded entity are ignored.
    foreach (var item in cacheDataRowInfo.Items)
    {
        var ent = AllEntities.FirstOrDefault(x => x.Uid == item.Uid);
        if (ent != null)
        {
            ent.IsNew = !item.IsSeen;
            ent.IsModified = item.IsModified;
        }
    }
    ApplyFilterAsync();
    RaiseAllPropertyChanged();
    // After the refresh, the shortcut uid is broadcast under "Refresh" so subscribers can react.
    MessagingCenter.Send<EntityListPageViewModel, string>(this, "Refresh", shortcut.Uid);
});

        /// <summary>
        /// Opens a new page for the same group node; gNode must already be loaded, otherwise
        /// reading its Index throws.
        /// </summary>
        public ICommand DisplayCommand => new Command(() => this.PushAsync<EntityListPageViewModel>(new LoadStateEventArgs(new { rootUid = rootUid, gnIdx = gNode.Index })));
        /// <summary>
        /// Clearing AllEntities and source first makes Title fall back to the group node label. If
        /// the load fails, AllEntities stays null, so ApplyFilterAsync returns early and the
        /// visible lists keep their previous content.
        /// </summary>
        private async Task LoadGroupNodeAsync()
        {
            AllEntities = null;
            source = null;
            var result = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.GetMindmapAsync(rootUid, false));
            if (result.IsSuccess)
            {
                data = result.Result;
                // The cast is safe because OnCreate calls this only when gnidx has a value.
                gNode = data.GetLogicNode((int)gnidx);
               
                meta_entity = metadata.GetMetaEntityById(gNode.MetaEntityId);
                // Includes entities reached through child nodes as well as those directly under
                // the group node.
                AllEntities = gNode.DirectAndIndirectEntityNodes.Select(n => new EntityViewModel(n.Entity, metadata, data, n, rootUid, this)).ToArray();
                AllEntities.ForEach(x => x.Page = Page);
            }
        }

        public async Task LoadShortcutAsync()
        {
            // First throws when no shortcut in metadata matches fId.
            shortcut = metadata.Shortcuts.First(p => p.Uid == fId);
            meta_entity = metadata.GetMetaEntityById(shortcut.EntityId);
            var result = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.GetPortfolioAsync(shortcut.Uid, false, false));
            // Without a result, AllEntities keeps its previous value.
            if (!result.HasResult)
                return;
            data = result.Result;

            AllEntities = data.Entities.Select(f => EntityViewModel.CreateRootLess(f, metadata, data)).ToArray();

            AllEntities.ForEach(x => x.Page = Page);

            var cacheDataRowInfo = await AllServices.MainService.GetPortfolioCacheDataInfo(fId);

            foreach (var item in cacheDataRowInfo.Items)
            {
                var ent = AllEntities.FirstOrDefault(x => x.Uid == item.Uid);
                if (ent != null)
                {
                    ent.IsNew = !item.IsSeen;
                    ent.IsModified = item.IsModified;
                }
            }
            await CacheDataService.UpdateShortcutMindmapReadStatus(fId, string.Empty);
        }
        private void LoadUidList()
        {
            // A null search result leaves AllEntities unchanged, so nothing is shown on a fresh
            // page.
            data = AllServices.MainService.LastGeoSearchResult;
            if (data != null)
            {
                var entities = data.Entities.AsEnumerable();
                // A null or empty uid list keeps every entity of the search result.
                if (uids != null && uids.Any())
                    entities = data.Entities.Where(f => uids.Contains(f.Uid));

                AllEntities = entities.Select(f => EntityViewModel.CreateRootLess(f, metadata, data)).ToArray();
                AllEntities.ForEach(x => x.Page = Page);
            }
        }
        /// <summary>
        /// True as soon as any entity's field with this id holds more than 170 characters; false
        /// when nothing is loaded.
        /// </summary>
        public bool LimitColumnWidth(string id)
        {
            if (AllEntities == null)
                return false;
            foreach (var item in AllEntities)
            {
                var field = item.All.FirstOrDefault(x => x.Id == id);
                if (field?.Value?.Length > 170)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Setting the query notifies bindings and then starts a filter pass with the new value.
        /// </summary>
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

        /// <summary>
        /// Guard flags: filtering marks a pass in progress, and filteringRequested records that
        /// another call arrived during it.
        /// </summary>
        bool filtering;
        bool filteringRequested;
        /// <summary>
        /// Only one pass runs at a time. A call made during the 30 ms wait only sets
        /// filteringRequested, and the loop repeats once more; for example, typing "a" then "b"
        /// quickly gives one pass whose result is published once.
        /// </summary>
        private async void ApplyFilterAsync()
        {
            if (AllEntities == null)
                return;

            // Only the non-empty-query branch awaits, so this early return can only happen while a
            // text filter pass is waiting.
            if (filtering)
            {
                filteringRequested = true;
                return;
            }
            filtering = true;

            IEnumerable<EntityViewModel> shownEntities = null;
            IEnumerable<CalendarItemViewModel> shownCalendarItems = null;

            if (string.IsNullOrEmpty(FilterQuery))
            {
                shownEntities = AllEntities;
                shownCalendarItems = allCalendarItems;
                if (HasResources)
                {
                    // Resource filtering compares each entity's value of ScheduledEntity.Filter
                    // (empty when it has none, as its resource id) with the selected ids; an
                    // entity whose value is not among them is hidden from list, grid, chart and
                    // calendar alike.
                    shownEntities = shownEntities.Where(x => CalendarSelectedResourceId.Contains(x.Model.GetFieldValue(ScheduledEntity.Filter) ?? string.Empty));
                    if (shownCalendarItems != null)
                        shownCalendarItems = shownCalendarItems.Where(x => CalendarSelectedResourceId.Contains(x.entityViewModel.Model.GetFieldValue(ScheduledEntity.Filter) ?? string.Empty));
                }
            }
            else
            {
                do
                {
                    filteringRequested = false;

                    shownEntities = AllEntities.Where(Filter);

                    if (allCalendarItems != null)
                        shownCalendarItems = allCalendarItems.Where(x => Filter(x.entityViewModel));

                    if (HasResources)
                    {
                        shownEntities = shownEntities.Where(x => CalendarSelectedResourceId.Contains(x.Model.GetFieldValue(ScheduledEntity.Filter) ?? string.Empty));
                        if (shownCalendarItems != null)
                            shownCalendarItems = shownCalendarItems.Where(x => CalendarSelectedResourceId.Contains(x.entityViewModel.Model.GetFieldValue(ScheduledEntity.Filter) ?? string.Empty));
                    }

                    // The short wait lets further keystrokes arrive before the result is
                    // published, so fast typing yields one update instead of many.
                    await Task.Delay(30);
                }
                while (filteringRequested);
            }
            // The flag is cleared before publishing; the ReplaceRange calls below run without
            // awaiting, so no second pass can interleave with them.
            filtering = false;


            // The Where queries are lazy and are evaluated here against the current query and
            // resource selection.
            Entities.ReplaceRange(shownEntities);

            if (DisplayGrid)
                GridItems.ReplaceRange(Entities.Select(x=>new DynamicModel(x) { RowId = Entities.IndexOf(x) + 1}));

            if (DisplaySchedule)
                CalendarItems.ReplaceRange(shownCalendarItems);

            if (DisplayChart)
            {
                // Entities are grouped by X with their Y values summed, and format and colour are
                // taken from the first item of each group; for example, two entities with X "Open"
                // and Y 2 and 3 give one group with Y 5.
                ChartItems.ReplaceRange(Entities.Select(x => new ChartItemViewModel(x, ChartEntity))
                    .GroupBy(x => x.X)
                    .Select(g => new GroupChartItemViewModel
                    {
                        Y = g.Sum(s => s.Y),
                        X = g.First().X,
                        Format = g.First().format,
                        EntityViewModels = g.Select(x => x.entityViewModel).ToArray(),
                        Color = g.First().Color,
                    }));
            }
        }
        /// <summary>
        /// Lowercases both the text and the query and runs RemoveDiacritics on both before a
        /// substring test. The entity matches on its title or on any field value.
        /// </summary>
        private bool Filter(EntityViewModel entity) => entity.Title.ToLower().RemoveDiacritics().Contains(filterQuery.ToLower().RemoveDiacritics())
                                        || entity.All.Any(field => field.Value.ToLower().RemoveDiacritics().Contains(FilterQuery.ToLower().RemoveDiacritics()));
    }
}
