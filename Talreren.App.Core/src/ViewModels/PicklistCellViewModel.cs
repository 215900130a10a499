/*
 * View model for a picklist or dynamic form cell. It keeps the stored value, a '|'-separated list
 * of choice Ids or dynamic identifiers, in step with observable selection collections. Those
 * collections are built lazily from the value on first read, drop entries that do not resolve, and
 * write Value back on every change. Dynamic choices come from local data in the constructor, or
 * from the service in LoadDynamics for entities listed in metadata.DynamicEntities. When every
 * dynamic choice fills only Value0, ForcePickList treats the cell as a plain picklist of Value0
 * strings.
 */
using Talreren.App.Core.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Talreren.App.Core.PlatformSpecific;

namespace Talreren.App.Core.ViewModels
{
    public class PicklistCellViewModel : FormCellViewModel
    {
        public ObservableRangeCollection<string> Choices { get; private set; } = new ObservableRangeCollection<string>();
        public ObservableRangeCollection<string> _SelectedChoices;
        /// <summary>
        /// In forced mode each segment is matched to a dynamic choice by DynamicIdentifier and
        /// shown as its Value0. Otherwise each Id maps to its choice Value. Example: value "a|c"
        /// with choices a:"Red", b:"Blue" gives ["Red", null], then ["Red"]. A collection assigned
        /// through the setter gets no handler from this class.
        /// </summary>
        public ObservableRangeCollection<string> SelectedChoices 
        {
            get
            {
                if (_SelectedChoices is null)
                {
                    _SelectedChoices = new ObservableRangeCollection<string>((this.ForcePickList ? value?.Split('|').Select(s => DynamicChoices?.FirstOrDefault(c => c.DynamicIdentifier == s.Trim())).Select(x => x?.Value0) : value?.Trim('|',' ').Split('|').Select(s => item.Choices?.FirstOrDefault(c => c.Id == s.Trim())?.Value)) ?? Enumerable.Empty<string>());
                    // Unresolved entries are removed before the handler is attached, so these
                    // removals do not rewrite Value.
                    foreach (var v in _SelectedChoices.ToList()) { if (v == null) { _SelectedChoices.Remove(v); } }
                    _SelectedChoices.CollectionChanged += _SelectedChoices_CollectionChanged;
                }
                return _SelectedChoices;        
            }
            set
            {
                _SelectedChoices = value;
            }
        }

        /// <summary>
        /// Maps each display string back to its identifier and joins with '|'. A string with no
        /// match leaves an empty segment, so ["Red","X"] gives "a|". An empty selection sets Value
        /// to null.
        /// </summary>
        private void _SelectedChoices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ForcePickList)
            {
                var v = string.Join("|", (sender as IEnumerable<string>).Select(s => DynamicChoices?.FirstOrDefault(c => c.Value0 == s.Trim())?.DynamicIdentifier));
                this.Value = string.IsNullOrWhiteSpace(v) ? null : v;
            }
            else
            {
                var v = string.Join("|", (sender as IEnumerable<string>).Select(s => item.Choices?.FirstOrDefault(c => c.Value == s.Trim())?.Id));
                this.Value = string.IsNullOrWhiteSpace(v) ? null : v;

            }
        }

        public ObservableRangeCollection<EntityViewModel> Entities { get; set; } = new ObservableRangeCollection<EntityViewModel>();
        public IEnumerable<EntityViewModel> DynamicChoices { get; private set; }

        public ObservableRangeCollection<EntityViewModel> _SelectedDynamicChoices;
        public ObservableRangeCollection<EntityViewModel> SelectedDynamicChoices 
        {
            get
            {
                if (_SelectedDynamicChoices is null)
                {
                    // Unlike SelectedChoices, the value is not trimmed of leading or trailing '|'
                    // before splitting.
                    _SelectedDynamicChoices = new ObservableRangeCollection<EntityViewModel>(this.value?.Split('|').Select(s => DynamicChoices?.FirstOrDefault(c => c.DynamicIdentifier == s.Trim())) ?? Enumerable.Empty<EntityViewModel>());
                    foreach (var v in _SelectedDynamicChoices.ToList()) { if (v == null) { _SelectedDynamicChoices.Remove(v); } }
                    _SelectedDynamicChoices.CollectionChanged += _SelectedDynamicChoices_CollectionChanged;
                }
                return _SelectedDynamicChoices;
            }
            set
            {
                _SelectedDynamicChoices = value;
            }
        }
        private void _SelectedDynamicChoices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Example: entities with identifiers "x" and "y" give "x|y"; no entities give null.
            var v = string.Join("|", (sender as IEnumerable<EntityViewModel>).Select(s => s.DynamicIdentifier));
            this.Value = string.IsNullOrWhiteSpace(v) ? null : v;
        }
        public bool ForcePickList { get; private set; }
        /// <summary>
        /// Forced mode reports "picklist" so the cell is handled as a simple list of strings.
        /// </summary>
        public override string Type
        {
            get
            {
                if (ForcePickList)
                {
                    return "picklist";
                }
                return item.Type;
            }
        }
        public override bool IsNullable => base.IsNullable || item.Min == 0;
        /// <summary>
        /// True when no maximum is specified or the maximum allows more than one.
        /// </summary>
        public override bool IsMultipleChoice => !item.MaxSpecified || item.Max > 1;

        public PicklistCellViewModel(MetadataContainer metadata, DataContainer data, Entity form, MetaFormCell item, FormPageViewModel page) : base(metadata, data, form, item, page)
        {
            // With no original value and exactly one choice, that choice's Id is preselected.
            if (string.IsNullOrEmpty(originalValue) && item.Type.ToLower() == "picklist"
                && item.Choices != null
                && item.Choices.Count() == 1)
            {
                this.value = item.Choices[0].Id;
            }

            this.Choices.ReplaceRange(item.Choices?.Select(c => c.Value?.Trim()).ToList());

            // Entities listed in metadata.DynamicEntities are skipped here and loaded from the
            // service by LoadDynamics.
            if (item.Type.ToLower() == "dynamic" && !metadata.DynamicEntities.Contains(item.Dyn_entity))
            {
                DynamicChoices = data
                    ?.Entities
                    .Where(x => x.MetaEntityId == item.Dyn_entity)
                    .Select(f => EntityViewModel.CreateDynamic(f, metadata, data, item.Dyn_name, item.Dyn_identifier))
                    .ToArray();
                this.Entities.ReplaceRange(DynamicChoices);
                TryForcePickList();
                if (this.ForcePickList)
                {
                    this.Choices.ReplaceRange(DynamicChoices.Select(x => x.Value0).ToList());
                }
            }
        }

        public void TryForcePickList()
        {
            // An empty DynamicChoices array passes this test, so it also forces pick list mode.
            ForcePickList = DynamicChoices != null && 
                        !DynamicChoices.Any(d => string.IsNullOrWhiteSpace(d.Value0) || !string.IsNullOrWhiteSpace(d.Value1) || !string.IsNullOrWhiteSpace(d.Value2) || !string.IsNullOrWhiteSpace(d.Value3));
        }

        /// <summary>
        /// The selection collections resolve against DynamicChoices only on first read. Reading
        /// them before this completes leaves them built without these choices. A null service
        /// result gives empty Entities and no forced mode.
        /// </summary>
        public async Task LoadDynamics(MetadataContainer metadata)
        {
            if (metadata.DynamicEntities.Contains(item.Dyn_entity))
            {
                DynamicChoices = (
                    await AllServices.MainService.GetDynamicsAsync(item.Dyn_entity)
                ).Result?.Entities?.Select(f => EntityViewModel.CreateDynamic(f, metadata, null, item.Dyn_name, item.Dyn_identifier)).ToArray();
                this.Entities.ReplaceRange(DynamicChoices ?? Enumerable.Empty<EntityViewModel>());
                TryForcePickList();
                if (this.ForcePickList)
                {
                    this.Choices.ReplaceRange(DynamicChoices.Select(x => x.Value0).ToList());
                }
            }

        }




    }
}
