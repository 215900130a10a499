using System.Collections.Generic;
using System.Linq;

namespace Talreren.App.Core.Model
{
    /// <summary>
    /// Represents a form for an entity.
    /// </summary>
    public class MetaForm
    {
        /// <summary>
        /// Key used by MetaFormRepository, e.g. entity "task" and form "edit" give "task.edit".
        /// </summary>
        public string UniqueId => MetaEntityId + "." + Name;

        /// <summary>
        /// Gets or sets the name (identity).
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        public string MetaEntityId { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label { get; set; }

        public MetaFormType EType { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; } // static dynamic

        private readonly Dictionary<string, MetaFormCell> cells = new Dictionary<string, MetaFormCell>();

        private List<string> _splits = new List<string>();

        /// <summary>
        /// The getter never returns null; assigning null is replaced by a fresh list on the next
        /// read.
        /// </summary>
        public List<string> Splits
        {
            get => _splits ?? (_splits = new List<string>());
            set => _splits = value;
        }

        /// <summary>
        /// A new list on every read, so adding to it does not change the form's cells.
        /// </summary>
        public List<MetaFormCell> Items => new List<MetaFormCell>(cells.Values);

        /// <summary>
        /// Cell ids must be unique within a form; a duplicate throws.
        /// </summary>
        public void AddMetaCell(MetaFormCell item)
        {
            cells.Add(item.Id, item);
        }

        public void Reset()
        {
            cells.Clear();
            Splits.Clear();
        }

        /// <summary>
        /// Case-insensitive match on the cell type; null types count as not dynamic.
        /// </summary>
        public bool HasDynamic => Items.Any(x => x.Type?.ToLower() == "dynamic");

        /// <summary>
        /// These checks compare the lower-cased Type, so "Edition" matches; a null Type matches
        /// none.
        /// </summary>
        public bool IsEdition()
        {
            return Type?.ToLower() == "edition";
        }

        public bool IsCreation()
        {
            return Type?.ToLower() == "creation";
        }

        public bool IsDeletion()
        {
            return Type?.ToLower() == "deletion";
        }
    }
}
