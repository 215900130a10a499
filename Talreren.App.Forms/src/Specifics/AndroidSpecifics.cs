/*
 * Extension that tunes a tabbed page's Android behavior: tab bar at the bottom, no swipe paging,
 * and no smooth scroll between tabs.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Talreren.App.Forms.Specifics
{
    public static class AndroidSpecifics
    {
        public static void OnAndroid(this Xamarin.Forms.TabbedPage tabbedPage)
        {
            tabbedPage.On<Android>()
                .SetToolbarPlacement(ToolbarPlacement.Bottom)
                .SetIsSwipePagingEnabled(false)
                .SetIsSmoothScrollEnabled(false);
        }
    }
}
