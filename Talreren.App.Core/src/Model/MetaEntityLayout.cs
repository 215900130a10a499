/*
 * Holds an entity's display layout: field and label layouts plus per-group split layouts that
 * override the inherited Color and Icon. AddFieldLayout routes each item into the field or label
 * list by its Type. The group lookups (GetIcon, GetColorAsHex, GetColorAsString) find the split
 * for a group id and fall back to the base values when no split matches or its value is empty.
 * Reset empties everything and raises NeedsUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talreren.App.Core.Model
{
    public class MetaEntityLayout : BaseLayout
    {
        public List<MetaFieldLayout> LabelLayouts { get; set; } = new List<MetaFieldLayout>();
        public List<MetaFieldLayout> FieldLayouts { get; set; } = new List<MetaFieldLayout>();
        public List<SplitEntityLayout> SplitLayouts { get; set; } = new List<SplitEntityLayout>();

        public IEnumerable<string> Labels => LabelLayouts.Select(x => x.FieldName);

        public IEnumerable<string> Fields => FieldLayouts.Select(x => x.FieldName);
        public bool NeedsUpdate { get; set; }

        public void AddSplit(string groupID, string color, string icon)
        {
            // A repeated group id is ignored, so the first color and icon registered for a group
            // win.
            if (SplitLayouts.Any(x => x.Id == groupID))
            {
                return;
            }

            SplitLayouts.Add(new SplitEntityLayout
            {
                Id = groupID,
                Color = color,
                Icon = icon
            });
        }

        /// <summary>
        /// Only Color, Id, Icon and the split layouts are carried over, each split through its own
        /// Copy. The copy starts with empty field and label lists and NeedsUpdate false. If
        /// SplitLayouts is null, the copy's SplitLayouts is null too.
        /// </summary>
        public MetaEntityLayout Copy()
        {
            return new MetaEntityLayout
            {
                Color = Color,
                Id = Id,
                Icon = Icon,
                SplitLayouts = SplitLayouts?.Select(s => s.Copy()).ToList()
            };
        }

        public void AddFieldLayout(MetaFieldLayout item)
        {
            // EntityId is stamped even when Type is neither "F" nor "L" (case-insensitive), in
            // which case the item is stored in neither list.
            item.EntityId = Id;
            if (String.Equals(item.Type, "F", StringComparison.OrdinalIgnoreCase))
            {
                FieldLayouts.Add(item);
            }
            else if (String.Equals(item.Type, "L", StringComparison.OrdinalIgnoreCase))
            {
                LabelLayouts.Add(item);
            }
        }

        public void Reset()
        {
            ResetFieldsAndLabels();
            SplitLayouts?.Clear();
            Color = "";
            Icon = "";
            NeedsUpdate = true;
        }

        public void ResetFieldsAndLabels()
        {
            LabelLayouts.Clear();
            FieldLayouts.Clear();
        }

        public string GetIcon(string groupId)
        {
            var icon = GetSplitLayout(groupId)?.Icon;
            if (string.IsNullOrEmpty(icon))
            {
                // Example: group "g1" has a split with an empty Icon and the base Icon is "task",
                // so the result is "task.png". If both are empty, the result is ".png".
                return Icon + ".png";
            }

            return icon + ".png";
        }

        public string GetColorAsHex(string groupId)
        {
            var sp = GetSplitLayout(groupId);
            if (string.IsNullOrEmpty(sp?.Color))
            {
                return GetColorAsHex();
            }

            return sp.GetColorAsHex();
        }

        public string GetColorAsString(string groupId)
        {
            var color = GetSplitLayout(groupId)?.Color;
            if (string.IsNullOrEmpty(color))
            {
                return Color;
            }

            return color;
        }

        /// <summary>
        /// Ids match exactly and case-sensitively; this returns null when nothing matches or
        /// SplitLayouts is null.
        /// </summary>
        public SplitEntityLayout GetSplitLayout(string id) => SplitLayouts?.FirstOrDefault(l => l.Id == id);
    }
}
