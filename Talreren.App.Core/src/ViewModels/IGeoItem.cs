using Xamarin.Forms.GoogleMaps;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// An item the map shows as a pin, or gathers into a cluster with its neighbours.
    /// </summary>
    public interface IGeoItem
    {
        bool IsActive { get; }

        Position Location { get; }

        string PinTitle { get; }
        bool IsOpen { get; set; }
        double Lat { get; }
        double Lon { get; }
    }
}
