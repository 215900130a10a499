using Talreren.App.Core.Services;
using Xamarin.Forms;

namespace Talreren.App.Core.PlatformSpecific
{
    /// <summary>
    /// The app's services. The platform ones come from DependencyService, so they are asked for
    /// only once the platform has registered them.
    /// </summary>
    public static class AllServices
    {
        static MainService mainService;
        static ICrossPlatformLogger logger;

        public static MainService MainService => mainService ?? (mainService = new MainService());

        public static GenericSaveAndLoad NetCache { get; } = new GenericSaveAndLoad(GenericSaveAndLoad.NetCacheFolderName);

        public static GenericSaveAndLoad LocalizationCache { get; } = new GenericSaveAndLoad(GenericSaveAndLoad.LocalizationCacheFolderName);

        public static ICrossPlatformLogger Logger => logger ?? (logger = DependencyService.Get<ICrossPlatformLoggerFactory>().GetLogger<MainService>());

        public static IToast Toast => DependencyService.Get<IToast>();

        public static ICommonUtils Res => DependencyService.Get<ICommonUtils>();
    }
}
