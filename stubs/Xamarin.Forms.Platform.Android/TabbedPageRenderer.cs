// Stand-in for Xamarin.Forms.Platform.Android's tabbed page renderer and the Material bottom navigation (their Android builds cannot load here): a tap on a bottom tab selects its page; on the current one, a renderer that listens for reselection hears of it.
using Android.Content;
using Android.Views;
using Google.Android.Material.BottomNavigation;

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView
    {
        public interface IOnNavigationItemReselectedListener
        {
            void OnNavigationItemReselected(IMenuItem item);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class TabbedPageRenderer
    {
        public TabbedPageRenderer(Context context)
        {
        }

        public TabbedPage Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            Element = (TabbedPage)element;
        }

        // A tap on the bottom tab of a child page; the menu item of a tab has the page's index as its id.
        public void SelectTab(Page page)
        {
            if (page != Element.CurrentPage)
            {
                Element.CurrentPage = page;
            }
            else if (this is BottomNavigationView.IOnNavigationItemReselectedListener listener)
            {
                listener.OnNavigationItemReselected(new MenuItem(Element.Children.IndexOf(page)));
            }
        }

        private sealed class MenuItem : IMenuItem
        {
            public MenuItem(int itemId)
            {
                ItemId = itemId;
            }

            public int ItemId { get; }
        }
    }
}
