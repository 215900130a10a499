using Xamarin.Forms;

namespace Talreren.App.Forms.ToolbarItems
{
    /// <summary>
    /// This item binds by name to ShowAddCommand, which opens a creation form.
    /// </summary>
    public class AddItem : ToolbarItem
    {
        public AddItem()
        {
            Text = string.Empty;
            // When glyphs are off, the string converts to a file image source, so add_form.png
            // must ship with each platform's resources.
            IconImageSource = TalrerenInfo.UseGlyphs ? new FontImageSource() { Glyph = "+" } : (ImageSource)"add_form.png";
            Order = ToolbarItemOrder.Primary;
            Priority = 69;
            // The path is resolved against the page's binding context, so a view model without
            // ShowAddCommand leaves the button with no command.
            this.SetBinding(MenuItem.CommandProperty, "ShowAddCommand");
        }
    }
}
