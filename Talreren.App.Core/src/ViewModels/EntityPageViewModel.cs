/*
 * Shows one node of a mindmap as a grouped list and offers the actions that belong to it.
 * LoadState stores the root uid and node index and subscribes to layout changes. OnCreate then
 * fetches the mindmap, picks the logic node, builds the entity view model and the forms for its
 * meta entity, and InitGroups fills GroupedFields. Each LayoutChanged reloads metadata and reruns
 * OnCreate, so every group is rebuilt from scratch. The commands open forms, download the entity's
 * document or a rendered template, or navigate to other pages, all keyed by rootUid and the node
 * index.
 */
using Talreren.App.Core.Constants;
using Talreren.App.Core.Interface;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Talreren.App.Core.Utils;
using Talreren.App.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Talreren.App.Core.ViewModels
{
    public class EntityPageViewModel : TalrerenPageViewModelBase
    {
        private string rootUid;
        private int nodeIndex;
        private LogicNode gNode;
        private DataContainer data;
        public IEnumerable<MetaForm> Forms { get; private set; }
        public bool CanEdit => Forms?.Any() == true;
        public IEnumerable<MetaForm> EditionForms => Forms?.Where(x => x.IsEdition()) ?? Enumerable.Empty<MetaForm>();
        public IEnumerable<MetaForm> DeletionForms => Forms?.Where(x => x.IsDeletion()) ?? Enumerable.Empty<MetaForm>();
        public IEnumerable<MetaForm> CreationForms => Forms?.Where(x => x.IsCreation()) ?? Enumerable.Empty<MetaForm>();
        /// <summary>
        /// Null until OnCreate has built Entity; otherwise it keeps only the templates whose
        /// EntityId matches the shown entity's meta entity id.
        /// </summary>
        private IEnumerable<PdfEntity> PdfEntities => Entity != null ? metadata?.PdfEntities.Where(x => x.EntityId == Entity.Model.MetaEntityId) : null;
        public bool DisplayPdf => PdfEntities?.Any() == true;
        public EntityViewModel Entity { get; private set; }
        public ObservableRangeCollection<Grouping<string, object>> GroupedFields { get; private set; } = new ObservableRangeCollection<Grouping<string, object>>();
        /// <summary>
        /// Flattens all groups into one list of rows; it is rebuilt on each read, so the view only
        /// sees new groups after its change notification is raised.
        /// </summary>
        public List<object> SfGroupedFields => GroupedFields.SelectMany(x => x).ToList();
        public bool HasMindmap => Entity?.HasMindmap ?? false;
        public string Title => Entity?.EntityTypeName;
        public bool HasGroupNodeLinks => gNode?.GroupNodes.Any() == true;
        /// <summary>
        /// Group nodes with errors are skipped, and new link view models are created on every read.
        /// </summary>
        public IEnumerable<GroupNodeLinkViewModel> GroupNodeLinks
            => gNode?.GroupNodes.Where(x => !x.HasError).Select(gn => new GroupNodeLinkViewModel(Page, gn, metadata, data, rootUid));
        public override void LoadState(LoadStateEventArgs args)
        {
            // Both keys are required and LoadState throws if either is absent, so nothing is
            // subscribed for a page opened without them.
            string rootUid = args.GetValueOrDefault<string>("rootUid");
            int? nIdx = args.GetValueAsNullable<int>("nIdx");
            if (rootUid == null || nIdx == null)
            {
                throw new Exception("rootUid == null || nIdx == null");
            }
            this.rootUid = rootUid;
            nodeIndex = nIdx.Value;
            // The handler removes this subscription itself once the page no longer has a parent.
            AllServices.MainService.LayoutChanged += MainService_LayoutChanged;
        }

        /// <summary>
        /// Metadata is reloaded before OnCreate because OnCreate reads it to build the entity view
        /// model and the forms. A page taken off its stack stops listening instead.
        /// </summary>
        private async void MainService_LayoutChanged(object sender, EventArgs e)
        {
            if (((Xamarin.Forms.Page)Page).Parent == null)
            {
                AllServices.MainService.LayoutChanged -= MainService_LayoutChanged;
                return;
            }
            await InitMetadata();
            await OnCreate();
        }

        protected override async Task OnCreate()
        {
            // On failure the helper shows the error and the method returns early, leaving data,
            // gNode and Entity as they were.
            var dataResult = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.GetMindmapAsync(rootUid));
            if (!dataResult.IsSuccess) { return; }
            data = dataResult.Result;
            gNode = data.GetLogicNode(nodeIndex);
            Entity = new EntityViewModel(gNode.Entity, metadata, data, gNode, rootUid, this)
            {
                Page = Page
            };
            // Materialised with ToArray because CanEdit and the three form filters enumerate Forms
            // again on each read.
            Forms = metadata.GetMetaFormsForMetaEntity(gNode.MetaEntityId, gNode.Entity.SplitId).ToArray();
            // InitGroups runs after the general refresh, and SfGroupedFields is raised once more
            // because it is derived from the groups filled only then.
            RaiseAllPropertyChanged();
            InitGroups();
            RaisePropertyChanged(() => SfGroupedFields);
        }
        protected override async Task OnResume()
        {

        }
        /// <summary>
        /// Builds the groups in a fixed order: the favourite header, the optional download row, the
        /// first item of All followed by the labels, the fields, the integrated group nodes, the
        /// "Go to ..." links, and a final empty group. It clears the collection first so a rerun
        /// after a layout change does not duplicate rows.
        /// </summary>
        public void InitGroups()
        {
            GroupedFields.Clear();
            if (Entity.All.Any())
            {
                // The first item of All takes the entity's icon and colour before it is placed in
                // the label group.
                Entity.All.First().Icon = Entity.Icon;
                Entity.All.First().Color = Entity.Color;
            }
            GroupedFields.Add(new Grouping<string, object>("", new FavoriteViewModel[] { new FavoriteViewModel(Entity) }));
            if (Entity.HasDl)
            {
                GroupedFields.Add(new Grouping<string, object>("", new DlViewModel[] { new DlViewModel(Entity.Model.Document) }));
            }
            // Take(1) puts at most one item of All ahead of the labels; with an empty All this
            // group holds only the labels.
            GroupedFields.Add(new Grouping<string, object>("", Entity.All.Take(1).Concat(Entity.Labels)));
            GroupedFields.Add(new Grouping<string, object>("", Entity.Fields));
            // Each integrated group node becomes either one grid row backed by an
            // EntityListPageViewModel or its entities shown inline; a non-grid node with no
            // entities adds no group.
            foreach (var integratedGroupNode in gNode?.GroupNodes.Where(x => x.IsIntegrated))
            {
                var integratedEntities = integratedGroupNode.DirectAndIndirectEntityNodes.Select(n => new EntityViewModel(n.Entity, metadata, data, n, rootUid, this)).ToArray();
                var listViewModel = new EntityListPageViewModel()
                {
                    metadata = this.metadata,
                    meta_entity = metadata.GetMetaEntityById(integratedGroupNode.MetaEntityId),
                    gNode = integratedGroupNode,
                    data = data,
                    Page = Page,
                    rootUid = rootUid
                };
                if (listViewModel.DisplayGrid)
                {
                    // Row ids are 1-based: three entities get RowId 1, 2 and 3.
                    listViewModel.GridItems.ReplaceRange(integratedEntities.Select((x, i) => new DynamicModel(x) { RowId = i + 1 }));
                    GroupedFields.Add(new Grouping<string, object>("", new[] { listViewModel }));
                }
                else if (integratedEntities.Any())
                {
                    GroupedFields.Add(new Grouping<string, object>("", integratedEntities));
                }
            }
            // Non-integrated, error-free group nodes become navigation links. The query is lazy,
            // so it runs at Any and again whenever the group is enumerated, creating new link view
            // models each time.
            var links = gNode?.GroupNodes.Where(x => !x.IsIntegrated && !x.HasError)
                .Select(gn => new GroupNodeLinkViewModel(Page, gn, metadata, data, rootUid));
            if (links.Any())
            {
                GroupedFields.Add(new Grouping<string, object>("Go to ...", links));
            }
            GroupedFields.Add(new Grouping<string, object>("", Enumerable.Empty<FieldViewModel>()));
            // Images are loaded only when an edition form has an item whose type is "capture",
            // compared case-insensitively.
            if (EditionForms.Any(x => x.Items.Any(c => c.Type.Equals("capture", StringComparison.OrdinalIgnoreCase))))
            {
                Entity.LoadImages();
            }
        }
        /// <summary>
        /// A disabled document triggers a purchase, and a successful purchase refreshes the mindmap
        /// tab with refresh set. Otherwise read and then write storage permission are each checked,
        /// requested once if needed, and any denial shows an alert and stops before the download.
        /// </summary>
        public ICommand DlCommand => new Command(async () =>
        {
            if (Entity.Model.Document.IsDisabled)
            {
                var result = await Purchase(rootUid);
                if (result.IsSuccess)
                {
                    Refresh(Page, TalrerenTab.Mindmap, new LoadStateEventArgs(new { uid = rootUid, refresh = true }));
                }
            }
            else
            {
                var readStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                if (readStatus != PermissionStatus.Granted)
                {
                    readStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
                }
                if (readStatus != PermissionStatus.Granted)
                {
                    await DisplayAlert(AppResources.Warning, AppResources.NoStoragePermission, AppResources.Close);
                    return;
                }
                var writeStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                if (writeStatus != PermissionStatus.Granted)
                {
                    writeStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }
                if (writeStatus != PermissionStatus.Granted)
                {
                    await DisplayAlert(AppResources.Warning, AppResources.NoStoragePermission, AppResources.Close);
                    return;
                }
                await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.DownloadDocumentAndShowAsync(Entity.Model), () => LoaderVisibility);
            }
        });

        /// <summary>
        /// Edit and delete pass takeFirst, so a single matching form opens directly; add always
        /// shows the choice sheet.
        /// </summary>
        public ICommand ShowEditCommand => new Command(async () =>
        {
            await DisplayForms(EditionForms.ToList(), true);
        });
        public ICommand ShowDeleteCommand => new Command(async () =>
        {
            await DisplayForms(DeletionForms.ToList(), true);
        });
        public ICommand ShowAddCommand => new Command(async () =>
        {
            await DisplayForms(CreationForms.ToList());
        });
        /// <summary>
        /// Lists the forms by label in an action sheet and maps the chosen label back to a form.
        /// Cancel or a dismissed sheet opens nothing.
        /// </summary>
        private async Task DisplayForms(List<MetaForm> forms, bool takeFirst = false)
        {
            if (takeFirst && forms.Count == 1)
            {
                OpenFormCommand.Execute(forms.First());
                return;
            }
            var result = await DisplayActionSheet(AppResources.Forms, AppResources.Cancel, null, forms.Select(l => l.Label).ToArray());
            if (result == null || result == AppResources.Cancel)
            {
                return;
            }
            // When labels repeat, the first form with that label is opened.
            MetaForm form = forms.FirstOrDefault(l => string.Equals(result, l.Label));
            OpenFormCommand.Execute(form);
        }
        /// <summary>
        /// Asks for storage permissions in the same way as DlCommand, then for a template and then
        /// for an output format. Cancelling at either sheet aborts, and the chosen format string is
        /// passed on unchanged.
        /// </summary>
        public ICommand ShowPdfCommand => new Command(async () =>
        {
            var readStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (readStatus != PermissionStatus.Granted)
            {
                readStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }
            if (readStatus != PermissionStatus.Granted)
            {
                await DisplayAlert(AppResources.Warning, AppResources.NoStoragePermission, AppResources.Close);
                return;
            }
            var writeStatus = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (writeStatus != PermissionStatus.Granted)
            {
                writeStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
            }
            if (writeStatus != PermissionStatus.Granted)
            {
                await DisplayAlert(AppResources.Warning, AppResources.NoStoragePermission, AppResources.Close);
                return;
            }
            var result = await DisplayActionSheet(AppResources.Templates, AppResources.Cancel, null, PdfEntities.Select(l => l.Label).ToArray());
            if (result == null || result == AppResources.Cancel)
            {
                return;
            }
            // As with the forms, the first template whose label matches is used.
            var template = PdfEntities.FirstOrDefault(l => string.Equals(result, l.Label))?.Template;


            var modeResult = await DisplayActionSheet(AppResources.OutputFormat, AppResources.Cancel, null, "pdf", "docx");
            if (modeResult == null || modeResult == AppResources.Cancel)
            {
                return;
            }

            await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.DownloadPdfAndShowAsync(template, Entity.Model.Uid, modeResult), () => LoaderVisibility);
        });
        public ICommand OpenFormCommand => new Command<MetaForm>((form) =>
        {
            // The modal push is not awaited; the form page receives the root uid, the node index
            // and the form's UniqueId.
            _ = PushModalAsync<FormPageViewModel>(new LoadStateEventArgs(new { rootUid, nIdx = nodeIndex, form = form.UniqueId }));
        });
        public ICommand LoadMindmapCommand => new Command(() =>
        {
            // Opens the mindmap identified by the entity's MapUid, not by rootUid.
            Refresh(Page, TalrerenTab.Mindmap, new LoadStateEventArgs(new { uid = gNode.Entity.MapUid }));
        });
        public ICommand ShowReorderCommand => new Command(() =>
        {
            _ = PushModalAsync<FieldReorderPageViewModel>(new LoadStateEventArgs(new { rootUid, nIdx = gNode.Index }));
        });
        public ICommand ShowColorPickerCommand => new Command(() =>
        {
            // splitId is null when the node has no entity.
            _ = PushAsync<ColorPickerPageViewModel>(new LoadStateEventArgs(new { metaEntityId = gNode.MetaEntityId, splitId = gNode.Entity?.SplitId }));
        });
        public EntityPageViewModel()
        {
        }
    }

}
