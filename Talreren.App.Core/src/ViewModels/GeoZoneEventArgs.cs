/*
 * Carries Lat, Lon and their spans LatSpan and LonSpan as event data.
 */
using System;

namespace Talreren.App.Core.ViewModels
{
    public class GeoZoneEventArgs : EventArgs
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
        public double LatSpan { get; set; }
        public double LonSpan { get; set; }
    }
}
