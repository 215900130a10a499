/*
 * Toolbar button that invokes ShowReorderCommand, drawn as a three-bar glyph or reorder.png.
 */
using Xamarin.Forms;
using Talreren.App.Core;

namespace Talreren.App.Forms.ToolbarItems
{
    public class ReorderFavToolbarItem : ToolbarItem
    {
        public ReorderFavToolbarItem()
        {
            Text = string.Empty;
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "≡" } : (ImageSource)"reorder.png";
            Order = ToolbarItemOrder.Primary;
            // Priority 70, shared with RadarToolbarItem, one above the common 69.
            Priority = 70;
            this.SetBinding(MenuItem.CommandProperty, "ShowReorderCommand");
        }
    }
}
