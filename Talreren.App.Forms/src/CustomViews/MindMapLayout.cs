/*
 * Lays out a mind map of GraphItemViewModel items as bubbles placed at each item's Point on an
 * absolute canvas, with connector lines back to each item's FromPoint, and then passes the same
 * items to a linked MiniMapLayout. Setting ItemsSource, or any change in an observable source,
 * starts BuildFirstLevelMap without awaiting it. That method sizes the canvas, optionally scrolls
 * the parent MindMapScrollView to CenterRequest, and adds nodes through AddNode in timed batches.
 * A shared build counter lets a newer rebuild stop an older one at each of its awaits.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common;
using Syncfusion.XForms.Border;
using Xamarin.Forms;

namespace Talreren.App.Forms.CustomViews
{
    public class MindMapLayout : AbsoluteLayout
    {
        /// <summary>
        /// Defaults to an empty list; the change callback rebuilds the map whenever a different
        /// sequence is assigned.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(MindMapLayout), new List<object>(), BindingMode.OneWay, null, OnItemsSourceChanged);

        /// <summary>
        /// Read by AddNode as each node is added: true draws a vertical and a horizontal connector,
        /// false a single flower line. There is no change callback, so nodes already on the canvas
        /// keep the style they were drawn with.
        /// </summary>
        public static readonly BindableProperty IsCascadeModeProperty =
            BindableProperty.Create(nameof(IsCascadeMode), typeof(bool), typeof(MindMapLayout), false, BindingMode.OneWay, null);

        /// <summary>
        /// When set, each build scrolls so that this map point sits in the middle of the viewport
        /// before any node is added.
        /// </summary>
        public static readonly BindableProperty CenterRequestProperty =
            BindableProperty.Create(nameof(CenterRequest), typeof(Point?), typeof(MindMapLayout), null, BindingMode.OneWay);

        /// <summary>
        /// Left and top padding. Both the canvas size and the scroll target add it, so map point
        /// (0,0) lands 75 units in from the top-left corner.
        /// </summary>
        private const int MindMapOffset = 75;

        /// <summary>
        /// Incremented by every BuildFirstLevelMap call. A build that finds a different value after
        /// an await knows a newer build has started.
        /// </summary>
        private int builds;
        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        /// <summary>
        /// Moves the collection-change subscription from the old source to the new one, so only the
        /// current source can trigger rebuilds.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not MindMapLayout layout)
            {
                return;
            }

            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= layout.ItemsSourceCollectionChanged;
            }

            // An observable source is subscribed, so each later change redraws it, and drawn now
            // with the items it already holds.
            if (newValue is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += layout.ItemsSourceCollectionChanged;
            }

            layout.SetItemsSource(oldValue, newValue);
        }
        /// <summary>
        /// Any add, remove, move or reset rebuilds the whole map from ItemsSource; the event
        /// arguments are not read.
        /// </summary>
        private void ItemsSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SetItemsSource(null, null);
        }
        /// <summary>
        /// The arguments are ignored and the current ItemsSource decides. BuildFirstLevelMap is
        /// started but not awaited, so this method returns as soon as the build first waits.
        /// </summary>
        private void SetItemsSource(object oldValue, object newValue)
        {
            if (this.ItemsSource != null)
            {
                BuildFirstLevelMap(ItemsSource);
            }
            else
            {
                // A source reset to null empties the map and its mini map.
                BuildFirstLevelMap(Enumerable.Empty<object>());
            }
        }
        public bool IsCascadeMode
        {
            get => (bool)GetValue(IsCascadeModeProperty);
            set => SetValue(IsCascadeModeProperty, value);
        }
        public MindMapLayout()
        {
            // Only left and top get padding; the right and bottom edges sit at the largest item
            // coordinate.
            Padding = new Thickness(MindMapOffset, MindMapOffset, 0, 0);
        }
        public MiniMapLayout MiniLayout { get; set; }
        /// <summary>
        /// Size on screen after the parent MindMapScrollView's zoom, for example a 1000-wide canvas
        /// at zoom 0.5 gives 500. The cast result is used directly, so the parent must be a
        /// MindMapScrollView.
        /// </summary>
        public double RealWidth => (Parent as MindMapScrollView).ZoomFactor * Width;
        public double RealHeight => (Parent as MindMapScrollView).ZoomFactor * Height;
        public Point? CenterRequest
        {
            get => (Point?)GetValue(CenterRequestProperty);
            set => SetValue(CenterRequestProperty, value);
        }

        /// <summary>
        /// Every item must be a GraphItemViewModel, because the size pass casts each one.
        /// </summary>
        public async Task BuildFirstLevelMap(IEnumerable<object> items)
        {
            // A rebuild asked while this one waits takes over: this one adds nothing more.
            var build = ++builds;
            Children.Clear();

            // Emptying the mini map first keeps it blank during the build. It also makes the final
            // assignment of the same items a real value change, so the mini map is rebuilt even
            // when the collection instance is unchanged.
            if (MiniLayout != null)
            {
                MiniLayout.ItemsSource = null;
            }
            // Canvas size is the largest item coordinate plus padding: a largest X of 500 gives
            // 500 + 75 = 575. With no items, DefaultIfEmpty yields 0, so the size is 75.
            double width = items.Cast<GraphItemViewModel>().Select(x => x.Point.X).DefaultIfEmpty().Max() + Padding.HorizontalThickness;
            double height = items.Cast<GraphItemViewModel>().Select(x => x.Point.Y).DefaultIfEmpty().Max() + Padding.VerticalThickness;

            // Compared against the current laid-out size, not against the last request.
            if (width != Width)
            {
                WidthRequest = width;
            }

            if (height != Height)
            {
                HeightRequest = height;
            }
            // Scrolling first waits for layout, so the node batches below start only after the
            // view is centred.
            if (CenterRequest.HasValue)
            {
                await CenterOnRoot(CenterRequest.Value);
            }
            if (build != builds)
            {
                return;
            }

            // The first two items are added without any delay; the rest follow in batches.
            foreach (var item in items.Take(2))
            {
                AddNode(item);
            }

            // count is bumped inside the GroupBy key selector, so each key is the item's position
            // counted from 1, divided by 20. The first batch therefore holds 19 items and later
            // batches hold 20; for example, 45 remaining items give batches of 19, 20 and 6.
            var count = 0;

            foreach (var group in items.Skip(2).GroupBy(s => ++count / 20))
            {
                // The 20 ms pause before each batch lets other UI work run. The check after it
                // drops this build if a newer one has begun.
                await Task.Delay(20);
                if (build != builds)
                {
                    return;
                }
                foreach (var item in group)
                {
                    AddNode(item);
                }
            }

            // Reached only by a build that added every batch, so the mini map never shows a
            // partial or superseded set.
            if (MiniLayout != null)
            {
                MiniLayout.ItemsSource = items;
            }
        }
        /// <summary>
        /// Scrolls the parent MindMapScrollView so that the given map point, before padding, sits
        /// at the viewport centre. Does nothing when the parent is not a MindMapScrollView.
        /// </summary>
        public async Task CenterOnRoot(Point point)
        {
            MindMapScrollView scroll = Parent as MindMapScrollView;

            if (scroll == null)
            {
                return;
            }

            // Polls every 10 ms until the layout has a positive height, then waits another 50 ms
            // before reading sizes.
            do
            {
                await Task.Delay(10);
            }
            while (this.Height <= 0);
            await Task.Delay(50);
            // For example, point X 400 in a 300-wide viewport gives 400 - 150 + 75 = 325. An
            // offset that would be negative is set to 1.
            double xPos = point.X - scroll.Width / 2 + Padding.Left;
            if (xPos < 0)
                xPos = 1;
            double yPos = point.Y - scroll.Height / 2 + Padding.Top;
            if (yPos < 0)
                yPos = 1;

            // Jumps straight to the offset, without animation.
            await scroll.ScrollToAsync(xPos, yPos, false);
        }
        /// <summary>
        /// Builds the views for one item: a bubble bound to the item, its label, optional status
        /// icons, and a connector to the parent point.
        /// </summary>
        public void AddNode(object item)
        {
            IBubbleLayout bubble;
            // On WPF the Syncfusion-based bubble is used. Elsewhere BubbleLayout is used, with its
            // icon and command bound through ImageButton properties. Both bind the same view-model
            // property names.
            if (Device.RuntimePlatform == "WPF")
            {
                var sfBubble = new SfBubbleLayout();
                sfBubble.SetBinding(SfBorder.BackgroundColorProperty, new Binding("Color"));
                sfBubble.SetBinding(SfBubbleLayout.PointProperty, new Binding("Point"));
                sfBubble.SetBinding(SfBubbleLayout.FromPointProperty, new Binding("FromPoint"));
                sfBubble.SetBinding(SfBubbleLayout.IconProperty, new Binding("Icon"));
                sfBubble.SetBinding(SfBubbleLayout.Label1Property, new Binding("Label"));
                sfBubble.SetBinding(SfBubbleLayout.Label2Property, new Binding("Label2"));
                sfBubble.SetBinding(SfBubbleLayout.IsFavoriteProperty, new Binding("IsFavorite"));
                sfBubble.SetBinding(SfBubbleLayout.HasErrorProperty, new Binding("HasError"));
                sfBubble.SetBinding(SfBubbleLayout.IsDisabledProperty, new Binding("IsDisabled"));
                sfBubble.SetBinding(SfBubbleLayout.CommandProperty, new Binding("SelectCommand"));
                bubble = sfBubble;

            }
            else
            {
                var buttonBubble = new BubbleLayout();
                buttonBubble.SetBinding(BackgroundColorProperty, new Binding("Color"));
                buttonBubble.SetBinding(BubbleLayout.PointProperty, new Binding("Point"));
                buttonBubble.SetBinding(BubbleLayout.FromPointProperty, new Binding("FromPoint"));
                buttonBubble.SetBinding(ImageButton.SourceProperty, new Binding("Icon"));
                buttonBubble.SetBinding(BubbleLayout.Label1Property, new Binding("Label"));
                buttonBubble.SetBinding(BubbleLayout.Label2Property, new Binding("Label2"));
                buttonBubble.SetBinding(BubbleLayout.IsFavoriteProperty, new Binding("IsFavorite"));
                buttonBubble.SetBinding(BubbleLayout.HasErrorProperty, new Binding("HasError"));
                buttonBubble.SetBinding(BubbleLayout.IsDisabledProperty, new Binding("IsDisabled"));
                buttonBubble.SetBinding(ImageButton.CommandProperty, new Binding("SelectCommand"));
                bubble = buttonBubble;
            }


            var bubbleView = (View)bubble;
            // The context must be set before bubble.Point and the flags below are read, since
            // their values come from these bindings.
            bubbleView.BindingContext = item;
            Children.Add(bubbleView, bubble.Point);

            // Each Create call returns a view paired with its absolute position.
            var labelTuple = bubble.CreateLabel();
            Children.Add(labelTuple.Item1, labelTuple.Item2);

            // These flags are read once, when the node is added.
            if (bubble.IsFavorite)
            {
                var favIconTuple = bubble.CreateFavIcon();
                Children.Add(favIconTuple.Item1, favIconTuple.Item2);
            }

            if (bubble.HasError)
            {
                var errorIconTuple = bubble.CreateErrorIcon();
                Children.Add(errorIconTuple.Item1, errorIconTuple.Item2);
            }

            if (bubble.IsDisabled)
            {
                var disabledIconTuple = bubble.CreateIsDisabledIcon();
                Children.Add(disabledIconTuple.Item1, disabledIconTuple.Item2);
            }

            // Items with no FromPoint get no connector.
            if (bubble.FromPoint != null)
            {
                if (IsCascadeMode)
                {
                    var vBoxTuple = bubble.CreateVerticalLine();
                    Children.Add(vBoxTuple.Item1, vBoxTuple.Item2);
                    // LowerChild moves each connector to the back of the z-order, beneath every
                    // bubble already on the canvas as well as this one.
                    LowerChild(vBoxTuple.Item1);

                    var hBoxTuple = bubble.CreateHorizontalLine();
                    Children.Add(hBoxTuple.Item1, hBoxTuple.Item2);
                    LowerChild(hBoxTuple.Item1);
                }
                else
                {
                    var boxTuple = bubble.CreateFlowerLine();
                    Children.Add(boxTuple.Item1, boxTuple.Item2);
                    LowerChild(boxTuple.Item1);
                }
            }
        }
    }
}
