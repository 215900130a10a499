/*
 * Builds a primary reorder button bound to ShowReorderCommand, with the same icon, priority and
 * command as ReorderFavToolbarItem.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class ReorderToolbarItem : ToolbarItem
	{
		public ReorderToolbarItem()
		{
			Text = string.Empty;
			IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "≡" } : (ImageSource)"reorder.png";
			Order = ToolbarItemOrder.Primary;
			Priority = 70;
			this.SetBinding(MenuItem.CommandProperty, "ShowReorderCommand");
		}
	}
}
