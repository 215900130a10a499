// Stand-in for Xamarin.Forms.GoogleMaps.Clustering (not served): a map whose platform reports taps on a cluster of pins.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps.Clustering
{
    public class ClusteredMap : Map
    {
        public event EventHandler<ClusterClickedEventArgs> ClusterClicked;

        public void SendClusterClicked(IEnumerable<Pin> pins)
        {
            ClusterClicked?.Invoke(this, new ClusterClickedEventArgs(pins));
        }
    }

    public class ClusterClickedEventArgs : EventArgs
    {
        public ClusterClickedEventArgs(IEnumerable<Pin> pins)
        {
            Pins = pins;
        }

        public IEnumerable<Pin> Pins { get; }
    }
}
