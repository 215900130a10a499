/*
 * Declares a bare View subclass whose constructor sets nothing up.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.Controls
{
    public class NativeHorizontalListView : View
    {

        public NativeHorizontalListView()
        {
        }
    }
}
