using Xamarin.Forms;

namespace Talreren.App.Forms
{
    /// <summary>
    /// Multi-line text input of the long-text form cells. MultilineText is the edited text (two-way
    /// by default); MaxLength limits it, and zero or less means no limit.
    /// </summary>
    public class NoteView : Editor
    {
        public static readonly BindableProperty MultilineTextProperty =
            BindableProperty.Create(nameof(MultilineText), typeof(string), typeof(NoteView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((NoteView)b).Text = (string)n);

        public static readonly new BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(NoteView), 0,
                propertyChanged: (b, o, n) => ((NoteView)b).ApplyMaxLength());

        public string MultilineText
        {
            get => (string)GetValue(MultilineTextProperty);
            set => SetValue(MultilineTextProperty, value);
        }

        public new int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public NoteView()
        {
            AutoSize = EditorAutoSizeOption.Disabled;
            // Typing goes back to the bound value; setting MultilineText goes to Text through the
            // property-changed callback, and the equal value then stops the round trip.
            TextChanged += (s, e) => MultilineText = e.NewTextValue;
            this.SetAppThemeColor(TextColorProperty, Color.Black, Color.White);
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex("#f6f6f6"), Color.FromHex("#2b2a2a"));
        }

        void ApplyMaxLength()
        {
            base.MaxLength = MaxLength > 0 ? MaxLength : int.MaxValue;

            // A text already longer than the new limit is cut to it.
            if (MaxLength > 0 && Text?.Length > MaxLength)
            {
                Text = Text.Substring(0, MaxLength);
            }
        }
    }
}
