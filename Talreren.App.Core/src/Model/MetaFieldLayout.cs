/*
 * One field placement in an entity layout; MetaEntityLayout.AddFieldLayout files it by Type.
 */
namespace Talreren.App.Core.Model
{
    public class MetaFieldLayout
    {
        public string FieldName { get; set; }

        public string Type { get; set; } // LABEL or FIELD

        public string EntityId { get; set; }
    }
}
