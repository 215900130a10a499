// Stand-in for the Android-only calls of Xamarin.Essentials, Rg.Plugins.Popup, Xamarin.Forms.GoogleMaps, ZXing.Net.Mobile.Forms, Acr.UserDialogs and MSAL (their Android builds cannot load here).
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        // Permissions.RequestAsync answers its requests itself here, so no request waits for this result.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static Context Context { get; private set; }

        public static void Init(Context context)
        {
            Context = context;
        }

        // Back closes the top popup when one is open; otherwise the handler gets it.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            if (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync();
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }

        public static Xamarin.Forms.GoogleMaps.Android.PlatformConfig Config { get; private set; }

        public static void Init(Activity activity, Bundle bundle, Xamarin.Forms.GoogleMaps.Android.PlatformConfig config = null)
        {
            Config = config;
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    public sealed class PlatformConfig
    {
        public Factories.IBitmapDescriptorFactory BitmapDescriptorFactory { get; set; }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    // Makes the native marker images; nothing here draws a native map, so no member is called.
    public interface IBitmapDescriptorFactory
    {
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        // The scanner view needs no set-up of its own here.
        public static void Init()
        {
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        // No scanner asks for the camera here, so no request waits for this result.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static Application Application { get; private set; }

        public static void Init(Application application)
        {
            Application = application;
        }
    }
}

namespace Microsoft.Identity.Client
{
    public static class AuthenticationContinuationHelper
    {
        // Hands the browser's answer to a sign-in that waits for it; no sign-in here opens a browser, so none waits.
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    // The activity that receives the browser's redirect back into the app.
    public class BrowserTabActivity : Activity
    {
    }
}
