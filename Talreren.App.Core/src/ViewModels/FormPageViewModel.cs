/*
 * Builds and saves a metadata-defined form, either from scratch or by resuming a cached draft.
 * LoadState must run before OnCreate, because it captures the root uid, node index, form name and
 * draft key that OnCreate uses to pick a path. Both creation paths build every cell into
 * editionItems, link parent cells and load picklist data. They then publish only visible, enabled
 * cells into EditionItems. OnModified keeps that visible list in step as conditional cells toggle,
 * and SaveAsync validates, sends the request through MainService and refreshes the mindmap tab.
 */
using Talreren.App.Core.Caching;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.WsModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    public class FormPageViewModel : TalrerenPageViewModelBase
    {
        private string rootUid;
        private int? nodeIndex;
        private string formName;
        private string formKey;
        private DataContainer data;
        public MetaForm form;
        private LogicNode gNode;
        private Entity entity;
        private HttpPostRequestMetadata pendingItem;
        public ObservableCollection<FormCellViewModel> EditionItems { get; } = new ObservableCollection<FormCellViewModel>();

        /// <summary>
        /// Full cell list, including hidden and disabled cells; EditionItems is only the displayed
        /// subset. Each cell's Index is its position here, which is how re-enabled cells find their
        /// place again.
        /// </summary>
        public System.Collections.Generic.List<FormCellViewModel> editionItems;
        /// <summary>
        /// Stays false until a creation path finishes, so OnModified ignores changes raised while
        /// cells are being filled.
        /// </summary>
        private bool loaded;

        public string Title => form?.Label;

        /// <summary>
        /// Only the first label pair for the entity is formatted; the result is null when metadata
        /// is null or the label list is null or empty.
        /// </summary>
        public string Subtitle => metadata?.GetEntityLabels(entity)?.FirstOrDefault() is var e && e != null ? FieldHelper.GetLabel(metadata, data, entity.MetaEntityId, e.Item1, e.Item2) : null;


        public bool HasSubtitle => entity != null;

        /// <summary>
        /// Recomputed on every read from the displayed cells only, so edits in cells that
        /// OnModified removed do not count.
        /// </summary>
        public bool Modified => EditionItems.Any(i => i.Modified);

        public override void LoadState(LoadStateEventArgs args)
        {
            rootUid = args.GetValueOrDefault<string>("rootUid");
            // Read as a nullable int: when "nIdx" is absent, nodeIndex stays null and the mindmap
            // is never loaded.
            nodeIndex = args.GetValueAsNullable<int>("nIdx");
            formName = args.GetValueOrDefault<string>("form");
            formKey = args.GetValueOrDefault<string>("key");
        }
        /// <summary>
        /// A non-empty formKey resumes that draft directly. Otherwise a pending edit for formName
        /// may be offered: for main add forms whenever one exists, and for node-bound forms only
        /// when its root uid and node index match this page.
        /// </summary>
        protected override async Task OnCreate()
        {
            // edition d'un brouillon existant
            if (!string.IsNullOrWhiteSpace(formKey))
            {
                await OnCreateExistingForm();
                return;
            }

            var item = await CacheDataService.GetPendingEdit(formName);
            if (item != null)
            {
                if (metadata.GetMainAddMetaForms().Select(x => x.UniqueId).Contains(formName))
                {
                    if (await DisplayAlert(AppResources.Warning, AppResources.DraftAlreadyExist, AppResources.UseExistingDraft, AppResources.No))
                    {
                        formKey = item.Filename;
                        await OnCreateExistingForm();
                        return;
                    }
                }
                else if (item.RootUid != null && item.NodeIndex.HasValue && item.RootUid == rootUid && item.NodeIndex == nodeIndex)
                {
                    form = metadata.GetMetaFormByUniqueId(item.Uid);
                    // For edition forms, declining deletes the old draft below; for other forms,
                    // declining keeps it and still opens a new form.
                    var declineText = form.IsEdition() ? AppResources.DeleteExistingDraft : AppResources.No;
                    if (await DisplayAlert(AppResources.Warning, AppResources.DraftAlreadyExist, AppResources.UseExistingDraft, declineText))
                    {
                        formKey = item.Filename;
                        await OnCreateExistingForm();
                        return;
                    }
                    if (form.IsEdition())
                    {
                        await CacheDataService.RemoveItem(item.Filename);
                    }
                }
            }
            await OnCreateNewForm();
        }

        /// <summary>
        /// Falls back to a new form when either the pending item or its saved request is missing.
        /// Root uid and node index are restored from the draft so the same node's entity is
        /// reloaded.
        /// </summary>
        protected async Task OnCreateExistingForm()
        {
            pendingItem = await CacheDataService.GetPendingItem(formKey);

            if (pendingItem is null)
            {
                await OnCreateNewForm();
                return;
            }

            SaveFormRequest draftRequest = await CacheDataService.GetSaveFormRequest(pendingItem.Filename);
            if (draftRequest is null)
            {
                await OnCreateNewForm();
                return;
            }

            if (pendingItem.RootUid != null && pendingItem.NodeIndex.HasValue)
            {
                rootUid = pendingItem.RootUid;
                nodeIndex = pendingItem.NodeIndex;
            }

            if (rootUid != null && nodeIndex.HasValue)
            {
                // If loading fails, data, gNode and entity keep their previous values, and the
                // cells are built without mindmap context.
                var mindmapResult = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.GetMindmapAsync(rootUid, false), () => LoaderVisibility);
                if (mindmapResult.IsSuccess)
                {
                    data = mindmapResult.Result;
                    gNode = data.GetLogicNode(nodeIndex.Value);
                    entity = gNode.Entity;
                }
            }

            form = metadata.GetMetaFormByUniqueId(pendingItem.Uid);
            editionItems = form.Items.Select(i => FormCellFactory.Create(metadata, data, entity, i, this)).ToList();

            foreach (var item in editionItems)
            {
                // Index records the position in the full list; OnModified sorts on it to reinsert
                // cells in form order.
                item.Index = editionItems.IndexOf(item);
            }

            // pré-remplissage avec les données du brouillon
            foreach (var cell in draftRequest.Content.Cells)
            {
                // Single throws unless exactly one form item has the draft cell's id. Choices are
                // joined with "|", so ["A","B"] becomes "A|B". Setting originalValue too makes the
                // draft content the cell's baseline.
                var item = editionItems.Single(x => x.item.Id == cell.Id);
                item.value = item.originalValue = string.Join("|", cell.Choices);
            }

            foreach (FormCellViewModel item in editionItems)
            {
                item.Page = Page;
                // Parents are resolved only after every cell exists, so a child can refer to a
                // cell later in the list; the result is null when no cell has that id.
                item.ParentCell = editionItems.FirstOrDefault(x => x.item.Id == item.item.ParentCell);

                if (item is PicklistCellViewModel pickList)
                {
                    // Runs after ParentCell is linked, so dynamic loading can see the cell's
                    // parent.
                    await pickList.LoadDynamics(metadata);
                }
            }
            
            EditionItems.Clear();
            foreach (var ei in editionItems.Where(i => !i.Hidden && i.IsEnabled))
            {
                EditionItems.Add(ei);
            }
            loaded = true;
            RaiseAllPropertyChanged();
        }

        /// <summary>
        /// Entry point for callers that already hold an entity. Metadata is initialised first; the
        /// entity is replaced if a root uid and node index are set and the mindmap loads.
        /// </summary>
        public async Task OnCreateNewForm(Entity entity)
        {
            this.entity = entity;
            await InitMetadata();
            await OnCreateNewForm();
        }
        protected async Task OnCreateNewForm()
        {

            if (rootUid != null && nodeIndex.HasValue)
            {
                var mindmapResult = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.GetMindmapAsync(rootUid, false), () => LoaderVisibility);
                if (mindmapResult.IsSuccess)
                {
                    data = mindmapResult.Result;
                    gNode = data.GetLogicNode(nodeIndex.Value);
                    entity = gNode.Entity;
                }
            }

            form = metadata.GetMetaFormByUniqueId(formName);
            editionItems = form.Items.Select(i => FormCellFactory.Create(metadata, data, entity, i, this)).ToList();

            // pré-remplissage des images lorsqu'il s'agit d'une édition
            if (entity != null)
            {
                // When editing an existing entity, capture cells preload its images by uid before
                // the cells are shown.
                var captureCells = editionItems.Where(x => x is CaptureCellViewModel).Select(x => (CaptureCellViewModel)x);
                foreach (CaptureCellViewModel item in captureCells)
                {
                    await item.LoadImage(entity.Uid);
                }
            }

            foreach (var item in editionItems)
            {
                item.Index = editionItems.IndexOf(item);
            }

            foreach (FormCellViewModel item in editionItems)
            {
                item.Page = Page;
                item.ParentCell = editionItems.FirstOrDefault(x => x.item.Id == item.item.ParentCell);

                if (item is PicklistCellViewModel pickList)
                {
                    await pickList.LoadDynamics(metadata);
                }
            }

            foreach (var ei in editionItems.Where(i => !i.Hidden && i.IsEnabled))
            {
                EditionItems.Add(ei);
            }
            loaded = true;
            RaiseAllPropertyChanged();
        }

        private async Task SaveAsync(bool isDraft = false)
        {
            // Check modified
            if (!(Modified || (pendingItem?.IsDraft ?? false) && !isDraft))
            {
                await PopModalAsync();
                return;
            }

            if (!isDraft)
            {
                foreach (FormCellViewModel item in editionItems.Where(x => !x.ReadOnly && x.IsEnabled))
                {
                    // Only final saves validate, and they stop at the first invalid editable cell,
                    // leaving the page open.
                    if (!await item.CheckValidity()) return;
                }
            }

            // Creation forms send an empty Uid; other forms use the entity uid, then rootUid, then
            // empty. Only editable, enabled cells are sent.
            SaveFormRequest request = new SaveFormRequest()
            {
                Content = new SaveFormContentRequest()
                {
                    MetaEntityId = this.form.MetaEntityId,
                    FormName = this.form.Name,
                    Uid = this.form.IsCreation() ? string.Empty : entity?.Uid ?? rootUid ?? string.Empty,
                    Cells = editionItems.Where(x => !x.ReadOnly && x.IsEnabled).Select(x => x.ToItemData()).ToArray()
                }
            };

            SaveFormRequestAppContext appCtx = new SaveFormRequestAppContext()
            {
                Key = this.formKey,
                IsDraft = isDraft,
                UniqueId = request.Content.UniqueId,
                RootUid = rootUid,
                NodeIndex = nodeIndex,
            };

            var res = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.SaveFormAsync(request, appCtx), () => LoaderVisibility);

            // Draft saves only show a toast, whatever the result, and leave closing the page to
            // the caller; DiscardCommand pops the modal afterwards.
            if (isDraft)
            {
                AllServices.Toast.ShortAlert(AppResources.DraftSaved);
                return;
            }
            if (!res.IsSuccess)
            {
                return;
            }

            // The cached entry under formKey is removed once the save succeeds, including
            // postponed saves, which also show a warning.
            await CacheDataService.RemoveItem(formKey);

            if (res.IsPostponed)
            {
                await DisplayAlert(AppResources.Warning, AppResources.ErrorWhileSaving, AppResources.Ok);
            }

            foreach (FormCellViewModel item in editionItems.Where(x => !x.ReadOnly))
            {
                // Applies values on every non-read-only cell, including disabled ones that were
                // not sent.
                item.Apply();
            }

            // The mindmap refresh targets the loaded root entity's MapUid, or failing that the uid
            // returned by the save.
            string uid = gNode?.DataContainer?.RootNode?.Entity?.MapUid ?? res.Result?.Uid;

            // Deleting the entity that is the current mindmap root clears the refresh target and
            // last uid and removes the entity from favorites.
            if (form.IsDeletion() && gNode?.DataContainer?.RootNode?.Entity?.MapUid == entity?.Uid)
            {
                uid = null;
                LocalSettings.LastUid = null;
                await AllServices.MainService.RemoveFromFavorites(entity?.Uid);
            }
            await PopModalAsync();
            Refresh(Page, TalrerenTab.Mindmap, new LoadStateEventArgs(new
            {
                uid = uid,
                refresh = true,
            }));
        }

        internal void OnModified()
        {
            if (!loaded)
            {
                return;
            }
            RaisePropertyChanged("Modified");
            // Changes to the displayed collection are marshalled to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Additions are collected and inserted after the loop, which removes cells first
                // and avoids changing the list while deciding.
                var cellsToAdd = new System.Collections.Generic.List<FormCellViewModel>();

                // Gestion des cellules conditionnelles
                foreach (var cell in editionItems.Where(x => x.ParentCell != null))
                {
                    // A supprimer
                    if (!cell.IsEnabled && EditionItems.Contains(cell))
                    {
                        EditionItems.Remove(cell);
                    }
                    // A ajouter
                    else if (cell.IsEnabled && !cell.Hidden && !EditionItems.Contains(cell))
                    {
                        cellsToAdd.Add(cell);
                    }
                }
                // A ajouter à la fin, triés (pour éviter l'effet domino)
                foreach (var cell in cellsToAdd)
                {
                    var cells = EditionItems.ToList();
                    cells.Add(cell);

                    // The position comes from sorting the displayed cells plus the new one by
                    // Index. Example: displayed Indexes 0, 1 and 4 with a new cell at 3 sort to 0,
                    // 1, 3, 4, so it is inserted at position 2.
                    int index = cells.OrderBy(x => x.Index).ToList().IndexOf(cell);
                    EditionItems.Insert(index, cell);
                }
            });
        }

        /// <summary>
        /// A new command is created on each read; taps are ignored while the loader is visible.
        /// </summary>
        public ICommand ValidateCommand => new Command(async () =>
        {
        if (LoaderVisibility)
            return;

            await SaveAsync();
        });

        /// <summary>
        /// Unmodified forms just close. A form with no pending item asks whether to save a draft, a
        /// pending draft is saved again as a draft, and any other pending item needs confirmation
        /// before the page closes.
        /// </summary>
        public ICommand DiscardCommand => new Command(async () =>
        {
            if (LoaderVisibility)
                return;

            // Nothing to discard
            if (!Modified)
            {
                await PopModalAsync();
                return;
            }

            // Ask user for draft selection
            if (pendingItem == null)
            {
                var choice = await DisplayActionSheet(AppResources.PromptUserForDraft, AppResources.Close, null, AppResources.SaveAsDraft, AppResources.QuitWithoutSavingDraft);

                // A null choice is treated like Close, so the page stays open.
                if (choice == AppResources.Close || choice is null)
                {
                    return;
                }

                if (choice == AppResources.SaveAsDraft)
                {
                    await SaveAsync(true);
                }
            }

            // Save
            else if (pendingItem.IsDraft)
            {
                await SaveAsync(true);
            }
            // Ask confirmation
            else if (!await DisplayAlert(AppResources.Warning, AppResources.ConfirmDiscard, AppResources.Yes, AppResources.No))
            {
                return;
            }
            await PopModalAsync();
        });
    }
}
