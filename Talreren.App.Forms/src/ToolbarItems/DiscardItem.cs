/*
 * Toolbar button bound to DiscardCommand, with no Priority set so it keeps the default.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class DiscardItem : ToolbarItem
    {
        public DiscardItem()
        {
            Text = string.Empty;
            // Image fallback is cancel.png, shared with DeleteItem.
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "🗙" } : (ImageSource)"cancel.png";
            Order = ToolbarItemOrder.Primary;
            this.SetBinding(MenuItem.CommandProperty, "DiscardCommand");
        }
    }
}
