/*
 * Projects a position to normalized Web Mercator coordinates, with X and Y from 0 to 1 across the
 * world.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Talreren.App.Forms.CustomViews
{
    internal static class Helpers
    {
        public static Point GetMapCoordinates(this Position position)
        {
            // Clamping to the Mercator latitude limit keeps the logarithm finite; (0, 0) maps to
            // (0.5, 0.5).
            var sinLatitude = Math.Sin(Math.Max(Math.Min(position.Latitude, 85.05112878), -85.05112878) * Math.PI / 180);

            return new Point
            {
                X = (position.Longitude + 180) / 360,
                Y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI)
            };
        }
    }
}
