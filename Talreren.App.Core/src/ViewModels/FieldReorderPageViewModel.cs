/*
 * Lets the user sort an entity's fields into three sections (labels, fields and others) and saves
 * that split as the entity's layout. All three sections live in one observable list, with header
 * rows between them. LoadState must run first to supply the root uid and node index. OnCreate then
 * builds the list from the mindmap and structure services. Drags raise remove and add events,
 * which reassign each moved field's category by its position and set Modified. Validate turns
 * header positions back into label and field id lists and saves them.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Talreren.App.Core.WsModel;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    public class FieldReorderPageViewModel : TalrerenPageViewModelBase
    {
        /// <summary>
        /// Mindmap container returned by GetMindmapAsync; the node at nIdx supplies the entity
        /// being laid out.
        /// </summary>
        private Model.DataContainer data;

        private Model.MetaEntityLayout layout;

        private string rootUid;

        private int nIdx;

        private Model.Entity entity;

        private Model.MetaEntity meta_entity;
        public string TypeName => meta_entity?.Name;

        /// <summary>
        /// Set by drag and toggle moves, and reset after each load and successful save; it decides
        /// whether Validate saves and whether Discard asks first.
        /// </summary>
        private bool _modified;
        public bool Modified
        {
            get => _modified;
            set
            {
                _modified = value;
                RaisePropertyChanged(nameof(Modified));
            }
        }

        public ObservableCollection<FieldViewModel> FieldsAndHeaders { get; } = new ObservableCollection<FieldViewModel>();

        /// <summary>
        /// Subscribed here so every later move is seen; adds made while LoadAsync runs are ignored
        /// through the loading flag.
        /// </summary>
        public FieldReorderPageViewModel()
        {
            FieldsAndHeaders.CollectionChanged += CollectionChanged;
        }

        /// <summary>
        /// Both arguments are keyed by the field names "rootUid" and "nIdx"; if either is missing
        /// the page cannot load, so it throws at once.
        /// </summary>
        public override void LoadState(LoadStateEventArgs args)
        {
            var rootUidArg = args.GetValueOrDefault<string>(nameof(rootUid));
            var nodeIndexArg = args.GetValueAsNullable<int>(nameof(nIdx));
            if (rootUidArg is null || !nodeIndexArg.HasValue)
            {
                throw new Exception();
            }

            rootUid = rootUidArg;
            nIdx = nodeIndexArg.Value;
        }

        protected override async Task OnCreate()
        {
            await LoadAsync();
        }

        protected override async Task OnResume()
        {
        }

        public string NameOfHeaderLabels => AppResources.Labels;

        public string NameOfHeaderFields => AppResources.Fields;

        public string NameOfHeaderOthers => AppResources.Others;

        /// <summary>
        /// Single throws unless exactly one header row carries this text, so these properties only
        /// work after LoadAsync has built the list. Matching on IsHeader as well keeps a field with
        /// the same name from being taken as the header.
        /// </summary>
        public FieldViewModel HeaderLabels => FieldsAndHeaders.OfType<FieldViewModel>().Single(x => x.HeaderName == NameOfHeaderLabels && x.IsHeader);

        public FieldViewModel HeaderFields => FieldsAndHeaders.OfType<FieldViewModel>().Single(x => x.HeaderName == NameOfHeaderFields && x.IsHeader);

        public FieldViewModel HeaderOthers => FieldsAndHeaders.OfType<FieldViewModel>().Single(x => x.HeaderName == NameOfHeaderOthers && x.IsHeader);

        public int IndexOfHeaderLabels => FieldsAndHeaders.IndexOf(HeaderLabels);
        public int IndexOfHeaderFields => FieldsAndHeaders.IndexOf(HeaderFields);
        public int IndexOfHeaderOthers => FieldsAndHeaders.IndexOf(HeaderOthers);

        public async Task<bool> CanGoBack()
        {
            return !Modified || await DisplayAlert(AppResources.Warning, AppResources.ConfirmDiscard, AppResources.Yes, AppResources.No);
        }

        /// <summary>
        /// A drag shows up as a Remove followed by an Add. The removed index is kept so the Add can
        /// tell whether the item landed where it started.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (loading)
                return;
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                draggedIndex = e.OldStartingIndex;
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var field in e.NewItems.OfType<FieldViewModel>())
                {
                    // The index is read after insertion, so header positions already reflect the
                    // new order.
                    field.CategoryName = FindCategory(e.NewStartingIndex);
                }

                // Dropping an item back at its original index leaves Modified as it was. A move
                // that ends elsewhere sets it true.
                Modified = Modified || e.NewStartingIndex != draggedIndex;
            }
        }

        /// <summary>
        /// Headers always run Labels, Fields, Others, so the checks go from the last header back.
        /// With headers at 0, 3 and 7, index 5 is past 3 but not 7, giving Fields. An index at or
        /// above the labels header has no section and throws.
        /// </summary>
        private string FindCategory(int newIndex)
        {
            if (newIndex > IndexOfHeaderOthers)
            {
                return NameOfHeaderOthers;
            }

            if (newIndex > IndexOfHeaderFields)
            {
                return NameOfHeaderFields;
            }

            if (newIndex > IndexOfHeaderLabels)
            {
                return NameOfHeaderLabels;
            }

            throw new Exception();
        }

        private bool loading;
        private int draggedIndex;

        /// <summary>
        /// loading stays true while the list is rebuilt, so CollectionChanged neither categorizes
        /// nor marks the page modified.
        /// </summary>
        private async Task LoadAsync()
        {
            loading = true;
            FieldsAndHeaders.Clear();

            var mindmapResult = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.GetMindmapAsync(rootUid, false), () => LoaderVisibility);
            if (mindmapResult.IsSuccess)
            {
                data = mindmapResult.Result;
                var gNode = data.GetLogicNode(nIdx);
                entity = gNode.Entity;
                var allFields = metadata.GetEntityFieldDefinitions(entity, true).ToArray();
                var structureResult = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.GetStructureAsync(false), () => LoaderVisibility);
                var entity_id = gNode.MetaEntityId;
                if (structureResult.IsSuccess)
                {
                    metadata = structureResult.Result;
                    meta_entity = metadata.GetMetaEntityById(entity_id);
                    layout = metadata.GetLayoutById(entity_id);

                    FieldsAndHeaders.Add(new FieldViewModel(NameOfHeaderLabels));
                    // Labels follow the order stored in layout.Labels; ids with no matching field
                    // definition are dropped by the null filter.
                    foreach (var field in layout.Labels.Select(l => allFields.FirstOrDefault(f => f.Item1.Id == l)).Where(f => f != null).Select(f => new FieldViewModel(metadata, data, entity_id, f.Item1, f.Item2, true)))
                    {
                        FieldsAndHeaders.Add(field);
                    }
                    FieldsAndHeaders.Add(new FieldViewModel(NameOfHeaderFields));
                    foreach (var field in layout.Fields.Select(l => allFields.FirstOrDefault(f => f.Item1.Id == l)).Where(f => f != null).Select(f => new FieldViewModel(metadata, data, entity_id, f.Item1, f.Item2, true)))
                    {
                        FieldsAndHeaders.Add(field);
                    }
                    FieldsAndHeaders.Add(new FieldViewModel(NameOfHeaderOthers));
                    // Others holds every definition in neither list, in the order
                    // GetEntityFieldDefinitions returned them.
                    foreach (var field in allFields.Where(f => !layout.Labels.Contains(f.Item1.Id) && !layout.Fields.Contains(f.Item1.Id)).Where(f => f != null).Select(f => new FieldViewModel(metadata, data, entity_id, f.Item1, f.Item2, true)))
                    {
                        FieldsAndHeaders.Add(field);
                    }
                    // Categories are set here in one pass, because the handler skipped them during
                    // the adds.
                    for (int i = 0; i < FieldsAndHeaders.Count; i++)
                    {
                        var fieldsAndHeader = FieldsAndHeaders[i];
                        if (!fieldsAndHeader.IsHeader)
                        {
                            fieldsAndHeader.CategoryName = FindCategory(i);
                        }
                    }
                }
            }

            // Runs whether or not the services succeeded, then refreshes every binding, including
            // the header lookups.
            loading = Modified = false;
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// On a failed save the page stays open with Modified still true. On success the structure
        /// is fetched again with the flag set, the new layout is kept and announced, and the modal
        /// closes.
        /// </summary>
        private async Task SaveAsync()
        {
            var settingsCopy = MakeSettings();

            var res = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.SaveLayoutAsync(settingsCopy), null);
            if (!res.IsSuccess)
                return;

            await AllServices.MainService.GetStructureAsync(true);
            Modified = false;
            layout = settingsCopy;
            AllServices.MainService.OnLayoutChanged();
            await PopModalAsync();
        }

        /// <summary>
        /// Section sizes come from header gaps: with headers at 0, 3 and 7 there are 2 labels and 3
        /// fields. Non-header rows are in list order, so the first 2 are labels and the next 3 are
        /// fields. Others are left out of the copy.
        /// </summary>
        private Model.MetaEntityLayout MakeSettings()
        {
            var settingsCopy = layout.Copy();

            var countOfLabels = IndexOfHeaderFields - IndexOfHeaderLabels - 1;
            var countOfFields = IndexOfHeaderOthers - IndexOfHeaderFields - 1;
            var labels = FieldsAndHeaders.OfType<FieldViewModel>().Where(x => !x.IsHeader).Take(countOfLabels).Select(f => f.Id).ToArray();
            var fields = FieldsAndHeaders.OfType<FieldViewModel>().Where(x => !x.IsHeader).Skip(countOfLabels).Take(countOfFields).Select(f => f.Id).ToArray();
            foreach (var labelOnly in labels)
            {
                settingsCopy.AddFieldLayout(new Model.MetaFieldLayout() { FieldName = labelOnly, Type = "L" });
            }
            foreach (var fieldOnly in fields)
            {
                settingsCopy.AddFieldLayout(new Model.MetaFieldLayout() { FieldName = fieldOnly, Type = "F" });
            }

            return settingsCopy;
        }

        public ICommand ToggleActivationCommand => new Command<object>(Toggle);

        /// <summary>
        /// i is read before Remove. A field above the Others header shifts that header up one, so
        /// inserting at i puts the field first in Others. For a field below it, inserting at i puts
        /// it last in Fields. Example: headers at 0, 3, 7 and a field at 2 ends at 7, below the
        /// header now at 6. The moves fire CollectionChanged as a drag would.
        /// </summary>
        internal void Toggle(object obj)
        {
            var field = obj as FieldViewModel;
            if (field is null)
            {
                return;
            }

            var i = FieldsAndHeaders.IndexOf(HeaderOthers);
            if (field.IsActive)
            {
                FieldsAndHeaders.Remove(field);
                FieldsAndHeaders.Insert(i, field);
            }
            else
            {
                FieldsAndHeaders.Remove(field);
                FieldsAndHeaders.Insert(i, field);
            }
        }

        public ICommand ValidateCommand => new Command(async () =>
        {
            // LoaderVisibility doubles as a busy flag, so repeated taps during a save are ignored.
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

        /// <summary>
        /// Confirmation is asked only when Modified is true; otherwise the page just closes.
        /// </summary>
        public ICommand DiscardCommand => new Command(async () =>
        {
            if (await CanGoBack())
            {
                await PopModalAsync();
            }
        });
    }
}
