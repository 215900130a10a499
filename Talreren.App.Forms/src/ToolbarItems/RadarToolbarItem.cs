/*
 * Toolbar button that triggers CycleRadarCommand, shown as a satellite-dish glyph or radar.png.
 */
using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    public class RadarToolbarItem : ToolbarItem
    {
        public RadarToolbarItem()
        {
            Text = string.Empty;
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "📡" } : (ImageSource)"radar.png";
            Order = ToolbarItemOrder.Primary;
            // Priority 70 matches ReorderFavToolbarItem and sits one above the common 69.
            Priority = 70;
            this.SetBinding(MenuItem.CommandProperty, "CycleRadarCommand");
        }
    }
}
