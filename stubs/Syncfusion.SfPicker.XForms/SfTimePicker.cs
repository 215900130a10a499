// Stand-in for Syncfusion SfTimePicker (not served): holds the picked time; the enum names follow this app's code.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Pickers
{
    public class SfTimePicker : View
    {
        public static readonly BindableProperty TimeProperty =
            BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(SfTimePicker), TimeSpan.Zero, BindingMode.TwoWay);

        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public double HeaderHeight { get; set; }

        public bool EnableLooping { get; set; }

        public TimeFormat Format { get; set; }
    }

    public enum TimeFormat
    {
        HourMinuteSeconds,
        HHmm
    }
}
