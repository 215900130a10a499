using System;
using System.Threading.Tasks;

namespace Talreren.App.Core.PlatformSpecific
{
    /// <summary>
    /// What the platform does for the app: notifications, calls, texts, mail, links and files.
    /// </summary>
    public interface ICommonUtils
    {
        Task<string> GetNotificationToken();
        string ApplicationName { get; }
        bool HasPhoneCapacity { get; }
        void ShowPhoneCallUI(string value);
        void ShowPhoneSmsUI(string value);
        Task LaunchEmailAsync(string recipient);
        Task<bool> LaunchUriAsync(Uri uri);
        Task LaunchFileAsync(string filePath);
    }

    /// <summary>
    /// A short message shown over the current page.
    /// </summary>
    public interface IToast
    {
        void ShortAlert(string message);
    }
}
