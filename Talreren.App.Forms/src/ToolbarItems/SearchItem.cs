/*
 * Builds a primary toolbar button that runs SearchCommand from the page's binding context.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class SearchItem : ToolbarItem
    {
        public SearchItem()
        {
            Text = string.Empty;
            // With glyphs off, search.png must exist in each platform's resources.
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "🔎" } : (ImageSource)"search.png";
            Order = ToolbarItemOrder.Primary;
            Priority = 70;
            this.SetBinding(MenuItem.CommandProperty, "SearchCommand");
        }
    }
}
