/*
 * Draws a scaled-down copy of a MindMapLayout. Each GraphItemViewModel becomes an 8-unit dot, and
 * each item with a FromPoint also gets a 1-unit line back to that point. Positions are multiplied
 * by the ratio of this view's size to the big map's zoomed size. Assigning ItemsSource rebuilds
 * everything, null clears it, and lines are added before dots so the dots draw on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms.CustomViews
{
    public class MiniMapLayout : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(MiniMapLayout), new List<object>(), BindingMode.OneWay, null, OnItemsSourceChanged);

        /// <summary>
        /// An 8 by 8 frame with corner radius 4 is a circle. The -4 margins shift it so that its
        /// centre, not its corner, sits on the item's point.
        /// </summary>
        private const int MiniBubbleWidth = 8;
        private const int MiniBubbleHeight = 8;
        private const int BubbleCornerRadius = 4;
        private const int MiniBubbleOffsetX = -4;
        private const int MiniBubbleOffsetY = -4;

        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not MiniMapLayout layout)
            {
                return;
            }

            layout.SetItemsSource(oldValue, newValue);
        }
        private void SetItemsSource(object oldValue, object newValue)
        {
            if (this.ItemsSource == null)
            {
                Children.Clear();
                return;
            }
            BuildMiniMap(ItemsSource);
        }
        public MindMapLayout BigLayout { get; set; }
        /// <summary>
        /// For example, a 150-wide mini map over a big map 1500 wide on screen gives 0.1. BigLayout
        /// must be set before this is read.
        /// </summary>
        public double RatioMiniVsBigWidth => this.Width / BigLayout.RealWidth;
        public double RatioMiniVsBigHeight => this.Height / BigLayout.RealHeight;

        public void BuildMiniMap(IEnumerable<object> items)
        {
            Children.Clear();

            // A zero big-map size makes a ratio infinite, or NaN when both sizes are zero. The map
            // then stays empty until the next ItemsSource change.
            if (double.IsNaN(RatioMiniVsBigWidth) || double.IsNaN(RatioMiniVsBigHeight) || double.IsInfinity(RatioMiniVsBigWidth) || double.IsInfinity(RatioMiniVsBigHeight))
            {
                return;
            }

            // The big map's padding is scaled too, for example 75 * 0.1 = 7.5, and is added to
            // every position.
            double paddingX = BigLayout.Padding.Left * RatioMiniVsBigWidth;
            double paddingY = BigLayout.Padding.Top * RatioMiniVsBigHeight;

            foreach (var item in items.Cast<GraphItemViewModel>())
            {
                if (item.FromPoint.HasValue)
                {
                    var lineTuple = CreateLine(item.Color, item.Point.X * RatioMiniVsBigWidth, item.Point.Y * RatioMiniVsBigHeight, item.FromPoint.Value.X * RatioMiniVsBigWidth, item.FromPoint.Value.Y * RatioMiniVsBigHeight, 1);
                    Children.Add(lineTuple.Item1, new Point(lineTuple.Item2.X + paddingX, lineTuple.Item2.Y + paddingY));
                }
            }
            foreach (var item in items.Cast<GraphItemViewModel>())
            {
                var bubble = new Frame()
                {
                    BackgroundColor = Color.FromHex(item.Color),
                    WidthRequest = MiniBubbleWidth,
                    HeightRequest = MiniBubbleHeight,
                    CornerRadius = BubbleCornerRadius,
                    Padding = 0,
                    Margin = new Thickness(MiniBubbleOffsetX, MiniBubbleOffsetY, 0, 0),
                };

                Children.Add(bubble, new Point((item.X * RatioMiniVsBigWidth) + paddingX, (item.Y * RatioMiniVsBigHeight) + paddingY));
            }
        }
        /// <summary>
        /// Returns a BoxView as long as the distance between the two points, placed so its
        /// unrotated centre lies at the midpoint and rotated about that centre to join them. width
        /// sets the thickness, with 5 as the default.
        /// </summary>
        private static (BoxView, Point) CreateLine(string stringColor, double x1, double y1, double x2, double y2, int? width = null)
        {
            var color = Color.FromHex(stringColor);
            var vecX = x1 - x2;
            var vecY = y1 - y2;
            var distance = Math.Sqrt(vecX * vecX + vecY * vecY);
            var midX = x2 + vecX / 2;
            var midY = y2 + vecY / 2;
            var left = midX - distance / 2;
            // Acos gives 0 to 180 degrees, and for vecY < 0 the angle is mirrored to 360 - angle.
            // For example, from (0,0) to (10,0): the vector is (10,0), the distance 10, the
            // midpoint (5,0), left 0 and the angle 0.
            var angle = Math.Acos(vecX / distance) * 180 / Math.PI;
            var line = new BoxView()
            {
                BackgroundColor = color,
                WidthRequest = distance,
                HeightRequest = width ?? 5,
                Rotation = vecY < 0 ? 360 - angle : angle
            };

            // The returned y is midY itself, so before rotation the box's top edge, not its
            // middle, lies on the midpoint.
            return new(line, new Point(left, midY));
        }
    }
}
