// Stand-in for Xamarin.Forms.GoogleMaps (not served): positions, pins and marker icons, as this app calls them.
namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        /// <summary>
        /// Values are kept as given. The library's constructor clamps latitude to -90..90 and
        /// longitude to -180..180.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return Latitude + ", " + Longitude;
        }
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin : BindableObject
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(BitmapDescriptor), typeof(Pin), null);

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public BitmapDescriptor Icon
        {
            get => (BitmapDescriptor)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public PinType Type { get; set; }

        // The platform's marker object; nothing native exists here, so it stays null.
        public object NativeObject { get; set; }
    }

    public class BitmapDescriptor
    {
        internal BitmapDescriptor(Color color, string bundleName)
        {
            Color = color;
            BundleName = bundleName;
        }

        public Color Color { get; }

        public string BundleName { get; }
    }

    /// <summary>
    /// Only these two icon sources exist here, and neither loads an image. The library can also
    /// build icons from files, streams, resources and views.
    /// </summary>
    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color)
        {
            return new BitmapDescriptor(color, null);
        }

        public static BitmapDescriptor FromBundle(string bundleName)
        {
            return new BitmapDescriptor(Color.Default, bundleName);
        }
    }
}
