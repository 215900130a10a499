/*
 * Turns a Base64 string bound from XAML into an ImageSource, and gives null for anything it cannot
 * decode. The converter returns itself as a markup extension, so it can be used inline.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.Converters
{
    public class Base64toImageConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string and empty values give null, so the bound image shows nothing.
            if (!(value is string img) || img.Length == 0)
                return null;

            try
            {
                var imageBytes = System.Convert.FromBase64String(img);
                // The factory builds a fresh MemoryStream over the same decoded bytes on each
                // call, so the source can be read more than once.
                return ImageSource.FromStream(() => new MemoryStream(imageBytes));
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
