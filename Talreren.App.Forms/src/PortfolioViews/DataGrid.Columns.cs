using System;
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;
using Talreren.App.Core.Model;
using Talreren.App.Core.ViewModels;

namespace Talreren.App.Forms.PortfolioViews
{
    public partial class DataGrid
    {
        /// <summary>
        /// Wider than this, a column whose values run past 170 characters is cut to it.
        /// </summary>
        private const double LimitedColumnWidth = 300;

        /// <summary>
        /// One column per metadata field: the field's name as header, its value from the row's
        /// Values, formatted for its type the way DataGrid2 does.
        /// </summary>
        private GridColumn InitColumn(MetaField field)
        {
            var column = new GridTemplateColumn();
            column.HeaderText = field.DisplayName;
            column.MappingName = nameof(DynamicModel.Values) + "[" + field.Id + "]";
            if (ViewModel.LimitColumnWidth(field.Id))
            {
                column.Width = LimitedColumnWidth;
            }

            column.CellTemplate = new DataTemplate(() =>
            {
                var label = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Padding = new Thickness(2, 0, 2, 0),
                };
                label.BindingContextChanged += (s, e) =>
                {
                    var model = label.BindingContext as DynamicModel;
                    object value = null;
                    model?.Values.TryGetValue(field.Id, out value);
                    label.Text = FormatValue(field, value);
                };
                return label;
            });
            return column;
        }

        /// <summary>
        /// Type names match in any case; a date format applies only to a DateTime, and a double
        /// uses the field's own format string.
        /// </summary>
        private static string FormatValue(MetaField field, object val)
        {
            var type = field.Type?.ToLower();
            if (type == "datetime" && val is DateTime dateTime)
                return dateTime.ToString("f");
            if (type == "date" && val is DateTime date)
                return date.ToString("D");
            if (type == "time" && val is DateTime time)
                return time.ToString("t");
            if (val is double d)
                return d.ToString(field.Format);
            return val?.ToString();
        }
    }
}
