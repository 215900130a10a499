using Xamarin.Forms;

namespace Talreren.App.Forms.NativeViews
{
    /// <summary>
    /// The app's search bar. Its native look (no underline, the height set by the pages) was left
    /// to platform renderers; without one it is a plain SearchBar.
    /// </summary>
    public class ExtendedSearchBar : SearchBar
    {
    }
}
