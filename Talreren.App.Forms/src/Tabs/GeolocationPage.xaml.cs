/*
 * Hosts a Google map, picks one of two map controls by platform, and wires the page's click
 * handlers to it. When a cluster is clicked, either through native clustering (everywhere but UWP)
 * or through a pin bound to a ClusterViewModel, the page opens an entity list loaded with the Uids
 * of the grouped records. Clicking an entity's info window runs its show command. When the view
 * model requests the current zone, the page fills it from the camera and the visible region. The
 * locate button recenters the active map after the view model updates its location.
 */
using System;
using System.Linq;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.CustomViews;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeolocationPage : TabPageBase
    {
        private readonly Map mySwitchMap;

        public GeolocationPage()
            : base(typeof(GeolocationPageViewModel))
        {
            InitializeComponent();

            Title = AppResources.GeolocationButtonText;

            // All handlers use mySwitchMap, so only code that calls members specific to one
            // control has to branch on the platform.
            mySwitchMap =
                Device.RuntimePlatform == Device.UWP ?
                    myUwpMap as Map :
                    myMap as Map;

            mySwitchMap.MapClicked += MyMap_MapClicked;
            mySwitchMap.PinClicked += MyMap_PinClicked;
            mySwitchMap.InfoWindowClicked += MyMap_InfoWindowClicked;

            // ClusterClicked is subscribed only on myMap, so the UWP map gets no cluster-click
            // handler.
            if (Device.RuntimePlatform != Device.UWP)
                myMap.ClusterClicked += MapOnClusterClicked;

            // GetZone writes its results into the event args object in place and returns nothing.
            GeolocationViewModel.RequestCurrentZone += (s, e) => GetZone(e);
        }

        private async void MapOnClusterClicked(object sender, ClusterClickedEventArgs e)
        {
            var entityListPage = new EntityListPage();

            // The list shows the cluster's records of the last map search, by their Uids.
            entityListPage.ViewModel.LoadState(new LoadStateEventArgs(new
            {
                source = "geo",
                uids = e.Pins.Select(p => p.BindingContext).Cast<EntityViewModel>().Select(i => i.Model.Uid).ToArray(),
            }));

            await Navigation.PushAsync(entityListPage);
        }

        private GeolocationPageViewModel GeolocationViewModel => (GeolocationPageViewModel)ViewModel;

        public void GetZone(GeoZoneEventArgs zone)
        {
            // Until the map has a visible region, the args are left unchanged.
            if (mySwitchMap.Region == null) return;

            zone.Lat = mySwitchMap.CameraPosition.Target.Latitude;
            zone.Lon = mySwitchMap.CameraPosition.Target.Longitude;
            // Spans are absolute differences of region corners. For example, a far-left latitude
            // of 52.4 and a near-left latitude of 52.3 give a LatSpan of 0.1. The longitude span
            // uses the two far corners.
            zone.LatSpan = Math.Abs(mySwitchMap.Region.FarLeft.Latitude - mySwitchMap.Region.NearLeft.Latitude);
            zone.LonSpan = Math.Abs(mySwitchMap.Region.FarLeft.Longitude - mySwitchMap.Region.FarRight.Longitude);
        }

        void MyMap_MapClicked(object sender, MapClickedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.UWP)
                foreach (var pin in mySwitchMap.Pins)
                    DependencyService.Get<IInfoWindowDisabler>().HideTheFuckingInfoWindow(pin.NativeObject);
        }

        void MyMap_InfoWindowClicked(object sender, InfoWindowClickedEventArgs e)
        {
            if (e.Pin.BindingContext is EntityViewModel vm)
                vm.ShowCommand.Execute(null);
        }

        void MyMap_PinClicked(object sender, PinClickedEventArgs e)
        {
            if (e.Pin.BindingContext is ClusterViewModel cvm)
            {
                // A clicked cluster pin has its label cleared on Android and iOS, while on UWP its
                // native info window is hidden through the dependency service.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        e.Pin.Label = null;
                        break;
                    case Device.iOS:
                        e.Pin.Label = null;
                        break;
                    case Device.UWP:
                        DependencyService.Get<IInfoWindowDisabler>().HideTheFuckingInfoWindow(e.Pin.NativeObject);
                        break;
                }

                var entityListPage = new EntityListPage();

                entityListPage.ViewModel.LoadState(new LoadStateEventArgs(new
                {
                    source = "geo",
                    uids = cvm.Items.Cast<EntityViewModel>().Select(i => i.Model.Uid).ToArray(),
                }));

                // PushAsync is not awaited here, so the handler returns before navigation
                // finishes.
                Navigation.PushAsync(entityListPage);
            }
            else if (e.Pin.BindingContext is EntityViewModel)
            {
                // On UWP, clicking an entity pin hides the info window of every other pin.
                if (Device.RuntimePlatform == Device.UWP)
                    foreach (var item in mySwitchMap.Pins.Where(x => x != e.Pin))
                        DependencyService.Get<IInfoWindowDisabler>().HideTheFuckingInfoWindow(item.NativeObject);
            }
        }

        async void Button_Clicked(object sender, System.EventArgs e)
        {
            // The location is set first, so CenterRequest holds the new center before the chosen
            // map is told to move.
            await GeolocationViewModel.SetLocationAsync(false);

            if (Device.RuntimePlatform == Device.UWP)
                myUwpMap.OnCenterRequestChanged(GeolocationViewModel.CenterRequest);
            else myMap.OnCenterRequestChanged(GeolocationViewModel.CenterRequest);
        }
    }
}
