using Xamarin.Forms;

namespace Talreren.App.Core.PlatformSpecific
{
    public interface ILocalize
    {
        string ThreeLetterISOLanguageName { get; }
    }

    /// <summary>
    /// The device language, from the platform's ILocalize.
    /// </summary>
    public static class Localize
    {
        public static string ThreeLetterISOLanguageName => DependencyService.Get<ILocalize>().ThreeLetterISOLanguageName;
    }
}
