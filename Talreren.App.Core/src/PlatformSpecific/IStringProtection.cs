using System.Threading.Tasks;

namespace Talreren.App.Core.PlatformSpecific
{
    /// <summary>
    /// Protects the session id kept on the device.
    /// </summary>
    public interface IStringProtection
    {
        Task<string> ProtectAsync(string input);
        Task<string> UnprotectAsync(string input);
    }
}
