// Stand-in for Xamarin.Forms.GoogleMaps (not served): a map that keeps its pins, camera and visible region and raises its events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).CreatePinsFromItems());

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        private readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        private CameraUpdate initialCameraUpdate;

        public Map()
        {
            CameraPosition = new CameraPosition(new Position(0, 0), 2);
        }

        public event EventHandler<CameraIdledEventArgs> CameraIdled;

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// This stub only stores the flag. In the library it makes the platform map draw the
        /// device's own position.
        /// </summary>
        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public IList<Pin> Pins => pins;

        public CameraPosition CameraPosition { get; private set; }

        // The visible area; null until the map has been given a size.
        public MapRegion Region { get; private set; }

        // The camera the map opens at.
        public CameraUpdate InitialCameraUpdate
        {
            get => initialCameraUpdate;
            set
            {
                initialCameraUpdate = value;
                if (value != null)
                {
                    MoveTo(value);
                }
            }
        }

        /// <summary>
        /// The stub ignores the duration and jumps straight to the new camera. CameraIdled then
        /// fires before the method returns. In the library the native map animates over the
        /// duration and reports idle itself once the move is over.
        /// </summary>
        public Task AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null)
        {
            MoveTo(cameraUpdate);
            CameraIdled?.Invoke(this, new CameraIdledEventArgs(CameraPosition));
            return Task.CompletedTask;
        }

        // The platform reports taps on the map, on a pin and on a pin's info window through these.
        public void SendMapClicked(Position point)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(point));
        }

        public void SendPinClicked(Pin pin)
        {
            PinClicked?.Invoke(this, new PinClickedEventArgs(pin));
        }

        public void SendInfoWindowClicked(Pin pin)
        {
            InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateRegion();
        }

        private void MoveTo(CameraUpdate update)
        {
            CameraPosition = new CameraPosition(update.Position, update.Zoom ?? CameraPosition.Zoom);
            UpdateRegion();
        }

        // Web Mercator: at zoom z the world is 256 * 2^z units wide, one unit per device-independent pixel.
        private void UpdateRegion()
        {
            if (Width <= 0 || Height <= 0)
            {
                return;
            }
            var world = 256 * Math.Pow(2, CameraPosition.Zoom);
            var target = CameraPosition.Target;
            var lonSpan = Math.Min(360, Width / world * 360);
            var y = MercatorY(target.Latitude);
            var north = LatitudeAt(y - Height / world / 2);
            var south = LatitudeAt(y + Height / world / 2);
            var west = target.Longitude - lonSpan / 2;
            var east = target.Longitude + lonSpan / 2;
            Region = new MapRegion(new Position(south, west), new Position(south, east), new Position(north, west), new Position(north, east));
        }

        // The latitude's place down the world, from 0 at the top to 1 at the bottom.
        internal static double MercatorY(double latitude)
        {
            var sin = Math.Sin(latitude * Math.PI / 180);
            return 0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI);
        }

        private static double LatitudeAt(double y)
        {
            y = Math.Max(0, Math.Min(1, y));
            return Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y))) * 180 / Math.PI;
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnItemsCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnItemsCollectionChanged;
            }
            CreatePinsFromItems();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreatePinsFromItems();
        }

        // Each item becomes the pin its template makes, bound to the item.
        private void CreatePinsFromItems()
        {
            var template = ItemTemplate;
            if (template == null)
            {
                return;
            }
            pins.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (var item in ItemsSource)
            {
                var itemTemplate = template is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : template;
                var pin = (Pin)itemTemplate.CreateContent();
                pin.BindingContext = item;
                pins.Add(pin);
            }
        }
    }

    /// <summary>
    /// Here a camera has only a target and a zoom. The library's camera position also carries
    /// bearing and tilt.
    /// </summary>
    public class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }

        public double Zoom { get; }
    }

    public class CameraUpdate
    {
        internal CameraUpdate(Position position, double? zoom)
        {
            Position = position;
            Zoom = zoom;
        }

        public Position Position { get; }

        // Null keeps the current zoom.
        public double? Zoom { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPosition(Position position)
        {
            return new CameraUpdate(position, null);
        }

        public static CameraUpdate NewPositionZoom(Position position, double zoom)
        {
            return new CameraUpdate(position, zoom);
        }
    }

    public class MapRegion
    {
        public MapRegion(Position nearLeft, Position nearRight, Position farLeft, Position farRight)
        {
            NearLeft = nearLeft;
            NearRight = nearRight;
            FarLeft = farLeft;
            FarRight = farRight;
        }

        public Position NearLeft { get; }

        public Position NearRight { get; }

        public Position FarLeft { get; }

        public Position FarRight { get; }
    }

    public class CameraIdledEventArgs : EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position)
        {
            Position = position;
        }

        public CameraPosition Position { get; }
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }

    /// <summary>
    /// These arguments lack the library's Handled flag, so a handler here cannot stop the map's
    /// default reaction to a pin tap.
    /// </summary>
    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }
}
