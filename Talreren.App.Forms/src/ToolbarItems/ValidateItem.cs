/*
 * Toolbar button bound to ValidateCommand, shown as a check-mark glyph or validate.png.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class ValidateItem : ToolbarItem
    {
        public ValidateItem()
        {
            Text = string.Empty;
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "✓" } : (ImageSource)"validate.png";
            // No Priority is assigned, matching DiscardItem.
            Order = ToolbarItemOrder.Primary;
            this.SetBinding(MenuItem.CommandProperty, "ValidateCommand");
        }
    }
}
