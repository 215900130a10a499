/*
 * Hosts the Xamarin.Forms app as the single-top launcher activity and passes Android events into
 * it. OnCreate initialises each platform plugin before LoadApplication creates the App, then hands
 * the App the "uid" extra of the launching intent. Later "uid" and "message" values reach the same
 * App through two routes. OnNewIntent receives them when the activity is relaunched while on top.
 * UidReceiver receives "FBR-IMAGE" broadcasts, but only between OnResume and OnPause. User touches
 * extend the session, and back presses, permission results and activity results go to the plugins
 * that need them.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Talreren.App.Forms.Droid.PlatformSpecific;
using Talreren.App.Core.Services;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Microsoft.Identity.Client;

namespace Talreren.App.Forms.Droid.Lib
{
    [Activity(Label = "Talreren", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        App app;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Must be set before base.OnCreate, which builds the tab bar and toolbar from these
            // layouts.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Popup.Init(this);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.Forms.FormsMaterial.Init(this, savedInstanceState);
            Xamarin.FormsGoogleMaps.Init(this, savedInstanceState, new Xamarin.Forms.GoogleMaps.Android.PlatformConfig
            {
                BitmapDescriptorFactory = new CachingNativeBitmapDescriptorFactory()
            });

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            Acr.UserDialogs.UserDialogs.Init(this.Application);
            ZXing.Mobile.MobileBarcodeScanner.Initialize(this.Application);

            // The App is kept in a field so that later intents and broadcasts can pass it uid
            // values.
            LoadApplication(app = new App());

            DalvarexOAuthService.ParentWindow = this;
            Window.SetStatusBarColor(Android.Graphics.Color.Argb(255, 0, 0, 0));

            Window.SetSoftInputMode(SoftInput.AdjustResize);

            // Only the uid is read at launch; the message argument is null here, unlike on the
            // relaunch and broadcast paths.
            app.SetUid(Intent?.GetStringExtra("uid"), null);
            // Created once here; OnResume and OnPause register and unregister this same instance.
            uidReceiver = new UidReceiver(app);
        }

        public override void OnUserInteraction()
        {
            base.OnUserInteraction();
            // Every touch, key or trackball event dispatched to this activity extends the shared
            // session.
            SessionManager.Instance.ExtendSession();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            app.SetUid(intent?.GetStringExtra("uid"), intent?.GetStringExtra("message"));
        }

        public override void OnBackPressed()
        {
            // Open popups get the back press first; base.OnBackPressed is passed as the fallback
            // action.
            Popup.SendBackPressed(base.OnBackPressed);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Each plugin that may have asked for a permission sees the result before the base
            // handler does.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Completes an MSAL interactive sign-in that returns through this activity's result.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        UidReceiver uidReceiver;
        protected override void OnResume()
        {
            base.OnResume();
            // The receiver is only registered while resumed, so broadcasts sent while paused never
            // reach it; not exported (API 33): only broadcasts sent from this app are delivered.
            RegisterReceiver(uidReceiver, new IntentFilter("FBR-IMAGE"), ReceiverFlags.NotExported);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Pairs with the registration in OnResume; unregistering a receiver that is not
            // registered throws.
            UnregisterReceiver(uidReceiver);
        }

        public class UidReceiver : BroadcastReceiver
        {
            readonly App app;
            public UidReceiver(App app)
            {
                this.app = app;
            }
            /// <summary>
            /// Forwards both extras of each broadcast to the App, the same way OnNewIntent does.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                app.SetUid(intent?.GetStringExtra("uid"), intent?.GetStringExtra("message"));
            }
        }
    }
}
