/*
 * Exposes the web service base URI on the advanced settings page by reading and writing the
 * platform's local settings directly.
 */
using Talreren.App.Core.ViewModels;

namespace Talreren.App.Core.ViewModels
{
    public class AdvancedSettingsPageViewModel : TalrerenPageViewModelBase
    {
        public string WsServiceUriBase
        {
            get => Talreren.App.Core.PlatformSpecific.LocalSettings.WsServiceUriBase;
            set => Talreren.App.Core.PlatformSpecific.LocalSettings.WsServiceUriBase = value;
        }
    }
}
