namespace Talreren.App.Core.Model
{
    /// <summary>
    /// Associates a PDF template and its display label with an entity.
    /// </summary>
    public class PdfEntity
    {
        public string EntityId { get; set; }
        public string Template { get; set; }
        public string Label { get; set; }
    }
}
