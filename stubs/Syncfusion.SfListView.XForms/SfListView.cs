// Stand-in for Syncfusion SfListView (not served): a list that shows its items through its template, groups them, and raises its tap and drag events.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshView());

        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshView());

        public static readonly BindableProperty AutoFitModeProperty =
            BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshView());

        public static readonly BindableProperty ItemSizeProperty =
            BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshView());

        public static readonly BindableProperty GroupHeaderSizeProperty =
            BindableProperty.Create(nameof(GroupHeaderSize), typeof(double), typeof(SfListView), 40d,
                propertyChanged: (b, o, n) => ((SfListView)b).RefreshView());

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        public static readonly BindableProperty DragStartModeProperty =
            BindableProperty.Create(nameof(DragStartMode), typeof(DragStartMode), typeof(SfListView), DragStartMode.None);

        /// <summary>
        /// Every item and group header gets its own view, all built at once, and any change
        /// rebuilds them all. The library virtualizes its rows and builds views only for those in
        /// sight.
        /// </summary>
        private readonly StackLayout itemsLayout = new StackLayout { Spacing = 0 };

        public SfListView()
        {
            Content = new ScrollView { Content = itemsLayout };
            DataSource.GroupDescriptors.CollectionChanged += (s, e) => RefreshView();
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemDraggingEventArgs> ItemDragging;

        public event EventHandler<QueryItemSizeEventArgs> QueryItemSize;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public AutoFitMode AutoFitMode
        {
            get => (AutoFitMode)GetValue(AutoFitModeProperty);
            set => SetValue(AutoFitModeProperty, value);
        }

        public double ItemSize
        {
            get => (double)GetValue(ItemSizeProperty);
            set => SetValue(ItemSizeProperty, value);
        }

        public double GroupHeaderSize
        {
            get => (double)GetValue(GroupHeaderSizeProperty);
            set => SetValue(GroupHeaderSizeProperty, value);
        }

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public DragStartMode DragStartMode
        {
            get => (DragStartMode)GetValue(DragStartModeProperty);
            set => SetValue(DragStartModeProperty, value);
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public DragDropController DragDropController { get; } = new DragDropController();

        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();

        // The platform reports a tap on an item through this: the item is selected and ItemTapped is raised.
        public void SendItemTapped(object itemData)
        {
            // Taps change SelectedItems but raise no SelectionChanging or SelectionChanged event,
            // which the library does raise.
            if (SelectionMode == SelectionMode.Single)
            {
                SelectedItems.Clear();
            }
            if (SelectionMode != SelectionMode.None && !SelectedItems.Contains(itemData))
            {
                SelectedItems.Add(itemData);
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(itemData));
        }

        // The platform reports a drag of the item at oldIndex (in ItemsSource) dropped at newIndex through this.
        public void SendItemDragged(int oldIndex, int newIndex)
        {
            if (DragStartMode == DragStartMode.None || !(ItemsSource is IList list))
            {
                return;
            }
            var item = list[oldIndex];
            // Only a Start and a Drop are raised. The library also raises Dragging events while
            // the item moves.
            var start = new ItemDraggingEventArgs(DragAction.Start, item, oldIndex, oldIndex);
            ItemDragging?.Invoke(this, start);
            if (start.Cancel)
            {
                return;
            }
            var drop = new ItemDraggingEventArgs(DragAction.Drop, item, oldIndex, newIndex);
            ItemDragging?.Invoke(this, drop);
            if (!drop.Cancel && DragDropController.UpdateSource)
            {
                list.MoveTo(oldIndex, newIndex);
                if (!(list is INotifyCollectionChanged))
                {
                    RefreshView();
                }
            }
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnItemsCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnItemsCollectionChanged;
            }
            RefreshView();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshView();
        }

        // Realizes every item (and, when grouped, each group's header) as a view in the list.
        private void RefreshView()
        {
            itemsLayout.Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }
            var items = ItemsSource.Cast<object>();
            var descriptor = DataSource.GroupDescriptors.FirstOrDefault();
            if (descriptor?.KeySelector == null)
            {
                foreach (var item in items)
                {
                    AddView(ItemTemplate, item, ItemSize);
                }
                return;
            }
            foreach (var group in items.GroupBy(descriptor.KeySelector))
            {
                if (GroupHeaderTemplate != null)
                {
                    AddView(GroupHeaderTemplate, group.Key, GroupHeaderSize);
                }
                foreach (var item in group)
                {
                    AddView(ItemTemplate, item, ItemSize);
                }
            }
        }

        private void AddView(DataTemplate template, object item, double size)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, this);
            }
            var content = template.CreateContent();
            var view = content is ViewCell cell ? cell.View : (View)content;
            view.BindingContext = item;
            // The event args carry no index, item or size, so a handler cannot change the height
            // here. In the library, a handler can set the item's size through them.
            QueryItemSize?.Invoke(this, new QueryItemSizeEventArgs());
            if (AutoFitMode == AutoFitMode.None)
            {
                view.HeightRequest = size;
            }
            itemsLayout.Children.Add(view);
        }
    }

    public class DragDropController
    {
        // When true, a drop moves the item in the bound collection.
        public bool UpdateSource { get; set; }
    }

    public class DragIndicatorView : ContentView
    {
        public SfListView ListView { get; set; }
    }

    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    [Flags]
    public enum DragStartMode
    {
        None = 0,
        OnHold = 1,
        OnDragIndicator = 2
    }

    public enum DragAction
    {
        Start,
        Dragging,
        Drop
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemDraggingEventArgs : EventArgs
    {
        public ItemDraggingEventArgs(DragAction action, object itemData, int oldIndex, int newIndex)
        {
            Action = action;
            ItemData = itemData;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public DragAction Action { get; }

        public object ItemData { get; }

        public int OldIndex { get; }

        public int NewIndex { get; }

        public bool Cancel { get; set; }
    }

    public class QueryItemSizeEventArgs : EventArgs
    {
    }
}

namespace Syncfusion.ListView.XForms.Helpers
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
