using System.Collections.Generic;
using System.Linq;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// A row of the grid: its number, the record's flags, and its typed values by field id.
    /// </summary>
    public class DynamicModel
    {
        public DynamicModel(EntityViewModel entity)
        {
            EntityViewModel = entity;
        }

        public int RowId { get; set; }
        public EntityViewModel EntityViewModel { get; }
        public bool IsNew => EntityViewModel.IsNew;
        public bool IsModified => EntityViewModel.IsModified;

        /// <summary>
        /// Every field of the record type has an entry, null when the record has no value.
        /// </summary>
        public Dictionary<string, object> Values => values ?? (values = Read());
        Dictionary<string, object> values;

        Dictionary<string, object> Read()
        {
            var fields = EntityViewModel.Metadata?.GetEntityFieldDefinitions(EntityViewModel.Model, false) ?? Enumerable.Empty<System.Tuple<Model.MetaField, Model.FieldValue>>();
            return fields.ToDictionary(x => x.Item1.Id, x => x.Item2.Value == null ? null : x.GetTypedValueByFieldType(), System.StringComparer.OrdinalIgnoreCase);
        }
    }
}
