using System.Globalization;
using Talreren.App.Core.Resx;

namespace Talreren.App.Core.Services
{
    /// <summary>
    /// Dates are shown in the culture of the language chosen for the app, whatever the thread's.
    /// </summary>
    public static class LocalizationManager
    {
        public static CultureInfo DateCulture => new CultureInfo(AppResources.Iso);
    }
}
