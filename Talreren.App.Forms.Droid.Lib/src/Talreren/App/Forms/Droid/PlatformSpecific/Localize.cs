/*
 * Reports the device's default locale as a three-letter ISO 639-2 language code.
 */
using Talreren.App.Core.PlatformSpecific;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.PlatformSpecific.Localize))]
namespace Talreren.App.Forms.Droid.PlatformSpecific
{
    public class Localize : ILocalize
    {
        public string ThreeLetterISOLanguageName => Java.Util.Locale.Default.ISO3Language;
    }
}
