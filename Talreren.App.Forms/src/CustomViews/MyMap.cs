/*
 * Extends the clustered Google map so that setting CenterRequest moves its camera, and so that the
 * reached position is published through Center, a one-way-to-source property for the bound view
 * model. When a last location is stored, the map starts there at zoom 13. A moving flag allows one
 * camera animation at a time; requests that arrive during it are dropped, not queued.
 */
using System;
using System.Threading.Tasks;
using Talreren.App.Core;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Forms.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Clustering;

namespace Talreren.App.Forms.CustomViews
{
    public class MyMap : ClusteredMap
    {
        public delegate void OnRegionChangedDelegate();
        public delegate void MapTappedDelegate();

        public OnRegionChangedDelegate OnRegionChanged { get; set; }
        public MapTappedDelegate MapTapped { get; set; }

        public static readonly BindableProperty CenterProperty =
            BindableProperty.Create(nameof(Center), typeof(Position?), typeof(MyMap), null, BindingMode.OneWayToSource);

        public static readonly BindableProperty CenterRequestProperty =
            BindableProperty.Create(nameof(CenterRequest), typeof(Position?), typeof(MyMap), null, BindingMode.TwoWay, null, OnCenterRequestChanged);

        bool moving;

        public MyMap()
        {
            // Both stored coordinates must be non-zero; otherwise the map keeps its default
            // initial camera.
            if (LocalSettings.LastKnownLatitude != 0 && LocalSettings.LastKnownLongitude != 0)
            {
                this.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(
                    new Position(LocalSettings.LastKnownLatitude, LocalSettings.LastKnownLongitude), 13);
            }
        }

        /// <summary>
        /// Rounded, so a camera zoom of 12.6 counts as 13 and no zoom-in happens, while 12.4 counts
        /// as 12.
        /// </summary>
        public int ZoomLevel => (int)Math.Round(CameraPosition.Zoom);

        public Position? Center
        {
            get => (Position?)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        public Position? CenterRequest
        {
            get => (Position?)GetValue(CenterRequestProperty);
            set => SetValue(CenterRequestProperty, value);
        }

        private static void OnCenterRequestChanged(BindableObject d, object oldValue, object newValue)
        {
            if (d is MyMap map)
            {
                map.OnCenterRequestChanged((Position?)newValue);
            }
        }

        /// <summary>
        /// Called from the property-change callback. Because it is async void, it returns to that
        /// callback at its first await and cannot be awaited.
        /// </summary>
        public async void OnCenterRequestChanged(Position? center)
        {

            if (!center.HasValue || moving)
            {
                return;
            }

            moving = true;

            // Polls every 50 ms until Region is set before moving the camera.
            while (Region == null)
            {
                await Task.Delay(50);
            }

            // Zooms in to 13 only when the map is below that level. At 13 or closer, the current
            // zoom is kept and only the position animates.
            if (ZoomLevel < 13)
            {
                await AnimateCamera(CameraUpdateFactory.NewPositionZoom(center.Value, 13), TimeSpan.FromSeconds(1));
            }
            else
            {
                await AnimateCamera(CameraUpdateFactory.NewPosition(center.Value), TimeSpan.FromSeconds(1));
            }
            // Cleared before the check below, so a request made from this point on can start a new
            // move.
            moving = false;


            // Publishes Center only if CenterRequest has not moved on by more than about 0.0001
            // degrees during the animation; otherwise this target is stale. A CenterRequest cleared
            // meanwhile publishes nothing.
            if (!CenterRequest.HasValue)
            {
                return;
            }
            double threshold = 0.0001;
            var distanceLat = Math.Abs(CenterRequest.Value.Latitude - center.Value.Latitude);
            var distanceLon = Math.Abs(CenterRequest.Value.Longitude - center.Value.Longitude);

            if (distanceLat < threshold && distanceLon < threshold)
            {
                Center = center;
            }
        }
    }
}
