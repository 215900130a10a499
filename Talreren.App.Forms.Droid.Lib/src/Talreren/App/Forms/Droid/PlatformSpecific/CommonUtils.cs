using System;
using System.Threading.Tasks;

using System.Linq;

using Xamarin.Forms;

#if __ANDROID__
using Android.Gms.Extensions;
using Firebase.Messaging;
#endif
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Forms.Droid.Lib;

[assembly: Dependency(typeof(Talreren.App.Forms.Droid.PlatformSpecific.CommonUtils))]
namespace Talreren.App.Forms.Droid.PlatformSpecific
{
    public class CommonUtils : ICommonUtils
    {
        public async Task<string> GetNotificationToken()
        {
            try
            {
                return (await FirebaseMessaging.Instance.GetToken().ToAwaitableTask()).ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string ApplicationName => Android.App.Application.Context.ApplicationInfo.LoadLabel(Android.App.Application.Context.PackageManager);

        public bool HasPhoneCapacity => true;

        public async void ShowPhoneCallUI(string value)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionDial, Android.Net.Uri.Parse("tel:" + value));
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            if (!IsActivityIntentCanBeResolved(intent)) return;
            Android.App.Application.Context.StartActivity(intent);
        }

        public async void ShowPhoneSmsUI(string value)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("sms:" + value));
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            if (!IsActivityIntentCanBeResolved(intent)) return;
            Android.App.Application.Context.StartActivity(intent);
        }

        public async Task LaunchEmailAsync(string recipient)
        {
            var emailIntent = new Android.Content.Intent(Android.Content.Intent.ActionSendto,
                                        Android.Net.Uri.Parse("mailto:" + recipient));
            emailIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
            if (!IsActivityIntentCanBeResolved(emailIntent)) return;
            Android.App.Application.Context.StartActivity(emailIntent);
        }

        public async Task<bool> LaunchUriAsync(Uri uri)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.ToString()));
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            if (!IsActivityIntentCanBeResolved(intent)) return false;
            Android.App.Application.Context.StartActivity(intent);
            return true;
        }

        public async Task LaunchFileAsync(string filePath)
        {
            var fileName = System.IO.Path.GetFileName(filePath);
            using (var stream = await Talreren.App.Core.PlatformSpecific.AllServices.NetCache.OpenForReadAsync(fileName).ConfigureAwait(false))
            {
                if (stream != null)
                {
                    var cacheFile = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, fileName);

                    using (var fileStream = System.IO.File.Create(cacheFile))
                    {
                        stream.Seek(0, System.IO.SeekOrigin.Begin);
                        stream.CopyTo(fileStream);
                    }

                    await Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest
                    {
                        File = new Xamarin.Essentials.ReadOnlyFile(cacheFile)
                    });
                }
            }
        }

        public static bool IsActivityIntentCanBeResolved(Android.Content.Intent intent)
        {
            var activities = Android.App.Application.Context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.Signatures);
            if (activities == null) return false;
            return activities.Any();
        }
    }
}
