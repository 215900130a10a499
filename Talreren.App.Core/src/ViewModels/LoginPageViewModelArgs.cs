/*
 * Settable container for login inputs: authenticator, username, token, and an IsToken flag.
 */
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    public class LoginPageViewModelArgs
    {
        public string Authenticator { get; set; }
        public string Username { get; set; }
        public string Token { get; set; }
        public bool IsToken { get; set; }
    }
}
