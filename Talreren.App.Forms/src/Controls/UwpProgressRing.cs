using Xamarin.Forms;

namespace Talreren.App.Forms.Controls
{
    /// <summary>
    /// The busy ring of the UWP and WPF branches. Without a native ring it is an activity
    /// indicator that always runs while visible, in ForegroundColor.
    /// </summary>
    public class UwpProgressRing : ActivityIndicator
    {
        public static readonly BindableProperty ForegroundColorProperty =
            BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(UwpProgressRing), Color.Default,
                propertyChanged: (b, o, n) => ((UwpProgressRing)b).Color = (Color)n);

        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set => SetValue(ForegroundColorProperty, value);
        }

        public UwpProgressRing()
        {
            IsRunning = true;
        }
    }
}
