/*
 * Replaces the Shell renderer for the app's AppShell so that tapping the already selected tab pops
 * that section back to its root page. The Android Shell renderer creates each item renderer
 * through the overridden factory method.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Talreren.App.Forms.AppShell), typeof(My.App.Android.Renderers.CustomShellRenderer))]
namespace My.App.Android.Renderers
{
    public class CustomShellRenderer : ShellRenderer
    {
        public CustomShellRenderer(Context context) : base(context)
        {
        }

        protected override IShellItemRenderer CreateShellItemRenderer(ShellItem shellItem)
        {
            return new CustomShellItemRenderer(this);
        }

        class CustomShellItemRenderer : ShellItemRenderer
        {
            public CustomShellItemRenderer(IShellContext shellContext) : base(shellContext)
            {
            }

            /// <summary>
            /// Queued onto the main thread, where the reselected section's navigation stack is
            /// popped down to its first page.
            /// </summary>
            protected override void OnTabReselected(ShellSection shellSection)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await shellSection?.Navigation.PopToRootAsync();
                });
            }
        }
    }
}
