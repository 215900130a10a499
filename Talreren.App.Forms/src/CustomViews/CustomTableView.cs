/*
 * Rebuilds a TableView's rows from a bindable item list. Whenever ItemsSource is set,
 * OnItemsSourceChanged clears the root and puts each item that maps to a view into one fresh
 * section. GetCell picks that view from the item's Type string, so only FormCellViewModel items
 * produce rows and other items are skipped.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Cells.FormCells;

namespace Talreren.App.Forms.CustomViews
{
    public class CustomTableView : TableView
    {
        public CustomTableView()
            : base()
        {
        }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
              "ItemsSource",
              typeof(IEnumerable<object>),
              typeof(CustomTableView),
              null,
              BindingMode.OneWay,
              propertyChanged: OnItemsSourceChanged);

        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tableview = bindable as CustomTableView;

            // ignore if we cannot turn the newValue into an IEnumerable<object>
            if (tableview == null || !(newValue is IEnumerable<object> itemSource))
                return;

            // Clearing first means a new source replaces the old rows rather than appending. A
            // null or non-enumerable value returns early and leaves the old rows in place.
            tableview.Root.Clear();
            var tableSection = new TableSection();
            tableview.Root.Add(tableSection);
            foreach (var item in itemSource)
            {
                var cell = CustomTableView.GetCell(item);
                if (cell != null)
                {
                    // The item becomes the wrapper cell's BindingContext, so the cell's bindings
                    // resolve against that view model.
                    tableSection.Add(new ViewCell()
                    {
                        View = cell,
                        BindingContext = item
                    });
                }
            }
        }

        /// <summary>
        /// Returns null only for items that are not FormCellViewModel; every form cell view model
        /// gets some view.
        /// </summary>
        static View GetCell(object item)
        {
            var vm = item as FormCellViewModel;
            if (vm == null)
                return null;

            View cell = null;
            // Matching is case-insensitive through ToLower, so "PickList" and "picklist" both give
            // a PickListCell.
            switch (vm.Type.ToLower())
            {
                case "textbox":
                    cell = vm.MultiLine ? new MultiLineTextBoxCell() as View : new TextBoxCell();
                    break;
                case "date":
                    // The date type splits on the view model's runtime class, and any other date
                    // view model gets a plain DateCell.
                    if (vm is TimeCellViewModel)
                        cell = new TimeCell();
                    else if (vm is DateTimeCellViewModel)
                        cell = new DateTimeCell();
                    else
                        cell = new DateCell();
                    break;
                case "picklist":
                    cell = new PickListCell();
                    break;
                case "dynamic":
                    cell = new DynamicCell();
                    break;
                case "rating":
                    cell = new RatingCell();
                    break;
                case "boolean":
                    cell = new BooleanCell();
                    break;
                case "sign":
                    cell = new SignCell();
                    break;
                case "scan":
                    cell = new ScanCell();
                    break;
                // A capture item leaves cell null here, and the fallback below turns that into a
                // TextBoxCell.
                case "capture":
                    break;
                default:
                    cell = new TextBoxCell();
                    break;
            }

            return cell ?? new TextBoxCell();
        }
    }
}
