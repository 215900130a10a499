/*
 * Toolbar button that runs ShowDeleteCommand from the inherited binding context.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class DeleteItem : ToolbarItem
    {
        public DeleteItem()
        {
            Text = string.Empty;
            // Without glyphs it reuses cancel.png, the same image DiscardItem falls back to.
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "x" } : (ImageSource)"cancel.png";
            Order = ToolbarItemOrder.Primary;
            Priority = 69;
            this.SetBinding(MenuItem.CommandProperty, "ShowDeleteCommand");
        }
    }
}
