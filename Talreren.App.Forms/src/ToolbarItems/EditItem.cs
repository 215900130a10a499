/*
 * Toolbar button invoking ShowEditCommand on the current binding context.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class EditItem : ToolbarItem
    {
        public EditItem()
        {
            Text = string.Empty;
            // UseGlyphs chooses a font-drawn pencil glyph; otherwise edit.png loads as a file
            // image.
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "✎" } : (ImageSource)"edit.png";
            Order = ToolbarItemOrder.Primary;
            Priority = 69;
            this.SetBinding(MenuItem.CommandProperty, "ShowEditCommand");
        }
    }
}
