using Xamarin.Forms.GoogleMaps.Android.Factories;

namespace Talreren.App.Forms.Droid.Lib
{
    /// <summary>
    /// The factory of the map's marker images that MainActivity gives the map at start.
    /// </summary>
    public class CachingNativeBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
    }
}
