/*
 * Holds the application metadata: meta-entities, kept both in a list and in a case-insensitive map
 * by Id, plus layouts, forms, shortcuts and lists of special entities. RefreshWith swaps in the
 * contents of another container, and UpdateReferences2 rebuilds the map from the list, so lookups
 * by Id stay in step after either. The field and column queries join layout Ids with a
 * meta-entity's field definitions and, for the entity queries, with the entity's field values.
 * These queries keep only visible definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talreren.App.Core.Services;

namespace Talreren.App.Core.Model
{
    public class MetadataContainer
    {
        public List<CategoryShortcut> CategoryShortcuts
        {
            get;
            set;
        } = new List<CategoryShortcut>();

        public List<Shortcut> Shortcuts
        {
            get;
            set;
        } = new List<Shortcut>();

        public List<MetaEntityLayout> Layouts
        {
            get;
            set;
        }

        public List<MetaForm> MetaForms
        {
            get;
            set;
        }

        /// <summary>
        /// Mirrors MetaEntities. AddMetaEntity adds to both, RefreshWith takes both from the other
        /// container, and UpdateReferences2 rebuilds it. Assigning MetaEntities directly leaves the
        /// map stale until UpdateReferences2 runs.
        /// </summary>
        private Dictionary<string, MetaEntity> dicoMetaEntities = new Dictionary<string, MetaEntity>(StringComparer.OrdinalIgnoreCase);

        public int MaximumFavoriteCount
        {
            get;
            set;
        }

        public List<SEntity> Splits = new List<SEntity>();

        public List<ScheduledEntity> ScheduledEntities
        {
            get;
            set;
        } = new List<ScheduledEntity>();

        public List<ChartEntity> ChartEntities
        {
            get;
            set;
        } = new List<ChartEntity>();

        public List<PdfEntity> PdfEntities
        {
            get;
            set;
        } = new List<PdfEntity>();

        public List<MetaEntity> MetaEntities
        {
            get;
            set;
        } = new List<MetaEntity>();

        public List<string> DynamicEntities
        {
            get;
            set;
        } = new List<string>();

        /// <summary>
        /// References are taken, not copied, so both containers share the same lists and map
        /// afterwards. CategoryShortcuts is kept as it was.
        /// </summary>
        public void RefreshWith(MetadataContainer new_meta)
        {
            Shortcuts = new_meta.Shortcuts;
            Layouts = new_meta.Layouts;
            MetaForms = new_meta.MetaForms;
            MaximumFavoriteCount = new_meta.MaximumFavoriteCount;
            MetaEntities = new_meta.MetaEntities;
            dicoMetaEntities = new_meta.dicoMetaEntities;
            Splits = new_meta.Splits;

            ScheduledEntities = new_meta.ScheduledEntities;
            ChartEntities = new_meta.ChartEntities;
            PdfEntities = new_meta.PdfEntities;
            DynamicEntities = new_meta.DynamicEntities;
        }

        public void UpdateReferences2()
        {
            // The rebuilt map ignores case, as the one used by AddMetaEntity does, and throws on
            // duplicate Ids.
            dicoMetaEntities = MetaEntities.ToDictionary(x => x.Id, x => x, StringComparer.OrdinalIgnoreCase);
            // Runs after the map is rebuilt, so each meta-entity's own update already sees the new
            // lookup.
            MetaEntities.ForEach(x =>
            {
                x.UpdateReferences2();
            });
        }

        // Add a MetaEntity
        public MetaEntity AddMetaEntity(string entityId, string entityName, bool isGridView, string defaultView, string defaultSubView)
        {
            MetaEntity MetaEntity;

            // Repeated calls with the same Id, in any letter case, return the first instance and
            // do not change its name or views. A null entityId makes the dictionary throw
            // ArgumentNullException.
            if (dicoMetaEntities.ContainsKey(entityId))
            {
                MetaEntity = GetMetaEntityById(entityId);
            }
            else
            {
                MetaEntity = new MetaEntity()
                {
                    Id = entityId,
                    Name = entityName,
                    IsGridView = isGridView,
                    DefaultView = defaultView,
                    DefaultSubView = defaultSubView
                };

                dicoMetaEntities.Add(entityId, MetaEntity);
                MetaEntities.Add(MetaEntity);
            }
            return MetaEntity;
        }

        // Get MetaEntity with a given Id
        public MetaEntity GetMetaEntityById(string id)
        {
            MetaEntity MetaEntity;
            // Leaves the result null when the Id is missing, and a null id throws
            // ArgumentNullException.
            dicoMetaEntities.TryGetValue(id, out MetaEntity);

            return MetaEntity;
        }

        // Get the entity definitions containing (visible only?)
        public IEnumerable<Tuple<MetaField, FieldValue>> GetEntityFieldDefinitions(Entity entity, bool visibleOnly = true)
        {
            // Callers must handle two outcomes: null for a null entity, and an empty sequence when
            // the meta-entity is unknown.
            if (entity == null)
            {
                return null;
            }

            var MetaEntity = GetMetaEntityById(entity.MetaEntityId);
            if (MetaEntity == null)
            {
                return Enumerable.Empty<Tuple<MetaField, FieldValue>>();
            }

            // Referencing definitions
            var result = MetaEntity.Fields.Select(def => new
            {
                def = def,
                v = entity.FieldValues.FirstOrDefault(i => i.Key == def.Id)
            }).Select(c => Tuple.Create(c.def, new FieldValue { id = c.v.Key, Value = c.v.Value }));

            // if visibleOnly is true, filter entities
            if (visibleOnly == true)
            {
                // Each definition appears once, in the order of MetaEntity.Fields. A definition
                // with no value still appears: FirstOrDefault yields a default pair, so its
                // FieldValue has a null id and a null Value. The key match here is exact, with
                // letter case counting.
                result = result.Where(t => t.Item1.Visible);
            }

            // Nothing runs until the caller enumerates the result.
            return result;
        }

        // Returns the list of the columns that can be displayed when showing the list of entities
        public IEnumerable<MetaField> GetColumns(string meta_entityId)
        {
            MetaEntityLayout layout = GetLayoutById(meta_entityId);
            MetaEntity MetaEntity = GetMetaEntityById(meta_entityId);

            if (MetaEntity == null)
            {
                return Enumerable.Empty<MetaField>();
            }

            // Labels are followed by Fields, and Join keeps that order. Ids with no matching
            // definition are dropped, and with no Distinct an Id in both lists is listed twice.
            // Example: Labels [name], Fields [city, name], both visible, gives name, city, name.
            return (layout?.Labels).Concat(layout?.Fields)
                                   .Join(
                                        MetaEntity.Fields,
                                        l => l,
                                        def => def.Id,
                                        (l, def) => new { l, def })
                                   .Where(c => c.def.Visible)
                                   .Select(c => c.def);
        }

        /// <summary>
        /// Inner joins drop any visible label whose entity has no value for it, unlike
        /// GetEntityFieldDefinitions, which keeps such fields with a null value.
        /// </summary>
        public IEnumerable<Tuple<MetaField, FieldValue>> GetEntityLabels(Entity entity, MetaEntityLayout layout = null)
        {
            if (entity == null)
            {
                return null;
            }

            if (layout == null)
            {
                layout = GetLayoutById(entity.MetaEntityId);
            }

            var MetaEntity = GetMetaEntityById(entity.MetaEntityId);

            if (MetaEntity == null)
            {
                return Enumerable.Empty<Tuple<MetaField, FieldValue>>();
            }

            // The join with FieldValues compares keys with the default string equality, so letter
            // case must match even though the dictionary itself ignores case.
            return layout?.Labels.Join(MetaEntity.Fields, l => l, def => def.Id, (l, def) => new { l, def })
                                 .Join(entity.FieldValues, c => c.l, v => v.Key, (c, v) => new { c, v })
                                 .Where(c => c.c.def.Visible)
                                 .Select(c => Tuple.Create(c.c.def, new FieldValue { id = c.v.Key, Value = c.v.Value }));
        }

        public IEnumerable<Tuple<MetaField, FieldValue>> GetEntityFields(Entity entity, MetaEntityLayout layout = null)
        {
            if (entity == null)
            {
                return null;
            }

            if (layout == null)
            {
                layout = GetLayoutById(entity.MetaEntityId);
            }

            var MetaEntity = GetMetaEntityById(entity.MetaEntityId);

            if (MetaEntity == null)
            {
                return Enumerable.Empty<Tuple<MetaField, FieldValue>>();
            }

            // Same three-way join as GetEntityLabels, over the layout's Fields instead of its
            // Labels.
            return layout.Fields.Join(MetaEntity.Fields, l => l, def => def.Id, (l, def) => new { l, def })
                                .Join(entity.FieldValues, c => c.l, v => v.Key, (c, v) => new { c, v })
                                .Where(c => c.c.def.Visible)
                                .Select(c => Tuple.Create(c.c.def, new FieldValue { id = c.v.Key, Value = c.v.Value }));
        }

        public IEnumerable<Tuple<MetaField, FieldValue>> GetEntityLabelsAndFields(Entity form, MetaEntityLayout layout = null)
        {
            if (form == null)
            {
                return null;
            }

            if (layout == null)
            {
                layout = GetLayoutById(form.MetaEntityId);
            }

            var MetaEntity = GetMetaEntityById(form.MetaEntityId);

            if (MetaEntity == null)
            {
                return Enumerable.Empty<Tuple<MetaField, FieldValue>>();
            }

            // Distinct keeps an Id that is in both Labels and Fields only once, in its label
            // position.
            return layout.Labels.Concat(layout.Fields).Distinct()
                .Join(MetaEntity.Fields, l => l, def => def.Id, (l, def) => new { l, def })
                .Join(form.FieldValues, c => c.l, v => v.Key, (c, v) => new { c, v })
                .Where(c => c.c.def.Visible)
                .Select(c => Tuple.Create(c.c.def, new FieldValue { id = c.v.Key, Value = c.v.Value }));
        }

        // Get the layout with a given ID
        public MetaEntityLayout GetLayoutById(string id)
        {
            // Layouts has no initializer, so it must be assigned before any lookup. The Id match
            // is exact.
            var layout = Layouts.FirstOrDefault(s => s.Id == id);

            if (layout == null)
            {
                // If no layout is found, builds a default one
                layout = new MetaEntityLayout();
                // The fallback is built afresh on each call and is not added to Layouts.
                layout.Color = "blue";
                layout.Id = id;
                layout.Icon = "picto_act";
            }

            return layout;
        }

        // Get add meta forms
        public IEnumerable<MetaForm> GetMainAddMetaForms()
        {
            // Keeps creation forms in which no item refers to a foreign entity. MetaForms, like
            // Layouts, must be assigned first.
            return MetaForms.Where(f => f.Items.All(i => i.ForeignEntity == null) && f.IsCreation());
        }

        // Get a MetaFormItem
        public IEnumerable<MetaFormCell> GetMetaFormCells(string meta_entity_id, string itemId)
        {
            var forms = MetaForms;

            // This is the only lookup that tolerates an unassigned MetaForms, and it returns null
            // rather than an empty sequence.
            if (forms == null)
            {
                return null;
            }

            return forms.Where(f => f.MetaEntityId == meta_entity_id)
                    .SelectMany(f => f.Items.Where(fi => fi.Field == itemId));
        }

        // Get form by unique id
        public MetaForm GetMetaFormByUniqueId(string uniqueId)
        {
            // Letter case is ignored through ToLower. A null uniqueId matches the first form whose
            // UniqueId is null.
            return MetaForms.FirstOrDefault(f => f.UniqueId?.ToLower() == uniqueId?.ToLower());
        }

        // Get a MetaForm
        public MetaForm GetMetaForm(string meta_entity_id, string formName)
        {
            // Should be prefixed with UniqueId (internal use only)

            return MetaForms.FirstOrDefault(f => f.UniqueId?.ToLower() == (meta_entity_id + "." + formName).ToLower());
        }

        // Get all MetaForm for a given type of entity
        public IEnumerable<MetaForm> GetMetaFormsForMetaEntity(string meta_entity_id, string split_id = null)
        {
            // A form qualifies in two ways: it is a creation form with an item whose ForeignEntity
            // is this meta-entity, or it is an edition or deletion form of this meta-entity that
            // fits the split. Creation forms whose only link is their own MetaEntityId are not
            // returned.
            return MetaForms.Where(f =>
            {
                // Filter out sub forms
                if (f.Items.Any(i => i.ForeignEntity == meta_entity_id) && f.IsCreation())
                {
                    return true;
                }

                if (f.MetaEntityId == meta_entity_id)
                {
                    if (f.IsEdition() || f.IsDeletion())
                    {
                        // A form with no splits suits every split. Otherwise split_id must be
                        // listed: with Splits [A], a call for A passes, while a null split_id is
                        // excluded.
                        return f.Splits.Count == 0 || f.Splits.Contains(split_id);
                    }
                }

                return false;
            });
        }
    }
}
