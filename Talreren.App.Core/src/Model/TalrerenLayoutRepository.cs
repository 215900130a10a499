/*
 * Keeps one MetaEntityLayout per id. Re-adding an id reuses and resets the stored layout rather
 * than replacing it.
 */
using System.Collections.Generic;

namespace Talreren.App.Core.Model
{
    /// <summary>
    /// Holds the list of entities layouts
    /// </summary>
    public class TalrerenLayoutRepository
    {
        public IEnumerable<MetaEntityLayout> Layouts => m_DicoLayouts.Values;

        private readonly Dictionary<string, MetaEntityLayout> m_DicoLayouts = new Dictionary<string, MetaEntityLayout>();

        public MetaEntityLayout AddLayout(string _id)
        {
            var layout = new MetaEntityLayout();
            // A null _id leaves whatever Id the new layout was constructed with, and that value
            // becomes the dictionary key.
            if (_id != null)
                layout.Id = _id;

            m_DicoLayouts.TryGetValue(layout.Id, out MetaEntityLayout existingLayout);
            if (existingLayout == null)
            {
                m_DicoLayouts.Add(layout.Id, layout);
            }
            else
            {
                // Reset clears fields, labels, splits, color and icon and sets NeedsUpdate.
                // Callers holding this instance see the cleared state.
                existingLayout.Reset();
                layout = existingLayout;
            }
            return layout;
        }
    }
}
