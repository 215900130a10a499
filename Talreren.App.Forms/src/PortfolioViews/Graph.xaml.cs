/*
 * Shows one of three Syncfusion charts (bar `chart`, line `lineChart`, pie `pieChart`) and
 * switches between them. Which chart is visible follows SelectedSubView, which is bound two-way to
 * the binding context's property of the same name and routes its changes through
 * ToggleScheduleView; the three toggle buttons call that method directly. ToggleScheduleView is
 * where chart visibility and the border colours marking the active button are set. On UWP and WPF,
 * tapping a chart point runs the ShowCommand of the matching GroupChartItemViewModel.
 */
using Talreren.App.Core.ViewModels;
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms.PortfolioViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Graph : StackLayout
    {
        /// <summary>
        /// The active view's button gets DisabledColor as its border, and the other two get
        /// EnabledColor.
        /// </summary>
        static readonly Color EnabledColor = Color.LightGray;
        static readonly Color DisabledColor = Color.FromHex("#00a1f2");
        /// <summary>
        /// Two-way by default, so a value set here also flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedSubViewProperty = BindableProperty
            .Create(
                propertyName: nameof(SelectedSubView),
                returnType: typeof(SubViewType),
                declaringType: typeof(Graph),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnSelectedSubViewChanged);

        public SubViewType SelectedSubView
        {
            get { return (SubViewType)GetValue(SelectedSubViewProperty); }
            set { SetValue(SelectedSubViewProperty, value); }
        }

        static void OnSelectedSubViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null or non-SubViewType value fails the pattern match, and the charts are left as
            // they are.
            if (bindable is Graph graph && newValue is SubViewType subViewType)
            {
                graph.ToggleSelectedSubView();
            }
        }

        void ToggleSelectedSubView()
        {
            ToggleScheduleView(SelectedSubView);
        }

        public Graph()
        {
            InitializeComponent();
            // Binds to a property named SelectedSubView on whatever BindingContext is set later,
            // so the source must expose that name.
            this.SetBinding(SelectedSubViewProperty, nameof(SelectedSubView));

            #region WORK-AROUND
            //Workaround to implement Selection Changed event in UWP platform.
            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "WPF")
            {
                chart.EnableSeriesSelection = true;
                lineChart.EnableSeriesSelection = true;
                pieChart.EnableSeriesSelection = true;

                chart.SelectionChanged += Chart_SelectionChanged;
                lineChart.SelectionChanged += Chart_SelectionChanged;
                pieChart.SelectionChanged += Chart_SelectionChanged;
            }
            #endregion
            // Marks the bar button as active before any SubView change arrives.
            button_toggle_bar.BorderColor = DisabledColor;
        }

        /// <summary>
        /// Its setter is internal, so only this assembly can assign it.
        /// </summary>
        public EntityListPage Page { get; internal set; }

        private void Chart_SelectionChanged(object sender, ChartSelectionEventArgs args)
        {
            // Runs only when the selected series has points, and opens the selected one. The
            // selection is reset below either way, so the same point can be tapped again.
            if (args.SelectedSeries?.GetChartDataPoints().Any() == true)
            {
                // ElementAtOrDefault returns null for an index outside the points, for example -1,
                // so no view model is looked up.
                var dataPoint = args.SelectedSeries.GetChartDataPoints().ElementAtOrDefault(args.SelectedDataPointIndex);
                if (dataPoint != null)
                {
                    // The view model is matched by value, not by index. A point with XValue
                    // "Equity" and YValue 120 selects the first item with X "Equity" and Y 120, so
                    // duplicate pairs always resolve to the earliest one.
                    var groupChartItemViewModel = (args.SelectedSeries.ItemsSource as IEnumerable<GroupChartItemViewModel>)
                                                   .FirstOrDefault(x => x.X == (string)dataPoint.XValue && x.Y == dataPoint.YValue);
                    if (groupChartItemViewModel != null)
                    {
                        groupChartItemViewModel.ShowCommand.Execute(null);
                    }
                }
            }
            //Disable and enable the series Selection to reset behavior.
            ((SfChart)sender).EnableSeriesSelection = false;
            ((SfChart)sender).EnableSeriesSelection = true;
        }

        /// <summary>
        /// The click handlers change only visibility and borders; SelectedSubView keeps its value.
        /// </summary>
        private void Toggle_Graph_Curve_Clicked(object sender, EventArgs e)
        {
            ToggleScheduleView(SubViewType.Curve);
        }

        private void Toggle_Graph_Bar_Clicked(object sender, EventArgs e)
        {
            ToggleScheduleView(SubViewType.Bar);
        }

        private void Toggle_Graph_Diagram_Clicked(object sender, EventArgs e)
        {
            ToggleScheduleView(SubViewType.Diagram);
        }

        /// <summary>
        /// Each branch shows exactly one chart and gives only its button DisabledColor. A value
        /// matching no branch changes nothing.
        /// </summary>
        public void ToggleScheduleView(SubViewType subView)
        {
            if (subView == SubViewType.Bar)
            {
                chart.IsVisible = true;
                pieChart.IsVisible = false;
                lineChart.IsVisible = false;

                button_toggle_bar.BorderColor = DisabledColor;
                button_toggle_curve.BorderColor = EnabledColor;
                button_toggle_diagram.BorderColor = EnabledColor;
            }
            else if (subView == SubViewType.Curve)
            {
                chart.IsVisible = false;
                pieChart.IsVisible = false;
                lineChart.IsVisible = true;

                button_toggle_bar.BorderColor = EnabledColor;
                button_toggle_curve.BorderColor = DisabledColor;
                button_toggle_diagram.BorderColor = EnabledColor;
            }
            else if (subView == SubViewType.Diagram)
            {
                chart.IsVisible = false;
                pieChart.IsVisible = true;
                lineChart.IsVisible = false;

                button_toggle_bar.BorderColor = EnabledColor;
                button_toggle_curve.BorderColor = EnabledColor;
                button_toggle_diagram.BorderColor = DisabledColor;
            }
        }
    }
}
