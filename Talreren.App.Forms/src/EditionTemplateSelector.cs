/*
 * Two data template selectors pick the editor template for each form cell view model: first by the
 * read-only flag, then by concrete cell type, then by the multi-line flag. Both apply the same
 * rules and differ only in which set of template properties they return. Those properties are
 * assigned from outside, and any unset one makes the selector return null for that case.
 */
using Xamarin.Forms;
using Talreren.App.Core.Model;
using Talreren.App.Core.ViewModels;

using Rg.Plugins.Popup.Animations;

using Talreren.App.Forms.Common;

namespace Talreren.App.Forms
{
    public class EditionTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var param = item as FormCellViewModel;

            // Items of any other type, or null, get no template.
            if (param == null)
                return null;


            // Read-only is checked before any type test, so a read-only cell of any kind, picklist
            // or date alike, uses ReadOnlyTemplate.
            if (param.ReadOnly)
                return ReadOnlyTemplate;

            // Type tests run in order and the first match wins, so a cell type that derives from
            // one listed earlier gets the earlier template.
            if (param is TimeCellViewModel)
                return TimeTemplate;
            if (param is DateTimeCellViewModel)
                return DateTimeTemplate;
            if (param is DateCellViewModel)
                return DateTemplate;
            // Type is compared case-insensitively: "Dynamic" or "DYNAMIC" picks DynamicTemplate,
            // while null or any other value picks PickListTemplate.
            if (param is PicklistCellViewModel p)
                return p.Type?.ToLower() == "dynamic" ? DynamicTemplate : PickListTemplate;
            if (param is RatingCellViewModel)
                return RatingTemplate;
            if (param is BooleanCellViewModel)
                return BooleanTemplate;
            if (param is CaptureCellViewModel)
                return CaptureTemplate;
            if (param is Image64CellViewModel)
                return SignTemplate;
            if (param is ScanCellViewModel)
                return ScanTemplate;

            
            // Any FormCellViewModel not matched above, including the base type itself, falls back
            // to a text box chosen by MultiLine.
            return param.MultiLine ? MultiLineTextBoxTemplate : TextBoxTemplate;
        }

        public DataTemplate TextBoxTemplate { get; set; }
        public DataTemplate MultiLineTextBoxTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate TimeTemplate { get; set; }
        public DataTemplate DateTimeTemplate { get; set; }
        public DataTemplate PickListTemplate { get; set; }
        public DataTemplate DynamicTemplate { get; set; }
        public DataTemplate RatingTemplate { get; set; }
        public DataTemplate BooleanTemplate { get; set; }
        public DataTemplate CaptureTemplate { get; set; }
        public DataTemplate SignTemplate { get; set; }
        public DataTemplate ScanTemplate { get; set; }
        public DataTemplate ReadOnlyTemplate { get; set; }
    }

    /// <summary>
    /// Uses the same selection order as EditionTemplateSelector but returns the properties suffixed
    /// 2, so a list can be given a different set of templates.
    /// </summary>
    public class EditionTemplateSelector2 : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var param = item as FormCellViewModel;

            if (param == null)
                return null;


            if (param.ReadOnly)
                return ReadOnlyTemplate2;

            if (param is TimeCellViewModel)
                return TimeTemplate2;
            if (param is DateTimeCellViewModel)
                return DateTimeTemplate2;
            if (param is DateCellViewModel)
                return DateTemplate2;
            if (param is PicklistCellViewModel p)
                return p.Type?.ToLower() == "dynamic" ? DynamicTemplate2 : PickListTemplate2;
            if (param is RatingCellViewModel)
                return RatingTemplate2;
            if (param is BooleanCellViewModel)
                return BooleanTemplate2;
            if (param is CaptureCellViewModel)
                return CaptureTemplate2;
            if (param is Image64CellViewModel)
                return SignTemplate2;
            if (param is ScanCellViewModel)
                return ScanTemplate2;


            return param.MultiLine ? MultiLineTextBoxTemplate2 : TextBoxTemplate2;
        }

        public DataTemplate TextBoxTemplate2 { get; set; }
        public DataTemplate MultiLineTextBoxTemplate2 { get; set; }
        public DataTemplate DateTemplate2 { get; set; }
        public DataTemplate TimeTemplate2 { get; set; }
        public DataTemplate DateTimeTemplate2 { get; set; }
        public DataTemplate PickListTemplate2 { get; set; }
        public DataTemplate DynamicTemplate2 { get; set; }
        public DataTemplate RatingTemplate2 { get; set; }
        public DataTemplate BooleanTemplate2 { get; set; }
        public DataTemplate CaptureTemplate2 { get; set; }
        public DataTemplate SignTemplate2 { get; set; }
        public DataTemplate ScanTemplate2 { get; set; }
        public DataTemplate ReadOnlyTemplate2 { get; set; }
    }

}
