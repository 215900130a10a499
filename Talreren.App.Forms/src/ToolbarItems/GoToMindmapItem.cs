/*
 * Toolbar button bound to LoadMindmapCommand, shown as a tree glyph or load_mindmap.png.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class GoToMindmapItem : ToolbarItem
    {
        public GoToMindmapItem()
        {
            Text = string.Empty;
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "🌳" } : (ImageSource)"load_mindmap.png";
            Order = ToolbarItemOrder.Primary;
            // Same priority, 69, as the add, delete and edit buttons.
            Priority = 69;
            this.SetBinding(MenuItem.CommandProperty, "LoadMindmapCommand");
        }
    }
}
