using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Talreren.App.Core.Model;
using Talreren.App.Core.Resx;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// One cell of a form, edited as text unless a subclass says otherwise. value is the raw
    /// stored value ("|"-joined for several choices) and originalValue the one the form opened
    /// with; the page is told of every change so conditional cells can come and go.
    /// </summary>
    public class FormCellViewModel : TalrerenViewModelBase
    {
        protected readonly MetadataContainer metadata;
        protected readonly DataContainer data;
        protected readonly Entity entity;
        protected readonly FormPageViewModel page;
        private bool invalid;

        public MetaFormCell item;
        public string value;
        public string originalValue;

        public FormCellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page)
        {
            this.metadata = metadata;
            this.data = data;
            this.entity = entity;
            this.item = item;
            this.page = page;

            // An edition form starts from the record's own value. A creation form started on a
            // record of the item's ForeignEntity is linked to it through that record's
            // ForeignField; any other creation starts from the default value.
            string initial = null;
            if (entity != null)
            {
                if (page?.form?.IsCreation() != true)
                {
                    initial = entity.GetFieldValue(item.Field);
                }
                else if (item.ForeignEntity != null && string.Equals(entity.MetaEntityId, item.ForeignEntity, StringComparison.OrdinalIgnoreCase))
                {
                    initial = entity.GetFieldValue(item.ForeignField);
                }
            }
            originalValue = value = initial ?? item.DefaultValue;
        }

        public string Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                {
                    return;
                }
                this.value = value;
                invalid = false;
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged(nameof(Modified));
                RaisePropertyChanged(nameof(BorderColor));
                page?.OnModified();
            }
        }

        public virtual string Type => item.Type;

        public virtual bool IsNullable => item.Nullable;

        public virtual bool IsMultipleChoice => false;

        public bool IsNumber => string.Equals(item.Format, "NUMBER", StringComparison.OrdinalIgnoreCase)
            || string.Equals(item.Format, "CURRENCY", StringComparison.OrdinalIgnoreCase);

        public bool IsPhone => string.Equals(item.Format, "PHONE", StringComparison.OrdinalIgnoreCase);

        public bool IsText => !IsNumber && !IsPhone;

        public string Label => item.Label;

        /// <summary>
        /// The longest text allowed; no limit when the metadata gives no max.
        /// </summary>
        public int Max => item.MaxSpecified ? item.Max : int.MaxValue;

        public bool MultiLine => item.MultiLine;

        public bool Hidden => item.Hidden;

        public bool ReadOnly => item.ReadOnly;

        public int Index { get; set; }

        public FormCellViewModel ParentCell { get; set; }

        /// <summary>
        /// Null and empty count as the same value, so clearing a field that had none is no change.
        /// </summary>
        public bool Modified => (value ?? string.Empty) != (originalValue ?? string.Empty);

        /// <summary>
        /// Red after a failed check, until the value changes.
        /// </summary>
        public Color BorderColor => invalid ? Color.Red : Color.Transparent;

        /// <summary>
        /// The value as the record shows it (choice text, Yes/No, formatted date), when the field
        /// is known to the record type; the raw value otherwise.
        /// </summary>
        public string ReadOnlyValue
        {
            get
            {
                var entityId = page?.form?.MetaEntityId ?? entity?.MetaEntityId;
                var def = entityId == null ? null : metadata?.GetMetaEntityById(entityId)?.GetField(item.Field);
                if (def == null)
                {
                    return value;
                }
                return metadata.GetLabel(data, entityId, def, new FieldValue { id = item.Field, Value = value });
            }
        }

        /// <summary>
        /// Shown when there is no parent cell, or when the parent is shown and its value matches
        /// ParentCellValue under Operator (=, !=, &lt;, &lt;=, &gt;, &gt;=; = when absent). A
        /// parent with several values matches "=" when one of them does.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (ParentCell == null || ParentCell == this)
                {
                    return true;
                }
                if (!ParentCell.IsEnabled)
                {
                    return false;
                }

                var expected = item.ParentCellValue?.Trim() ?? string.Empty;
                var parts = (ParentCell.value ?? string.Empty).Split('|').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
                var equal = parts.Length == 0 ? expected.Length == 0 : parts.Any(p => string.Equals(p, expected, StringComparison.OrdinalIgnoreCase));
                switch (item.Operator?.Trim())
                {
                    case "!=":
                    case "<>":
                        return !equal;
                    case "<":
                        return parts.Length == 1 && Compare(parts[0], expected) < 0;
                    case "<=":
                        return parts.Length == 1 && Compare(parts[0], expected) <= 0;
                    case ">":
                        return parts.Length == 1 && Compare(parts[0], expected) > 0;
                    case ">=":
                        return parts.Length == 1 && Compare(parts[0], expected) >= 0;
                    default:
                        return equal;
                }
            }
        }

        /// <summary>
        /// Numbers compare by value, anything else as text.
        /// </summary>
        private static int Compare(string a, string b)
        {
            if (decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out var x)
                && decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out var y))
            {
                return x.CompareTo(y);
            }
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shows the first problem in an alert and marks the cell; true when there is none.
        /// </summary>
        public async Task<bool> CheckValidity()
        {
            var message = GetError();
            invalid = message != null;
            RaisePropertyChanged(nameof(BorderColor));
            if (message != null)
            {
                await DisplayAlert(AppResources.Warning, message, AppResources.Ok);
            }
            return message == null;
        }

        /// <summary>
        /// An empty value is refused only when the cell is not nullable. For choices Min and Max
        /// count the choices; for numbers they bound the value (a Min of 0 is no bound); for text
        /// they bound its length. The number is read as ToItemData reads it.
        /// </summary>
        private string GetError()
        {
            if (IsMultipleChoice || this is PicklistCellViewModel)
            {
                var count = (value ?? string.Empty).Split('|').Count(v => !string.IsNullOrWhiteSpace(v));
                if (count == 0)
                {
                    return IsNullable ? null : string.Format(AppResources.FieldRequired, Label);
                }
                if (count < item.Min)
                {
                    return string.Format(AppResources.FieldMinimumChoices, Label, item.Min);
                }
                if (item.MaxSpecified && count > item.Max)
                {
                    return string.Format(AppResources.FieldMaximumChoices, Label, item.Max);
                }
                return null;
            }

            var text = value?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return IsNullable ? null : string.Format(AppResources.FieldRequired, Label);
            }
            if (IsNumber)
            {
                if (!decimal.TryParse(text, out var number))
                {
                    return string.Format(AppResources.FieldNotANumber, Label);
                }
                if (item.Min != 0 && number < item.Min)
                {
                    return string.Format(AppResources.FieldMinimum, Label, item.Min);
                }
                if (item.MaxSpecified && number > item.Max)
                {
                    return string.Format(AppResources.FieldMaximum, Label, item.Max);
                }
                return null;
            }
            if (text.Length < item.Min)
            {
                return string.Format(AppResources.FieldMinimumLength, Label, item.Min);
            }
            if (item.MaxSpecified && text.Length > item.Max)
            {
                return string.Format(AppResources.FieldMaximumLength, Label, item.Max);
            }
            return null;
        }

        /// <summary>
        /// After a save: the value becomes the original one, and an edited record keeps it until
        /// the mind map is loaded again.
        /// </summary>
        public void Apply()
        {
            originalValue = value;
            if (entity != null && item.Field != null && page?.form?.IsEdition() == true)
            {
                entity.FieldValues[item.Field] = value;
            }
            RaisePropertyChanged(nameof(Modified));
        }
    }
}
