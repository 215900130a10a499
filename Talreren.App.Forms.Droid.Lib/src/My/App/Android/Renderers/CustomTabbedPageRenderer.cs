using Android.Content;
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Talreren.App.Forms.Common.Layouts;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(Talreren.App.Forms.MainPage), typeof(My.App.Android.Renderers.CustomTabbedPageRenderer))]
namespace My.App.Android.Renderers
{
    /// <summary>
    /// A re-tapped bottom tab runs the command of its navigation page (MainPage's return to the root).
    /// </summary>
    public class CustomTabbedPageRenderer : TabbedPageRenderer, BottomNavigationView.IOnNavigationItemReselectedListener
    {
        public CustomTabbedPageRenderer(Context context) : base(context)
        {
        }

        public void OnNavigationItemReselected(IMenuItem item)
        {
            var page = Element.Children[item.ItemId] as CustomNavigationPage;
            page?.Command?.Execute(page.CommandParameter);
        }
    }
}
