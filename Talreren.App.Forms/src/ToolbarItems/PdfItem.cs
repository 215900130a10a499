/*
 * Builds a primary toolbar button that runs ShowPdfCommand from the page's binding context.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class PdfItem : ToolbarItem
    {
        public PdfItem()
        {
            Text = string.Empty;
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "⎙" } : (ImageSource)"print.png";
            Order = ToolbarItemOrder.Primary;
            // Priority 69 places it after refresh at 68 and before the items at 70.
            Priority = 69;
            this.SetBinding(MenuItem.CommandProperty, "ShowPdfCommand");
        }
    }
}
