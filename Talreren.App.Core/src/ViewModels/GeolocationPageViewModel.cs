using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Talreren.App.Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// The map tab: the records located in the visible area, filtered by type (the geo splits of
    /// the structure), the user's position, and the list of what the map shows.
    /// </summary>
    public class GeolocationPageViewModel : TabPageViewModelBase
    {
        List<SEntity> splits = new List<SEntity>();
        List<EntityViewModel> all = new List<EntityViewModel>();
        int filterIndex;
        bool myLocationEnabled;
        Position? centerRequest;
        Position? center;
        bool searchWhenCentered;

        /// <summary>
        /// Asks the page to fill in the visible area of the map. It is left empty while the map
        /// has no visible area yet.
        /// </summary>
        public event EventHandler<GeoZoneEventArgs> RequestCurrentZone;

        public GeolocationPageViewModel()
        {
            RefreshCommand = new Command(async () => await SearchAsync());
            ShowListCommand = new Command(async () => await PushAsync<EntityListPageViewModel>(new LoadStateEventArgs(new
            {
                source = "geo",
                uids = Entities.Select(x => x.Model.Uid).ToArray()
            })));
        }

        /// <summary>
        /// The records the map shows: those of the last search that have a position and match
        /// the filter.
        /// </summary>
        public ObservableRangeCollection<EntityViewModel> Entities { get; } = new ObservableRangeCollection<EntityViewModel>();

        public bool HasData => Entities.Count > 0;

        /// <summary>
        /// "All results", then each located type by its plural name.
        /// </summary>
        public List<string> Filters { get; private set; }

        public int FilterIndex
        {
            get => filterIndex;
            set
            {
                filterIndex = value;
                RaisePropertyChanged();
                ApplyFilter();
            }
        }

        /// <summary>
        /// Where the map is asked to move.
        /// </summary>
        public Position? CenterRequest
        {
            get => centerRequest;
            set
            {
                centerRequest = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set by the map once it has reached CenterRequest; a search asked for at that place
        /// runs then.
        /// </summary>
        public Position? Center
        {
            get => center;
            set
            {
                center = value;
                if (searchWhenCentered && value != null)
                {
                    searchWhenCentered = false;
                    _ = SearchAsync();
                }
            }
        }

        public bool MyLocationEnabled
        {
            get => myLocationEnabled;
            set
            {
                myLocationEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Searches the visible area of the map.
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Opens the records the map shows as a list.
        /// </summary>
        public ICommand ShowListCommand { get; }

        protected override async Task OnCreate()
        {
            splits = metadata?.Splits ?? new List<SEntity>();
            Filters = new[] { AppResources.AllResults }.Concat(splits.Select(s => string.IsNullOrEmpty(s.Plural) ? s.Title : s.Plural)).ToList();
            RaisePropertyChanged(nameof(Filters));

            // The first display shows the records around the user.
            await SetLocationAsync(true);
        }

        /// <summary>
        /// Asks for the location permission and moves the map to the user's position; with
        /// search, the area is then searched. Without a position, the map stays where it is.
        /// </summary>
        public async Task SetLocationAsync(bool search)
        {
            MyLocationEnabled = await GeoService.RequestPermissionAsync() == PermissionStatus.Granted;
            var position = MyLocationEnabled ? await GeoService.GetCurrentPosition() : null;

            // The map moves, and reports Center, only when CenterRequest changes.
            if (position == null || Equals(position, CenterRequest))
            {
                if (search)
                {
                    await SearchAsync();
                }
                return;
            }

            searchWhenCentered = search;
            CenterRequest = position;
        }

        async Task SearchAsync()
        {
            if (LoaderVisibility)
            {
                return;
            }

            var zone = new GeoZoneEventArgs();
            RequestCurrentZone?.Invoke(this, zone);
            if (zone.LatSpan == 0 && zone.LonSpan == 0)
            {
                return;
            }

            // MainService keeps the result as LastGeoSearchResult, which the list page reads.
            var result = await LoadingAndDisplayPopupIfErrorAsync(AllServices.MainService.GeoSearchAsync(zone.Lat, zone.Lon, zone.LatSpan, zone.LonSpan), () => LoaderVisibility);
            if (!result.HasResult)
            {
                return;
            }

            var data = result.Result;
            all = data.Entities.Where(e => e.Geolocation != null).Select(e => EntityViewModel.CreateRootLess(e, metadata, data)).ToList();
            all.ForEach(x => x.Page = Page);
            ApplyFilter();
        }

        void ApplyFilter()
        {
            var split = filterIndex > 0 && filterIndex <= splits.Count ? splits[filterIndex - 1] : null;
            Entities.ReplaceRange(split == null ? all : all.Where(x => x.Model.MetaEntityId == split.EntityId && x.Model.SplitId == split.GroupId));
            RaisePropertyChanged(nameof(HasData));
        }
    }
}
