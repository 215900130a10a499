/*
 * A Google Maps view that feeds bound geo items into point-based clustering, opens at the last
 * stored location, and moves its camera when a centre is requested. ItemsSource changes pass
 * through OnItemsSourceChanged and SetItemsSource to the clustering object built in the
 * constructor. A CenterRequest change starts an async camera move guarded by the moving flag. When
 * the move finishes, Center is written back only if the request still matches.
 */
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.ViewModels;

using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Talreren.App.Forms.CustomViews
{
    public class UwpMap : Map
    {
        public delegate void OnRegionChangedDelegate();

        public delegate void MapTappedDelegate();

        public readonly static BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<IGeoItem>), typeof(UwpMap), new List<IGeoItem>(),  BindingMode.OneWay, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// OneWayToSource, so the map pushes Center out to the bound source; it is set only after a
        /// requested move completes.
        /// </summary>
        public readonly static BindableProperty CenterProperty = BindableProperty.Create(nameof(Center), typeof(Position?), typeof(UwpMap), null, BindingMode.OneWayToSource);

        public readonly static BindableProperty CenterRequestProperty = BindableProperty.Create(nameof(CenterRequest), typeof(Position?), typeof(UwpMap), null, BindingMode.TwoWay, propertyChanged: OnCenterRequestChanged);

        private readonly PointBasedClustering clustering;

        /// <summary>
        /// True while a requested camera move runs; requests that arrive meanwhile are dropped, not
        /// queued.
        /// </summary>
        private bool moving = false;

        public UwpMap()
        {
            clustering = new PointBasedClustering(this);

            // If either stored coordinate is exactly 0, no initial camera update is set and the
            // map keeps its default start.
            if (LocalSettings.LastKnownLatitude != 0 && LocalSettings.LastKnownLongitude != 0)
            {
                InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(LocalSettings.LastKnownLatitude, LocalSettings.LastKnownLongitude), 13);
            }
        }

        public OnRegionChangedDelegate OnRegionChanged { get; set; }

        public MapTappedDelegate MapTapped { get; set; }

        /// <summary>
        /// Math.Round defaults to round-half-to-even, so a zoom of 12.5 gives 12 and 13.5 gives 14.
        /// </summary>
        public int ZoomLevel => (int)System.Math.Round(CameraPosition.Zoom);

        public IEnumerable<IGeoItem> ItemsSource
        {
            get { return (IEnumerable<IGeoItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// ItemsSource property changed
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UwpMap view = bindable as UwpMap;
            if (view == null)
            {
                return;
            }

            view.SetItemsSource(oldValue, newValue);
        }
     
        private void SetItemsSource(object oldValue, object newValue)
        {
            // Reads the current property rather than the passed values; a null source becomes an
            // empty list so clustering always gets a collection.
            clustering.SetEntities(ItemsSource ?? new List<IGeoItem>());
        }

        public Position? Center
        {
            get { return (Position?)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        public Position? CenterRequest
        {
            get { return (Position?)GetValue(CenterRequestProperty); }
            set { SetValue(CenterRequestProperty, value); }
        }

        private static void OnCenterRequestChanged(BindableObject d, object oldValue, object newValue)
        {
            var map = d as UwpMap;
            map?.OnCenterRequestChanged((Position?)newValue);
        }

        public async void OnCenterRequestChanged(Position? center)
        {
            // A cleared request, or one arriving during a move, returns without touching the
            // camera.
            if (!center.HasValue || moving)
            {
                return;
            }
            moving = true;

            // Region stays null until the native map is ready; this polls every 50 ms with no
            // timeout.
            while (Region == null)
            {
                await Task.Delay(50);
            }

            // Zooms in to 13 only when zoomed out further, e.g. 10 becomes 13, while 15 stays 15
            // and only the position changes.
            if (ZoomLevel < 13)
            {
                await AnimateCamera(CameraUpdateFactory.NewPositionZoom(center.Value, 13), System.TimeSpan.FromSeconds(1));
            }
            else
            {
                await AnimateCamera(CameraUpdateFactory.NewPosition(center.Value), System.TimeSpan.FromSeconds(1));
            }

            // Cleared before the match check, so a request arriving from here on starts a new
            // move.
            moving = false;

            double threshold = 0.0001;

            // Reports the centre only if the bound request still matches the one just reached,
            // within 0.0001 degrees on each axis; a request changed or cleared during the move is
            // not echoed back as reached.
            if (CenterRequest.HasValue
                && System.Math.Abs(CenterRequest.Value.Latitude - center.Value.Latitude) < threshold
                && System.Math.Abs(CenterRequest.Value.Longitude - center.Value.Longitude) < threshold)
            {
                Center = center;
            }
        }
    }
}
