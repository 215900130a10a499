using Android.Widget;
using Talreren.App.Core.PlatformSpecific;

[assembly: Xamarin.Forms.Dependency(typeof(Talreren.App.Forms.Droid.PlatformSpecific.Toast))]
namespace Talreren.App.Forms.Droid.PlatformSpecific
{
    /// <summary>
    /// A short message over the current screen, as an Android toast.
    /// </summary>
    public class Toast : IToast
    {
        public void ShortAlert(string message)
        {
            Android.Widget.Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
