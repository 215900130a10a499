// Stand-in for Xamarin.Forms.GoogleMaps.Clustering (not served): a map whose pins close together on the screen form clusters, and whose platform reports taps on a cluster.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.GoogleMaps.Clustering
{
    public class ClusteredMap : Map
    {
        // Pins nearer than this on the screen (device-independent pixels) to a cluster's first pin join it.
        public const double ClusterDistance = 100;

        public event EventHandler<ClusterClickedEventArgs> ClusterClicked;

        /// <summary>
        /// The pins as the screen shows them at the current zoom: a single pin stands alone, pins
        /// within ClusterDistance of the first of a group are drawn as one cluster.
        /// </summary>
        public List<List<Pin>> Clusters()
        {
            var world = 256 * Math.Pow(2, CameraPosition.Zoom);
            var clusters = new List<List<Pin>>();
            foreach (var pin in Pins)
            {
                var cluster = clusters.FirstOrDefault(c => Distance(c[0].Position, pin.Position, world) < ClusterDistance);
                if (cluster == null)
                {
                    clusters.Add(new List<Pin> { pin });
                }
                else
                {
                    cluster.Add(pin);
                }
            }
            return clusters;
        }

        public void SendClusterClicked(IEnumerable<Pin> pins)
        {
            ClusterClicked?.Invoke(this, new ClusterClickedEventArgs(pins));
        }

        // Web Mercator: at zoom z the world is 256 * 2^z units wide.
        private static double Distance(Position a, Position b, double world)
        {
            var dx = Math.Abs(a.Longitude - b.Longitude) % 360;
            dx = Math.Min(dx, 360 - dx) / 360 * world;
            var dy = (MercatorY(a.Latitude) - MercatorY(b.Latitude)) * world;
            return Math.Sqrt(dx * dx + dy * dy);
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
