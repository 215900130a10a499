// Stand-in for Syncfusion SfCheckBox (not served): a check box whose state follows its binding and toggles when tapped.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// This draws no box or tick. UncheckedColor and TickColor are only stored, so a tap changes
    /// IsChecked but nothing on screen.
    /// </summary>
    public class SfCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false, BindingMode.TwoWay);

        public static readonly BindableProperty UncheckedColorProperty =
            BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(SfCheckBox), Color.Default);

        public static readonly BindableProperty TickColorProperty =
            BindableProperty.Create(nameof(TickColor), typeof(Color), typeof(SfCheckBox), Color.Default);

        public SfCheckBox()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = IsChecked != true) });
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color UncheckedColor
        {
            get => (Color)GetValue(UncheckedColorProperty);
            set => SetValue(UncheckedColorProperty, value);
        }

        public Color TickColor
        {
            get => (Color)GetValue(TickColorProperty);
            set => SetValue(TickColorProperty, value);
        }
    }
}
