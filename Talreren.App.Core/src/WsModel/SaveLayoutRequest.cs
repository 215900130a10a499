/*
 * Shapes the body sent to save one record type's layout. A root wraps one content holding a
 * colour, id, icon, field and label lists, and split layouts, each of which carries its own
 * colour, id and icon.
 */
namespace Talreren.App.Core.WsModel
{
    /// <summary>
    /// Body of POST Layout: the layout of one record type.
    /// </summary>
    public class SaveLayoutRootRequest
    {
        public SaveLayoutContentRequest Content { get; set; }
    }

    public class SaveLayoutContentRequest
    {
        public string Color { get; set; }
        public string Id { get; set; }
        public string Icon { get; set; }
        public string[] Fields { get; set; }
        public string[] Labels { get; set; }
        public SaveLayoutSplitContentRequest[] SplitLayouts { get; set; }
    }

    public class SaveLayoutSplitContentRequest
    {
        public string Color { get; set; }
        public string Id { get; set; }
        public string Icon { get; set; }
    }
}
