using System;
using System.Collections.Generic;

namespace Talreren.App.Core.Model
{
    /// <summary>
    /// Represents a field composing a business object.
    /// </summary>
    public class MetaField
    {
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        public string Format { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; } //bool string int date datetime

        public bool Visible { get; set; }

        /// <summary>
        /// Numeric values are fixed; keep them stable if they are stored or exchanged as numbers.
        /// </summary>
        public enum EType
        {
            UNKNOWN = 0,
            STRING = 1,
            HTML = 2,
            DATE = 3,
            DATETIME = 4,
            NUMBER = 5,
            URL = 6,
            EMAIL = 7,
            PHONE = 8,
            MOBILE = 9,
            FILE = 10,
            NOTE = 11,
            ADDRESS = 12,
            BOOLEAN = 13,
            ENUM = 14,
            IMAGE = 15
        }

        public string Group { get; set; }

        /// <summary>
        /// Gets or sets the enumerations.
        /// </summary>
        /// <value>The enumerations.</value>
        public Dictionary<string, string> Enumerations { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Dictionary.Add throws on a duplicate id, including one that differs only in case.
        /// </summary>
        public void AddEnumeration(string id, string label)
        {
            Enumerations.Add(id, label);
        }
    }
}
