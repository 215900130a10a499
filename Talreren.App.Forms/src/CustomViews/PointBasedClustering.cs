/*
 * Groups map items into clusters for every zoom level up front and shows the clusters for the
 * map's current zoom as pins. SetEntities stores the items, recomputes clusters for zoom levels 1
 * to 30 and renders. After that, camera, region and size events only switch which precomputed list
 * is drawn, without reclustering. Each cluster becomes either a coloured single-item pin or a
 * count-labelled group pin with a bundled icon chosen by size. Tapping the map closes every item
 * shown as a single pin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace Talreren.App.Forms.CustomViews
{
    public class PointBasedClustering
    {
        /// <summary>
        /// Radius in map pixels at the zoom being clustered. It is static, so it is shared by all
        /// instances, and a change only takes effect on the next SetEntities.
        /// </summary>
        public static double clusterRadius = 40;

        /// <summary>
        /// When false, each item gets its own cluster at every zoom level.
        /// </summary>
        public static bool enable_clustering = true;
        private const int _maxZoomLevel = 30;
        /// <summary>
        /// Indexed by zoom level; slot 0 is never filled, only 1 to 30.
        /// </summary>
        private readonly IList<ClusterViewModel>[] _clusteredData = new IList<ClusterViewModel>[_maxZoomLevel + 1];
        private readonly List<IGeoItem> _entities = new List<IGeoItem>();
        private readonly UwpMap _map;
        private int _currentZoomLevel;
        /// <summary>
        /// Set while pins are being replaced; UpdateCamera returns early during that time.
        /// </summary>
        private bool isBusyRendering;

        public PointBasedClustering(UwpMap map)
        {
            // Initialize the cluster list of each zoom level
            for (var z = 1; z <= _maxZoomLevel; z++)
                _clusteredData[z] = new List<ClusterViewModel>();

            _map = map;
            CurrentZoomLevel = _map.ZoomLevel;

            _map.OnRegionChanged += UpdateCamera;

            _map.CameraIdled += (s, a) => { UpdateCamera(); };

            _map.SizeChanged += (s, a) => { RenderPins(); };

            // Group pins are bound to a ClusterViewModel, which is not an IGeoItem, so the null
            // filter leaves only single-item pins to close.
            _map.MapTapped += () =>
            {
                foreach (var d in _map.Pins.Select(pin => pin.BindingContext as IGeoItem).Where(d => d != null))
                    d.IsOpen = false;
            };
        }

        private int CurrentZoomLevel
        {
            get => _currentZoomLevel;

            // Caps the stored zoom at 30 so CurrentClusters stays inside the array.
            set
            {
                if (value > _maxZoomLevel)
                    _currentZoomLevel = _maxZoomLevel;
                else
                    _currentZoomLevel = value;
            }
        }

        private IList<ClusterViewModel> CurrentClusters => _clusteredData[CurrentZoomLevel];

        private void UpdateCamera()
        {
            // Does nothing when the zoom is unchanged, when a render is in progress, or at zoom 30
            // and above.
            if (isBusyRendering || _map.ZoomLevel == CurrentZoomLevel || _map.ZoomLevel >= _maxZoomLevel)
                return;

            CurrentZoomLevel = _map.ZoomLevel;
            RenderPins();
        }

        public void SetEntities(IEnumerable<IGeoItem> items)
        {
            _entities.Clear();
            _entities.AddRange(items);
            for (var z = 1; z <= _maxZoomLevel; z++)
                Cluster(z);
            RenderPins();
        }

        /// <summary>
        /// Greedy single pass: each item joins the first existing cluster whose anchor item lies
        /// within the radius, or else starts a new cluster, so the result depends on item order.
        /// </summary>
        private void Cluster(int zoom)
        {
            var clusters = _clusteredData[zoom];
            clusters.Clear();

            // The world is 256 pixels wide at zoom 0 and doubles with each level, so the pixel
            // radius is converted to normalized units. At zoom 10 the world is 262144 pixels, and
            // 40 pixels becomes about 0.000153.
            var worldWidth = Math.Pow(2, zoom + 8);
            var scaledclusterRadius = clusterRadius / worldWidth;

            foreach (var item in _entities)
                if (enable_clustering)
                {
                    var cluster = clusters.FirstOrDefault(c =>
                        ArePointsNear(item.Location.GetMapCoordinates(), c.Location.GetMapCoordinates(),
                            scaledclusterRadius));

                    if (cluster == null)
                    {
                        cluster = new ClusterViewModel(item);
                        clusters.Add(cluster);
                    }
                    else
                    {
                        cluster.Items.Add(item);
                    }
                }
                else
                {
                    clusters.Add(new ClusterViewModel(item));
                }
        }

        private void RenderPins()
        {
            // Pin changes are marshalled to the UI thread, and the busy flag is raised and lowered
            // inside the same callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                isBusyRendering = true;

                _map.Pins.Clear();

                foreach (var p in CurrentClusters.Select(x => ToPin(x)))
                    _map.Pins.Add(p);

                isBusyRendering = false;
            });
        }

        private bool ArePointsNear(Point point1, Point point2, double threshold)
        {
            var dx = point1.X - point2.X;
            var dy = point1.Y - point2.Y;
            // Squared distances are compared, which avoids a square root.
            return dx * dx + dy * dy < threshold * threshold;
        }

        private Pin ToPin(ClusterViewModel cluster)
        {
            Pin p = null;

            // Single-item pins take their colour from the item, which the cast requires to be an
            // EntityViewModel with a hex Color string.
            if (cluster.Items.Count == 1)
            {
                var item = cluster.Items.First();
                p = new Pin
                {
                    Type = PinType.Generic,
                    Label = item.PinTitle ?? string.Empty,
                    Position = cluster.Center,
                    BindingContext = item,
                    Icon = BitmapDescriptorFactory.DefaultMarker(Color.FromHex(((EntityViewModel)item).Color))
                };
            }
            else
            {
                var icon = string.Empty;

                // Counts 2 to 9 have their own icon, and larger counts fall into bands; e.g. 75
                // items give gm50 and 250 give gm200.
                switch (cluster.Items.Count)
                {
                    case 2:
                        icon = "two";
                        break;

                    case 3:
                        icon = "three";
                        break;

                    case 4:
                        icon = "four";
                        break;

                    case 5:
                        icon = "five";
                        break;

                    case 6:
                        icon = "gm6";
                        break;

                    case 7:
                        icon = "gm7";
                        break;

                    case 8:
                        icon = "gm8";
                        break;

                    case 9:
                        icon = "gm9";
                        break;

                    default:
                        if (cluster.Items.Count < 50)
                            icon = "gm10";
                        else if (cluster.Items.Count < 100)
                            icon = "gm50";
                        else if (cluster.Items.Count < 200)
                            icon = "gm100";
                        else
                            icon = "gm200";

                        break;
                }

                // Group pins sit at the midpoint of the items' bounding box, not at Center; e.g.
                // latitudes 10, 11 and 14 give 12, whereas their mean would be 11.67.
                var maxLat = cluster.Items.Select(x => x.Lat).Max();
                var minLat = cluster.Items.Select(x => x.Lat).Min();
                var midLat = new[] { maxLat, minLat }.Average();

                var maxLon = cluster.Items.Select(x => x.Lon).Max();
                var minLon = cluster.Items.Select(x => x.Lon).Min();
                var midLon = new[] { maxLon, minLon }.Average();

                // Group pins are bound to the cluster itself, and the icon name plus .png is
                // loaded from the app bundle.
                p = new Pin
                {
                    Type = PinType.Place,
                    Label = cluster.Items.Count.ToString(),
                    Position = new Position(midLat, midLon),
                    BindingContext = cluster,
                    Icon = BitmapDescriptorFactory.FromBundle(icon + ".png")
                };
            }

            return p;
        }
    }
}
