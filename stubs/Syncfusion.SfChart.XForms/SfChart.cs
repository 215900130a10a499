// Stand-in for Syncfusion SfChart (not served): a chart that keeps its axes and series, builds each series' points from its items, and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// This draws nothing: axes, series, markers and colours are only stored. A tap on a point
    /// reaches the chart only through SendSelection.
    /// </summary>
    public class SfChart : View
    {
        public static readonly BindableProperty EnableSeriesSelectionProperty =
            BindableProperty.Create(nameof(EnableSeriesSelection), typeof(bool), typeof(SfChart), false,
                propertyChanged: (b, o, n) => ((SfChart)b).OnEnableSeriesSelectionChanged((bool)n));

        private ChartAxis primaryAxis;
        private ChartAxis secondaryAxis;

        public SfChart()
        {
            Series.CollectionChanged += (s, e) => PassBindingContext();
            ChartBehaviors.CollectionChanged += (s, e) => PassBindingContext();
        }

        public event EventHandler<ChartSelectionEventArgs> SelectionChanged;

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();

        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();

        public ChartAxis PrimaryAxis
        {
            get => primaryAxis;
            set
            {
                primaryAxis = value;
                PassBindingContext();
            }
        }

        public ChartAxis SecondaryAxis
        {
            get => secondaryAxis;
            set
            {
                secondaryAxis = value;
                PassBindingContext();
            }
        }

        public bool EnableSeriesSelection
        {
            get => (bool)GetValue(EnableSeriesSelectionProperty);
            set => SetValue(EnableSeriesSelectionProperty, value);
        }

        // The tooltip that the last tap on a point showed: its series' TooltipTemplate over the point's item.
        public View Tooltip { get; private set; }

        // The platform reports a tap on a data point through this: it shows the point's tooltip when the series
        // has one and the chart a tooltip behavior, and selects the point when selection is enabled.
        public void SendSelection(ChartSeries series, int dataPointIndex)
        {
            // A tooltip appears here only when the series has a TooltipTemplate and the chart
            // holds a ChartTooltipBehavior. The library shows a default tooltip with the point's y
            // value as soon as EnableTooltip is set, without any template.
            if (series.EnableTooltip && series.TooltipTemplate != null && ChartBehaviors.OfType<ChartTooltipBehavior>().Any())
            {
                Tooltip = series.TooltipTemplate.CreateContent() as View;
                if (Tooltip != null)
                {
                    Tooltip.BindingContext = (series.ItemsSource ?? Array.Empty<object>()).Cast<object>().ElementAtOrDefault(dataPointIndex);
                    Tooltip.Parent = this;
                }
            }
            if (!EnableSeriesSelection)
            {
                return;
            }
            series.SelectedDataPointIndex = dataPointIndex;
            SelectionChanged?.Invoke(this, new ChartSelectionEventArgs(series, dataPointIndex));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            PassBindingContext();
        }

        private void OnEnableSeriesSelectionChanged(bool enabled)
        {
            if (!enabled)
            {
                foreach (var series in Series)
                {
                    series.SelectedDataPointIndex = -1;
                }
            }
        }

        // Axes, series and behaviors bind against the chart's binding context.
        private void PassBindingContext()
        {
            var parts = new BindableObject[] { PrimaryAxis, SecondaryAxis }.Concat(Series).Concat(ChartBehaviors);
            foreach (var part in parts.Where(p => p != null))
            {
                SetInheritedBindingContext(part, BindingContext);
            }
        }
    }

    public class ChartBehavior : BindableObject
    {
    }

    public class ChartTooltipBehavior : ChartBehavior
    {
        /// <summary>
        /// Duration is kept but never read here, so a tooltip made by SendSelection is not hidden
        /// when the duration runs out, as it is in the library.
        /// </summary>
        public int Duration { get; set; }
    }

    public class ChartAxis : BindableObject
    {
        private ChartAxisTitle title;

        public ChartAxisTitle Title
        {
            get => title;
            set
            {
                title = value;
                if (title != null)
                {
                    SetInheritedBindingContext(title, BindingContext);
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Title != null)
            {
                SetInheritedBindingContext(Title, BindingContext);
            }
        }
    }

    public class CategoryAxis : ChartAxis
    {
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public class ChartAxisTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartAxisTitle), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null,
                propertyChanged: (b, o, n) => ((ChartSeries)b).SelectedDataPointIndex = -1);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        public bool EnableTooltip { get; set; }

        public DataTemplate TooltipTemplate { get; set; }

        public ChartDataMarker DataMarker { get; set; }

        // -1 when no point is selected.
        public int SelectedDataPointIndex { get; set; } = -1;

        // The series' points, read from each item through XBindingPath and YBindingPath;
        // while a point is selected, only that point.
        public IEnumerable<ChartDataPoint> GetChartDataPoints()
        {
            var points = (ItemsSource ?? Array.Empty<object>()).Cast<object>().Select(ToPoint).ToList();
            // Selecting a point narrows the result to that single point. In the library, selecting
            // a point highlights it and the series keeps all its points.
            if (SelectedDataPointIndex >= 0 && SelectedDataPointIndex < points.Count)
            {
                return new[] { points[SelectedDataPointIndex] };
            }
            return points;
        }

        private ChartDataPoint ToPoint(object item)
        {
            var y = Read(item, YBindingPath);
            return new ChartDataPoint(Read(item, XBindingPath), y == null ? 0 : Convert.ToDouble(y));
        }

        private static object Read(object item, string path)
        {
            return path == null ? null : item?.GetType().GetProperty(path)?.GetValue(item);
        }
    }

    public class ColumnSeries : ChartSeries
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(ColumnSeries), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public DataMarkerPosition DataMarkerPosition { get; set; }
    }

    public class LineSeries : ChartSeries
    {
    }

    public class PieSeries : ChartSeries
    {
        public DataMarkerPosition DataMarkerPosition { get; set; }

        public bool ExplodeOnTouch { get; set; }
    }

    public class ChartDataMarker
    {
        public DataMarkerLabelStyle LabelStyle { get; set; }

        public DataTemplate LabelTemplate { get; set; }

        public LabelContent LabelContent { get; set; }
    }

    public class DataMarkerLabelStyle
    {
        public DataMarkerLabelPosition LabelPosition { get; set; }
    }

    public class ChartDataPoint
    {
        public ChartDataPoint(object xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public object XValue { get; }

        public double YValue { get; }
    }

    public class ChartSelectionEventArgs : EventArgs
    {
        public ChartSelectionEventArgs(ChartSeries selectedSeries, int selectedDataPointIndex)
        {
            SelectedSeries = selectedSeries;
            SelectedDataPointIndex = selectedDataPointIndex;
        }

        public ChartSeries SelectedSeries { get; }

        public int SelectedDataPointIndex { get; }
    }

    public enum DataMarkerPosition
    {
        Center,
        OutsideExtended
    }

    public enum DataMarkerLabelPosition
    {
        Auto,
        Outer
    }

    public enum LabelContent
    {
        YValue,
        Percentage
    }
}
