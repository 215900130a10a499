using System;
using Xamarin.Forms;

namespace Talreren.App.Forms.CustomViews
{
    /// <summary>
    /// A mind-map node: a round button centred on Point, showing the node's icon on its colour
    /// (Source and BackgroundColor) and running its Command when tapped. The Create methods build
    /// the caption, the marks and the connector lines that MindMapLayout places around it.
    /// </summary>
    public class BubbleLayout : ImageButton, IBubbleLayout
    {
        public static readonly BindableProperty PointProperty =
            BindableProperty.Create(nameof(Point), typeof(Point), typeof(BubbleLayout), default(Point));

        public static readonly BindableProperty FromPointProperty =
            BindableProperty.Create(nameof(FromPoint), typeof(Point?), typeof(BubbleLayout), null);

        public static readonly BindableProperty Label1Property =
            BindableProperty.Create(nameof(Label1), typeof(string), typeof(BubbleLayout), null);

        public static readonly BindableProperty Label2Property =
            BindableProperty.Create(nameof(Label2), typeof(string), typeof(BubbleLayout), null);

        public static readonly BindableProperty IsFavoriteProperty =
            BindableProperty.Create(nameof(IsFavorite), typeof(bool), typeof(BubbleLayout), false);

        public static readonly BindableProperty HasErrorProperty =
            BindableProperty.Create(nameof(HasError), typeof(bool), typeof(BubbleLayout), false);

        public static readonly BindableProperty IsDisabledProperty =
            BindableProperty.Create(nameof(IsDisabled), typeof(bool), typeof(BubbleLayout), false);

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

        public BubbleLayout()
        {
            WidthRequest = Bubble.Size;
            HeightRequest = Bubble.Size;
            CornerRadius = (int)(Bubble.Size / 2);
            Padding = 10;
            BorderWidth = 2;
            BorderColor = Color.White;
            // Placed at Point, the negative margin centres the bubble on it.
            Margin = Bubble.CenterMargin;
        }

        public (Frame label, Point point) CreateLabel() => Bubble.CreateLabel(Point, Label1, Label2);
        public (Image image, Point point) CreateFavIcon() => Bubble.CreateFavIcon(Point);
        public (Label label, Point point) CreateErrorIcon() => Bubble.CreateErrorIcon(Point);
        public (Label label, Point point) CreateIsDisabledIcon() => Bubble.CreateIsDisabledIcon(Point);
        public (BoxView boxview, Point point) CreateFlowerLine() => Bubble.CreateFlowerLine(Point, FromPoint.Value, BackgroundColor);
        public (BoxView boxview, Point point) CreateVerticalLine() => Bubble.CreateVerticalLine(Point, FromPoint.Value, BackgroundColor);
        public (BoxView boxview, Point point) CreateHorizontalLine() => Bubble.CreateHorizontalLine(Point, FromPoint.Value, BackgroundColor);
    }

    /// <summary>
    /// The shapes around a bubble, shared by BubbleLayout and SfBubbleLayout. Every position is
    /// relative to the bubble's centre, its Point.
    /// </summary>
    internal static class Bubble
    {
        public const double Size = 50;
        const double CaptionWidth = 100;
        const double MarkSize = 16;
        const double LineWidth = 3;

        public static readonly Thickness CenterMargin = new Thickness(-Size / 2, -Size / 2, 0, 0);

        /// <summary>
        /// The caption below the bubble: the first label in bold over the second one.
        /// </summary>
        public static (Frame, Point) CreateLabel(Point point, string label1, string label2)
        {
            var first = new Label
            {
                Text = label1,
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                IsVisible = !string.IsNullOrWhiteSpace(label1),
            };
            var second = new Label
            {
                Text = label2,
                FontSize = 9,
                HorizontalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                IsVisible = !string.IsNullOrWhiteSpace(label2),
            };
            first.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            second.SetAppThemeColor(Label.TextColorProperty, Color.Gray, Color.LightGray);

            var frame = new Frame
            {
                Padding = new Thickness(2, 0, 2, 0),
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                WidthRequest = CaptionWidth,
                Content = new StackLayout { Spacing = 0, Children = { first, second } },
            };
            return (frame, new Point(point.X - CaptionWidth / 2, point.Y + Size / 2 + 2));
        }

        /// <summary>
        /// A heart at the top right of the bubble.
        /// </summary>
        public static (Image, Point) CreateFavIcon(Point point)
        {
            var image = new Image
            {
                Source = TalrerenInfo.UseGlyphs ? new FontImageSource { Glyph = "❤", Color = Color.Red } : (ImageSource)"favorites.png",
                WidthRequest = MarkSize,
                HeightRequest = MarkSize,
            };
            return (image, new Point(point.X + Size / 2 - MarkSize / 2, point.Y - Size / 2 - MarkSize / 2));
        }

        /// <summary>
        /// A red "!" at the top left of the bubble.
        /// </summary>
        public static (Label, Point) CreateErrorIcon(Point point)
        {
            var label = new Label
            {
                Text = "!",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BackgroundColor = Color.Red,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = MarkSize,
                HeightRequest = MarkSize,
            };
            return (label, new Point(point.X - Size / 2 - MarkSize / 2, point.Y - Size / 2 - MarkSize / 2));
        }

        /// <summary>
        /// A lock at the bottom right of the bubble, for a node that must be bought.
        /// </summary>
        public static (Label, Point) CreateIsDisabledIcon(Point point)
        {
            var label = new Label
            {
                Text = "🔒",
                FontSize = 12,
                WidthRequest = MarkSize,
                HeightRequest = MarkSize,
            };
            return (label, new Point(point.X + Size / 2 - MarkSize / 2, point.Y + Size / 2 - MarkSize));
        }

        /// <summary>
        /// One straight line from the father's centre to this one: a box as long as the segment,
        /// centred on its middle and turned to join both ends.
        /// </summary>
        public static (BoxView, Point) CreateFlowerLine(Point point, Point from, Color color)
        {
            var vecX = point.X - from.X;
            var vecY = point.Y - from.Y;
            var distance = Math.Sqrt(vecX * vecX + vecY * vecY);
            var angle = distance == 0 ? 0 : Math.Atan2(vecY, vecX) * 180 / Math.PI;
            var line = new BoxView
            {
                Color = LineColor(color),
                WidthRequest = distance,
                HeightRequest = LineWidth,
                Rotation = angle,
            };
            return (line, new Point(from.X + vecX / 2 - distance / 2, from.Y + vecY / 2 - LineWidth / 2));
        }

        /// <summary>
        /// Cascade mode, first part: down (or up) from the father's centre to this node's height.
        /// </summary>
        public static (BoxView, Point) CreateVerticalLine(Point point, Point from, Color color)
        {
            var line = new BoxView
            {
                Color = LineColor(color),
                WidthRequest = LineWidth,
                HeightRequest = Math.Abs(point.Y - from.Y) + LineWidth / 2,
            };
            return (line, new Point(from.X - LineWidth / 2, Math.Min(point.Y, from.Y)));
        }

        /// <summary>
        /// Cascade mode, second part: across from the father's column to this node's centre.
        /// </summary>
        public static (BoxView, Point) CreateHorizontalLine(Point point, Point from, Color color)
        {
            var line = new BoxView
            {
                Color = LineColor(color),
                WidthRequest = Math.Abs(point.X - from.X),
                HeightRequest = LineWidth,
            };
            return (line, new Point(Math.Min(point.X, from.X), point.Y - LineWidth / 2));
        }

        static Color LineColor(Color color) => color == Color.Default ? Color.Gray : color;
    }
}
