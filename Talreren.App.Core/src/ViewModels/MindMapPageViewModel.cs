/*
 * Drives a tab page that shows a mind map as a graph of nodes. LoadState reads the navigation
 * arguments and decides whether the current graph must be cleared. LoadAsync then fetches the map
 * for Uid, or for a browse-to uid, builds a root GraphItemViewModel and fills Nodes from it. A
 * result served from disk starts a forced background fetch, which reloads the page when the
 * server's etag differs. Cache changes update a pending-edits count and layout changes rerun the
 * load; commands refresh, copy the warning, or buy or open the root entity's PDF.
 */
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Caching;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels.AdFolder;
using Talreren.App.Core.WsModel;
using Plugin.Clipboard;
using Plugin.DeviceInfo;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    public class MindMapPageViewModel : TabPageViewModelBase
    {
        /// <summary>
        /// Set from the "refresh" argument and used only once: LoadAsync folds it into forceRefresh
        /// and then clears it.
        /// </summary>
        private bool obsolete = false;
        private string browseToUid;
        /// <summary>
        /// Has no effect on its own; EnableAutoBrowse also needs a non-blank browseToUid.
        /// </summary>
        private bool _EnableAutoBrowse = false;
        private string uid;

        private int _PendingUpdates;        

        /// <summary>
        /// Etag of the last loaded result, reset to null at the start of each load and compared by
        /// CheckIfMindMapNeedsUpdate.
        /// </summary>
        private string etag;

        public ObservableRangeCollection<GraphItemViewModel> Nodes { get; private set; } = new ObservableRangeCollection<GraphItemViewModel>();
        public GraphItemViewModel rootNode;

        /// <summary>
        /// Keeps RefreshCommand from starting a second load while one is running.
        /// </summary>
        private bool isBusy = false;

        public MindMapPageViewModel()
        {
            // These handlers keep the pending-edits badge in step with the cache and reload the
            // graph whenever the layout changes.
            CacheDataService.ItemsChanged += CacheDataService_ItemsChanged;
            AllServices.MainService.LayoutChanged += MainService_LayoutChanged;
        }

        private async void MainService_LayoutChanged(object sender, EventArgs e)
        {
            await OnCreate();
        }

        private void CacheDataService_ItemsChanged(object sender, EventArgs e)
        {
            RefreshPendingEdits();
        }

        private async void RefreshPendingEdits()
        {
            var items = await CacheDataService.GetPendingEdits();
            // Assigned through the property, which raises notifications only when the count
            // actually changes.
            PendingUpdates = items.Count();
        }

        public string Uid
        {
            // Falls back to the saved last uid, so the page reopens the last map. Setting it also
            // writes the value to LocalSettings, null included.
            get { return uid ?? LocalSettings.LastUid; }
            set
            {
                uid = value;
                LocalSettings.LastUid = value;
            }
        }
        private bool EnableAutoBrowse => !string.IsNullOrWhiteSpace(browseToUid) && _EnableAutoBrowse;

        public bool NoData => Uid == null;

        public int PendingUpdates
        {
            get => _PendingUpdates;
            set
            {
                if (_PendingUpdates != value)
                {
                    _PendingUpdates = value;
                    this.RaisePropertyChanged(nameof(PendingUpdates));
                    this.RaisePropertyChanged(nameof(ShowPendingUpdates));
                }
            }
        }

        public bool ShowPendingUpdates => PendingUpdates > 0;
        public string Warning { get; set; }
        public bool HasWarning => !String.IsNullOrWhiteSpace(Warning);
        /// <summary>
        /// True only for product ids "CRS" or "BLN" when the root entity has a document. For
        /// example, "CRS" with a document gives true, while any other id gives false.
        /// </summary>
        public bool HasPdf => !(TalrerenInfo.ProductId != "CRS" && TalrerenInfo.ProductId != "BLN") && Model?.RootNode?.Entity?.Document != null;
        public bool IsPdfDisabled => HasPdf && Model.RootNode.Entity.Document.IsDisabled;
        public override void LoadState(LoadStateEventArgs args)
        {
            base.LoadState(args);


            // With no "uid" argument, the saved last uid is used.
            var requestedUid = args.GetValueOrDefault<string>("uid") ?? LocalSettings.LastUid;
            obsolete = args.GetValueAsNullable<bool>("refresh") == true;
            browseToUid = args.GetValueOrDefault<string>("browseToUid");
            _EnableAutoBrowse = args.GetValueAsNullable<bool>("autoBrowse") == true;

            // Keeps the current graph when the same map is requested again with no refresh and no
            // auto-browse.
            if (Uid == requestedUid && !obsolete && !EnableAutoBrowse)
                return;

            Warning = null;
            this.RaisePropertyChanged(() => HasWarning);

            Uid = requestedUid;
            this.RaisePropertyChanged(() => NoData);
            // An empty Nodes makes OnTabResumed run OnCreate, which performs the actual load.
            Nodes.Clear();
            CenterRequest = new Point(0, 0);
            RaisePropertyChanged(nameof(HasNodes));
            RaisePropertyChanged(nameof(CenterRequest));
        }

        protected override async Task OnCreate()
        {
            await LoadAsync(false);
            RefreshPendingEdits();
        }

        protected override async Task OnTabResumed()
        {
            RefreshPendingEdits();
            // Reloads only when the graph is empty, which happens after LoadState cleared it or
            // after a failed load.
            if (Nodes.Count == 0)
            {
                await OnCreate();
            }            
		}

        public Point CenterRequest { get; set; }

        public bool HasNodes => Nodes.Any();

        public DataContainer Model { get; private set;   }

        private async Task LoadAsync(bool forceRefresh)
        {
            if (Uid == null)
                return;
            // The uid may have come from the saved last uid, which LoadState does not announce.
            RaisePropertyChanged(nameof(NoData));

            LoaderVisibility = true;
            forceRefresh |= obsolete;
            obsolete = false;

            // Clearing Model makes HasPdf false while the load runs.
            Model = null;

            this.RaisePropertyChanged(() => HasPdf);
            this.RaisePropertyChanged(() => IsPdfDisabled);

            etag = null;

            TalrerenResult<DataContainer> result;
            // Auto-browse tries the target map first, without forcing, and switches Uid only when
            // that map is found.
            if (EnableAutoBrowse && !forceRefresh)
            {
                result = await AllServices.MainService.GetMindmapAsync(browseToUid, forceRefresh);
                if (result.HasResult)
                    Uid = browseToUid;
            }
            else
                result = await AllServices.MainService.GetMindmapAsync(Uid, forceRefresh);

            if (result.ServerError?.Errors.FirstOrDefault() != null)
            {
                Warning = result.ServerError.Errors.First().Value;
                AllServices.Toast.ShortAlert(Warning);
                this.RaisePropertyChanged(() => HasWarning);
            }

            // A failed forced fetch is retried for Uid without forcing.
            if (!result.HasResult && forceRefresh)
            {
                forceRefresh = false;

                result = await AllServices.MainService.GetMindmapAsync(Uid, forceRefresh);
            }

            // As a last resort, auto-browse tries the target map. Traced with forceRefresh true:
            // Uid forced fails, then Uid unforced fails, then browseToUid unforced is tried.
            if (!result.HasResult && EnableAutoBrowse)
            {
                result = await AllServices.MainService.GetMindmapAsync(browseToUid, forceRefresh);
                if (result.HasResult)
                    Uid = browseToUid;
            }

            if (result.HasResult)
            {

                Model = result.Result;
                etag = result.Etag;
				rootNode = new GraphItemViewModel(Page, Model.RootNode.GraphNode, metadata, Uid);

				if (Model != null )
				{
                    CenterRequest = rootNode.Point;
                    RaisePropertyChanged(nameof(CenterRequest));
					Nodes.ReplaceRange(rootNode.GetNodes());

					RaisePropertyChanged(nameof(HasNodes));

					// The loader stays visible for half a second after the nodes are set.
					await Task.Delay(500);
                    LoaderVisibility = false;

                    if (result.Source == SourceResult.Disk)
                        CheckIfMindMapNeedsUpdate();
                }
            }
            else
                await DisplayPopupIfErrorAsync(result);

            LoaderVisibility = false;

            if (result.HasResult && Model != null && EnableAutoBrowse)
            {
                var node = Model.GetBrowseToNode(browseToUid);
                // Auto-browse is cleared before navigating, so a later load does not open the
                // entity page again.
                _EnableAutoBrowse = false;
                browseToUid = null;

                if (node != null)
                    await PushAsync<EntityPageViewModel>(new LoadStateEventArgs(new { rootUid = Uid, nIdx = node.Index }));
            }

            this.RaisePropertyChanged(() => HasPdf);
            this.RaisePropertyChanged(() => IsPdfDisabled);
        }

        public async void CheckIfMindMapNeedsUpdate()
        {
            // Uid and etag are captured before the await so that the comparison below uses the
            // values for the map that was shown.
            var uid = Uid;
            var etag = this.etag;

            var result = await AllServices.MainService.GetMindmapAsync(Uid, true);

            if (result.ServerError?.Errors.FirstOrDefault() != null)
            {
                Warning = result.ServerError.Errors.First().Value;
                AllServices.Toast.ShortAlert(Warning);
                this.RaisePropertyChanged(() => HasWarning);
            }

            // Reloads only when the fetch succeeded, the etag changed and the user is still on the
            // same map. An answer for a map the user has left is dropped.
            if (result.IsSuccess && result.Etag != etag && Uid == uid)
            {
                AllServices.Toast.ShortAlert(AppResources.MindmapUpdated);
                await PopToRootAsync();
                await OnCreate();
            }
        }

        /// <summary>
        /// A new Command is created on each read, so the busy flag lives on the view model rather
        /// than on the command.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            // Without a connection, the alert is shown and no load starts.
            if (!CustomDeviceInfo.IsConnected)
            {
                await DisplayAlert(AppResources.Error_network_title, AppResources.Error_network_no_internet_message, AppResources.Close);
                return;
            }

            if (!isBusy)
            {
                isBusy = true;
                await LoadAsync(true);
                isBusy = false;
            }
        });
        public ICommand ShowWarningCommand => new Command(async () =>
        {
            // When the dialog answers true, the warning text is copied to the clipboard.
            if (await DisplayAlert(string.Empty, Warning, AppResources.Copy, AppResources.Close))
            {
                CrossClipboard.Current.SetText(Warning);
                AllServices.Toast.ShortAlert(AppResources.CopiedToClipboard);
            }
        });

        //Commands
        public ICommand ShowPdfCommand => new Command(async () =>
        {
            // A disabled document is offered for purchase. On success the Mindmap tab is refreshed
            // with refresh = true, which forces a new fetch through obsolete.
            if (Model.RootNode.Entity.Document.IsDisabled)
            {
                var result = await Purchase(Model.RootNode.Entity.Uid);

                if (result.IsSuccess)
                    Refresh(Page, TalrerenTab.Mindmap, new LoadStateEventArgs(new { uid = Model.RootNode.Entity.Uid, refresh = true }));
            }
            else
            {
                bool permissionGranted;

                // Read and then write storage permission are each checked and requested if needed.
                // A denial of either shows an alert and stops before the download.
                permissionGranted = await Permissions.CheckStatusAsync<Permissions.StorageRead>() == PermissionStatus.Granted;

                if (!permissionGranted)
                    permissionGranted = await Permissions.RequestAsync<Permissions.StorageRead>() == PermissionStatus.Granted;

                if (!permissionGranted)
                {
                    await DisplayAlert(AppResources.Warning, AppResources.NoStoragePermission, AppResources.Close);
                    return;
                }

                permissionGranted = await Permissions.CheckStatusAsync<Permissions.StorageWrite>() == PermissionStatus.Granted;

                if (!permissionGranted)
                    permissionGranted = await Permissions.RequestAsync<Permissions.StorageWrite>() == PermissionStatus.Granted;

                if (!permissionGranted)
                {
                    await DisplayAlert(AppResources.Warning, AppResources.NoStoragePermission, AppResources.Close);
                    return;
                }

                // Downloads and shows the root entity's document, with the loader shown and any
                // error shown as a popup.
                await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.DownloadDocumentAndShowAsync(Model.RootNode.Entity), () => LoaderVisibility);
            }
        });
    }
}
