// Stand-in for Syncfusion SfDataGrid (not served): a grid that keeps its columns and rows (its items) and raises its selection and items-source events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// This renders no header, row or cell. Columns, GridStyle, the sizing, sorting and resizing
    /// settings are only stored, and only the events below are raised.
    /// </summary>
    public class SfDataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).LoadItemsSource());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfDataGrid), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).OnSelectedItemChanged(o, n));

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfDataGrid), SelectionMode.None);

        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<GridItemsSourceChangedEventArgs> ItemsSourceChanged;

        // The rows: one per item.
        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        // Setting it selects a row, as a tap on the row does.
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        public DataGridStyle GridStyle { get; set; } = new DataGridStyle();

        public bool AllowResizingColumn { get; set; }

        public bool AllowSorting { get; set; }

        public bool AllowDiagonalScrolling { get; set; }

        public ColumnSizer ColumnSizer { get; set; }

        bool itemsSourcePending;

        // A grid loads its items source (and raises ItemsSourceChanged) once it is shown: one that
        // is hidden keeps the change until it becomes visible.
        private void LoadItemsSource()
        {
            itemsSourcePending = !IsVisible;
            if (IsVisible)
            {
                ItemsSourceChanged?.Invoke(this, new GridItemsSourceChangedEventArgs());
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsVisible) && IsVisible && itemsSourcePending)
            {
                LoadItemsSource();
            }
        }

        private void OnSelectedItemChanged(object oldValue, object newValue)
        {
            if (SelectionMode == SelectionMode.None)
            {
                return;
            }
            var added = newValue == null ? new List<object>() : new List<object> { newValue };
            var removed = oldValue == null ? new List<object>() : new List<object> { oldValue };
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(added, removed));
        }
    }

    public class DataGridStyle
    {
        public virtual Color GetAlternatingRowBackgroundColor()
        {
            return Color.Default;
        }
    }

    public class GridColumn : BindableObject
    {
        public string HeaderText { get; set; }

        // The item property this column shows.
        public string MappingName { get; set; }

        public double Width { get; set; } = double.NaN;
    }

    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate CellTemplate { get; set; }
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    public class GridItemsSourceChangedEventArgs : EventArgs
    {
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum ColumnSizer
    {
        None,
        Star
    }
}
