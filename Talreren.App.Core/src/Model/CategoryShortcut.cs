namespace Talreren.App.Core.Model
{
    /// <summary>
    /// A category of home shortcuts (Portfolio/CPEntity in the structure).
    /// </summary>
    public class CategoryShortcut
    {
        public string Uid { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
        public string Color { get; set; }
    }
}
