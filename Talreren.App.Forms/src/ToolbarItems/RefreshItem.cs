/*
 * Toolbar button bound to RefreshCommand, using a circular-arrow glyph or refresh.png.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class RefreshItem : ToolbarItem
    {
        public RefreshItem()
        {
            Text = string.Empty;
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "⟳" } : (ImageSource)"refresh.png";
            Order = ToolbarItemOrder.Primary;
            // Priority 68 is the lowest among the toolbar items that set one.
            Priority = 68;
            this.SetBinding(MenuItem.CommandProperty, "RefreshCommand");
        }
    }
}
