/*
 * Describes one input cell of a form. It holds the cell's kind and format, size and bound
 * constraints, picklist choices, and its binding to a field or foreign entity. It also holds
 * visibility flags, a default value, and a link to a parent cell with a value and operator. Size
 * and Max start at -1, which marks them unspecified.
 */
using System.Collections.Generic;

namespace Talreren.App.Core.Model
{
    public class MetaFormCell
    {
        public string Type { get; set; }

        public string Dyn_entity { get; set; }

        public string Dyn_identifier { get; set; }

        public string Dyn_name { get; set; }

        public string Id { get; set; }

        public enum FType
        {
            TEXTBOX = 0,
            DATE = 1,
            RATING = 2,
            PICKLIST = 3,
            BOOLEAN = 4,
            FILE = 5,
            FILENAME = 6,
            FILESIZE = 7,
            FILEEXTENSION = 8,
            FILECREATIONDATE = 9,
            FILEMODIFICATIONDATE = 10,
            SIGN = 11,
            IDENTITY = 12
        }

        public FType EType { get; set; }

        public string Format { get; set; } // TEXT NUMBER EMAIL CURRENCY

        /// <summary>
        /// A Size of -1 means unspecified. A Size of 0 or 1 is specified but single-line, and 2 or
        /// more is multi-line.
        /// </summary>
        public bool SizeSpecified => Size > -1;

        public bool MultiLine => Size > 1;

        public int Size { get; set; } = -1;

        /// <summary>
        /// Min has no sentinel and defaults to 0, so only Max can be reported as unspecified.
        /// </summary>
        public bool MaxSpecified => Max > -1;

        public int Max { get; set; } = -1;

        public int Min { get; set; }

        public string Label { get; set; }

        public bool Nullable { get; set; }

        public List<Choice> Choices { get; set; } = new List<Choice>();

        public string Field { get; set; }

        public string ForeignField { get; set; }

        public string ForeignEntity { get; set; }

        public bool Hidden { get; set; }

        public bool ReadOnly { get; set; }

        public string DefaultValue { get; set; }
        public string ParentCell { get; set; }
        public string ParentCellValue { get; set; }
        public string Operator { get; set; }
    }
}
