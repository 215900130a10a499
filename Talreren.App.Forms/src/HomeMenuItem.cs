/*
 * One menu entry: its command kind, icon file and title.
 */
namespace Talreren.App.Forms
{
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Icon { get; set; }

        public string Title { get; set; }
    }
}
