/*
 * Maps a color given as a name or a short hex string to a hex color string, and tells whether a
 * hex color is dark enough to need light text. Named colors resolve through a case-insensitive
 * switch to the ARGB constants below. Anything unrecognized falls back to a default the caller
 * supplies, and GetHexColorOrDefault supplies silver.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace Talreren.App.Core.Services
{
    public sealed class ColorHelper
    {
        public static readonly string BlueHex = "#FF0982B9";
        public static readonly string CopperHex = "#FFCA6924";
        public static readonly string CyanHex = "#FF00A7DB";
        public static readonly string GoldHex = "#FFE2B13C";
        public static readonly string GreenHex = "#FF00AD61";
        public static readonly string MagentaHex = "#FFE62C87";
        public static readonly string OrangeHex = "#FFE67E22";
        public static readonly string PurpleHex = "#FF9B59B6";
        public static readonly string RedHex = "#FFE10101";
        public static readonly string SilverHex = "#FFBCC3C7";
        public static readonly string WarmgreyHex = "#FF7F7F7F";
        public static readonly string YellowHex = "#FFFFCC00";

        /// <summary>
        /// Default used by GetHexColorOrDefault. Inside GetHexColor, the parameter of the same name
        /// hides it.
        /// </summary>
        public static readonly string defaultColor = SilverHex;

        public static string GetHexColorOrDefault(string colorName)
        {
            return GetHexColor(colorName, defaultColor);
        }

        public static string GetHexColor(string colorName, string defaultColor = null)
        {
            // Only the "#RGB" and "#RRGGBB" forms, with hex digits in either case, pass through
            // unchanged. A null name fails this test and reaches the switch as null, which falls
            // to the default.
            var isHex = colorName?.StartsWith("#") == true && (colorName.Length == 7 || colorName.Length == 4) && colorName.Substring(1).All(c => "ABCDEF0123456789".IndexOf(char.ToUpper(c)) != -1);
            if (isHex)
                return colorName;

            switch (colorName?.ToLowerInvariant())
            {
                case "blue": return BlueHex;
                case "copper": return CopperHex;
                case "cyan": return CyanHex;
                case "gold": return GoldHex;
                case "green": return GreenHex;
                case "magenta": return MagentaHex;
                case "orange": return OrangeHex;
                case "purple": return PurpleHex;
                case "red": return RedHex;
                case "silver": return SilverHex;
                case "warmgrey": return WarmgreyHex;
                case "yellow": return YellowHex;
                // When the parameter is left out, an unknown or null name yields null.
                default: return defaultColor;
            }
        }

        public static bool IsDark(string colorName)
        {
            // Luminosity is the HSL lightness from 0 to 1. Warm grey (0x7F channels) gives 127/255
            // ≈ 0.50, so it is dark. Silver gives (199+188)/510 ≈ 0.76, so it is light.
            return Color.FromHex(colorName).Luminosity < 0.55;
        }
    }
}
