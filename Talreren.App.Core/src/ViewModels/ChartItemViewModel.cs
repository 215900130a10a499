using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Talreren.App.Core.Model;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// One record as a chart point: X is the value of the chart's X field, Y the number in its Y
    /// field.
    /// </summary>
    public class ChartItemViewModel
    {
        public string X;
        public double Y;
        public string format;
        public EntityViewModel entityViewModel;
        public Color Color;

        public ChartItemViewModel(EntityViewModel entity, ChartEntity chart)
        {
            entityViewModel = entity;
            X = entity.Model.GetFieldValue(chart.X) ?? string.Empty;
            double.TryParse(entity.Model.GetFieldValue(chart.Y), NumberStyles.Any, CultureInfo.InvariantCulture, out Y);
            format = entity.Metadata?.GetMetaEntityById(entity.Model.MetaEntityId)?.GetField(chart.Y)?.Format;
            Color = string.IsNullOrEmpty(entity.Color) ? Color.Default : Color.FromHex(entity.Color);
        }
    }

    /// <summary>
    /// The records that share one X value: one bar, line point or pie slice.
    /// </summary>
    public class GroupChartItemViewModel : TalrerenViewModelBase
    {
        public string X { get; set; }
        public double Y { get; set; }
        public string Format { get; set; }
        public EntityViewModel[] EntityViewModels { get; set; }
        public Color Color { get; set; }

        public string Label => X;

        public string FormattedValue => string.IsNullOrEmpty(Format) ? Y.ToString(CultureInfo.CurrentCulture) : Y.ToString(Format, CultureInfo.CurrentCulture);

        /// <summary>
        /// Opens the point's record; with several, asks which.
        /// </summary>
        public ICommand ShowCommand => new Command(async () =>
        {
            var chosen = EntityViewModels.FirstOrDefault();
            if (EntityViewModels.Length > 1)
            {
                Page = Page ?? chosen.Page;
                var title = await DisplayActionSheet(X, Resx.AppResources.Cancel, null, EntityViewModels.Select(x => x.Title).ToArray());
                chosen = EntityViewModels.FirstOrDefault(x => x.Title == title);
            }
            chosen?.ShowCommand.Execute(null);
        });
    }
}
