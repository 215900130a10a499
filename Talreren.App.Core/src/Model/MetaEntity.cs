/*
 * Holds an entity type's settings and its fields, kept both in an ordered list and in a
 * case-insensitive lookup by Id; AddField fills both, while code that sets or edits Fields
 * directly must call UpdateReferences2 before GetField sees the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talreren.App.Core.Model
{
    public class MetaEntity
    {
        public string Id
        {
            get;
            set;
        }

        public bool IsGridView
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Plural
        {
            get;
            set;
        }

        public string DefaultView
        {
            get;
            set;
        }

        public string DefaultSubView
        {
            get;
            set;
        }

        /// <summary>
        /// Falls back to Name when Plural is null, empty or whitespace; for example, Plural "  "
        /// with Name "Task" gives "Task".
        /// </summary>
        public string PluralOrDefaultName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Plural))
                {
                    return Name;
                }

                return Plural;
            }
        }

        public List<MetaField> Fields
        {
            get;
            set;
        } = new List<MetaField>();

        /// <summary>
        /// Must hold the same fields as Fields, because GetField reads only this map.
        /// </summary>
        protected Dictionary<string, MetaField> dicoFields = new Dictionary<string, MetaField>(StringComparer.OrdinalIgnoreCase);

        public void AddField(MetaField field)
        {
            // Duplicates are skipped, compared ignoring case. Assumes field.Id is not null.
            if (!dicoFields.ContainsKey(field.Id))
            {
                // Both collections are updated together, so the list order and the lookup stay in
                // step.
                dicoFields.Add(field.Id, field);
                Fields.Add(field);
            }
        }

        public MetaField GetField(string key)
        {
            // Checked first because a dictionary lookup throws on a null key; unknown keys also
            // give null.
            if (key == null) return null;

            if (!dicoFields.ContainsKey(key)) return null;

            return dicoFields[key];
        }

        public void UpdateReferences2()
        {
            // Rebuilds the lookup from Fields. The new dictionary ignores case, as AddField does, and
            // throws on duplicate Ids.
            dicoFields = Fields.ToDictionary(x => x.Id, x => x, StringComparer.OrdinalIgnoreCase);
        }
    }
}
