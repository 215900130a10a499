/*
 * Converts a hex colour string into a default Google Maps marker of that colour, for one-way
 * binding of pin icons. It also serves as its own markup extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Converters
{
    public class PinConverter : IValueConverter, IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as string;
            if (val != null)
                return BitmapDescriptorFactory.DefaultMarker(Color.FromHex(val));

            // Non-string values, including null, give no icon.
            return null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
