/*
 * A round, white-bordered tap target that shows Icon and carries the position data for one node.
 * Point and FromPoint hold where the node sits and where its link comes from. The Create* methods
 * hand those values, with the labels and the background colour, to the static Bubble helpers,
 * which build the label, icon and line views and return each with a point. A tap runs Command only
 * when it can execute.
 */
using System.Windows.Input;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Talreren.App.Forms.CustomViews
{
    /// <summary>
    /// The WPF mind-map node: the same round bubble as BubbleLayout, built as a border holding the
    /// icon, with a tap that runs Command.
    /// </summary>
    public class SfBubbleLayout : SfBorder, IBubbleLayout
    {
        /// <summary>
        /// Every Create* method passes the current Point to Bubble, so set it before calling them.
        /// </summary>
        public static readonly BindableProperty PointProperty =
            BindableProperty.Create(nameof(Point), typeof(Point), typeof(SfBubbleLayout), default(Point));

        /// <summary>
        /// Null by default. The three line creators read FromPoint.Value, and Value on a null
        /// Point? throws InvalidOperationException, so set it before drawing a line.
        /// </summary>
        public static readonly BindableProperty FromPointProperty =
            BindableProperty.Create(nameof(FromPoint), typeof(Point?), typeof(SfBubbleLayout), null);

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(SfBubbleLayout), null);

        /// <summary>
        /// Label1 and Label2 are not shown inside the bubble; only CreateLabel reads them.
        /// </summary>
        public static readonly BindableProperty Label1Property =
            BindableProperty.Create(nameof(Label1), typeof(string), typeof(SfBubbleLayout), null);

        public static readonly BindableProperty Label2Property =
            BindableProperty.Create(nameof(Label2), typeof(string), typeof(SfBubbleLayout), null);

        /// <summary>
        /// This class never reads IsFavorite, HasError or IsDisabled itself. The icon creators
        /// below take only Point and do not check these flags.
        /// </summary>
        public static readonly BindableProperty IsFavoriteProperty =
            BindableProperty.Create(nameof(IsFavorite), typeof(bool), typeof(SfBubbleLayout), false);

        public static readonly BindableProperty HasErrorProperty =
            BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfBubbleLayout), false);

        public static readonly BindableProperty IsDisabledProperty =
            BindableProperty.Create(nameof(IsDisabled), typeof(bool), typeof(SfBubbleLayout), false);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfBubbleLayout), null);

        public Point Point
        {
            get => (Point)GetValue(PointProperty);
            set => SetValue(PointProperty, value);
        }

        public Point? FromPoint
        {
            get => (Point?)GetValue(FromPointProperty);
            set => SetValue(FromPointProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Label1
        {
            get => (string)GetValue(Label1Property);
            set => SetValue(Label1Property, value);
        }

        public string Label2
        {
            get => (string)GetValue(Label2Property);
            set => SetValue(Label2Property, value);
        }

        public bool IsFavorite
        {
            get => (bool)GetValue(IsFavoriteProperty);
            set => SetValue(IsFavoriteProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public bool IsDisabled
        {
            get => (bool)GetValue(IsDisabledProperty);
            set => SetValue(IsDisabledProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public SfBubbleLayout()
        {
            WidthRequest = Bubble.Size;
            HeightRequest = Bubble.Size;
            // Half the side length rounds the square into a circle; for example, a Size of 60
            // gives a corner radius of 30 on a 60 by 60 border.
            CornerRadius = new Thickness(Bubble.Size / 2);
            BorderWidth = 2;
            BorderColor = Color.White;
            HasShadow = false;
            Padding = 10;
            Margin = Bubble.CenterMargin;

            var image = new Image();
            // The binding's source is this view, not BindingContext, so a new Icon shows whatever
            // the view is bound to.
            image.SetBinding(Image.SourceProperty, new Binding(nameof(Icon), source: this));
            Content = image;

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // CanExecute is checked on each tap, so a null Command, or one that reports
                    // false, makes the tap do nothing. Both calls pass null as the parameter.
                    if (Command?.CanExecute(null) == true)
                    {
                        Command.Execute(null);
                    }
                })
            });
        }

        /// <summary>
        /// Each call reads the property values at the time it is made, so later changes to Point or
        /// the labels need a new call.
        /// </summary>
        public (Frame label, Point point) CreateLabel() => Bubble.CreateLabel(Point, Label1, Label2);
        public (Image image, Point point) CreateFavIcon() => Bubble.CreateFavIcon(Point);
        public (Label label, Point point) CreateErrorIcon() => Bubble.CreateErrorIcon(Point);
        public (Label label, Point point) CreateIsDisabledIcon() => Bubble.CreateIsDisabledIcon(Point);
        /// <summary>
        /// BackgroundColor is handed to the line so it takes the bubble's fill colour.
        /// </summary>
        public (BoxView boxview, Point point) CreateFlowerLine() => Bubble.CreateFlowerLine(Point, FromPoint.Value, BackgroundColor);
        public (BoxView boxview, Point point) CreateVerticalLine() => Bubble.CreateVerticalLine(Point, FromPoint.Value, BackgroundColor);
        public (BoxView boxview, Point point) CreateHorizontalLine() => Bubble.CreateHorizontalLine(Point, FromPoint.Value, BackgroundColor);
    }
}
