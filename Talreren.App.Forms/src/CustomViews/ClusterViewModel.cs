/*
 * Holds a group of map items drawn as one pin. It is created with one item and later items are
 * appended to Items, so the first item's Location anchors the group while Center averages all of
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace Talreren.App.Forms.CustomViews
{
    public class ClusterViewModel
    {
        public ClusterViewModel(IGeoItem item)
        {
            Items.Add(item);
        }

        public IList<IGeoItem> Items { get; private set; } = new List<IGeoItem>();

        public bool IsOpen { get; set; }

        public bool IsActive => Items.Any(i => i.IsActive);

        /// <summary>
        /// Clustering compares new items against this anchor, not against Center.
        /// </summary>
        public Position Location => Items.First().Location;

        public string MarkerIcon => "cluster" + (IsActive ? "_active" : "");

        public string PinTitle => string.Join("\n", FirstItems.Select(i => i.PinTitle));

        /// <summary>
        /// PinTitle lists at most these four titles, one per line.
        /// </summary>
        public IEnumerable<IGeoItem> FirstItems => Items.Take(4);

        /// <summary>
        /// Arithmetic mean of latitudes and longitudes; e.g. items at (10, 20) and (12, 24) give
        /// (11, 22).
        /// </summary>
        public Position Center
        {
            get
            {
                double sumX = 0;
                double sumY = 0;

                foreach (var item in Items)
                {
                    sumX += item.Location.Latitude;
                    sumY += item.Location.Longitude;
                }

                return new Position(sumX / Items.Count, sumY / Items.Count);
            }
        }
    }
}
