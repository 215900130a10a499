/*
 * Tabbed-page extension for Windows; calling it leaves the page unchanged.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.Specifics
{
    public static class WindowsSpecifics
    {
        public static void OnWindows(this TabbedPage tabbedPage)
        {

        }
    }
}
