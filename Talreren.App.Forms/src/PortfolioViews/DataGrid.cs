/*
 * Configures a Syncfusion data grid that lists entity rows with single selection, resizable and
 * sortable star-sized columns and light gray alternating rows. Each time the items source changes,
 * the grid rebuilds its columns. A fixed "#" column shows the row id with small red "N" and "M"
 * badges, followed by one column per metadata entry for the current entity. Selecting a row passes
 * the enclosing page to that row's entity view model, runs its show command and then clears the
 * selection. The view model comes from the nearest EntityListPage ancestor, or else from the
 * binding context.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.Markup;

using Syncfusion.SfDataGrid.XForms;

using Talreren.App.Core.ViewModels;


namespace Talreren.App.Forms.PortfolioViews
{
    /// <summary>
    /// The DataGrid constructor assigns this style, which colors every other row light gray.
    /// </summary>
    public class CustomGridStyle : DataGridStyle
    {
        public override Color GetAlternatingRowBackgroundColor()
        {
            return Color.LightGray;
        }
    }
    public partial class DataGrid : SfDataGrid
    {
        public DataGrid()
            : base()
        {
            this.SelectionMode = Syncfusion.SfDataGrid.XForms.SelectionMode.Single;
            this.SelectionChanged += DataGrid_SelectionChanged;
            this.ItemsSourceChanged += DataGrid_ItemsSourceChanged;
            this.GridStyle = new CustomGridStyle();
            this.AllowResizingColumn = true;
            this.AllowSorting = true;
            this.ColumnSizer = ColumnSizer.Star;
            this.AllowDiagonalScrolling = false;
        }

        public EntityListPageViewModel ViewModel
        {
            get
            {
                // If there is no ancestor page, or it is not an EntityListPage, the binding
                // context is cast instead. That cast throws when the context is some other
                // non-null type.
                var parent = (ParentPage as EntityListPage);
                if (parent == null)
                    return (EntityListPageViewModel)this.BindingContext;
                return parent.ViewModel;
            }
        }
        public Page ParentPage
        {
            get
            {
                // Walks up the Parent chain and returns the first Page found. When no ancestor is
                // a Page, the loop ends with parent null and the getter returns null.
                Element parent = this.Parent;
                while (parent != null)
                {
                    if (parent is Page)
                        return parent as Page;
                    parent = parent.Parent;
                }
                return parent as Page;
            }
        }
        private void DataGrid_ItemsSourceChanged(object sender, GridItemsSourceChangedEventArgs e)
        {
            // Clearing first keeps columns from piling up when the source is replaced more than
            // once.
            this.Columns.Clear();

            var columns = this.Columns;
            var col_rowid = new GridTemplateColumn();
            col_rowid.HeaderText = "#";
            col_rowid.MappingName = nameof(DynamicModel.RowId);
            col_rowid.Width = 50;

            col_rowid.CellTemplate = new DataTemplate(() =>
            {
                // The Grid has no rows or columns defined, so all three labels overlap in one
                // cell. The badges sit at the top-left over the centered row id.
                var cell = new Grid()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                cell.Children.Add(
                    new Label()
                    { 
                        VerticalOptions = LayoutOptions.Center, 
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                    }.Bind(Label.TextProperty, nameof(DynamicModel.RowId))
                );

                cell.Children.Add(
                    new Label() 
                    { 
                        Text = "N", 
                        TextColor = Color.White, 
                        BackgroundColor = Color.Red, 
                        FontSize=10, 
                        VerticalOptions=
                        LayoutOptions.Start, 
                        HorizontalOptions = LayoutOptions.Start, 
                        HorizontalTextAlignment = TextAlignment.Center, 
                        VerticalTextAlignment = TextAlignment.Center 
                    }.Bind(Label.IsVisibleProperty, nameof(DynamicModel.IsNew))
                );

                cell.Children.Add(
                    new Label() 
                    { 
                        Text = "M", 
                        TextColor = Color.White, 
                        BackgroundColor = Color.Red, 
                        FontSize = 10, 
                        VerticalOptions = LayoutOptions.Start, 
                        HorizontalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Center, 
                        VerticalTextAlignment = TextAlignment.Center 
                    }.Bind(Label.IsVisibleProperty, nameof(DynamicModel.IsModified))
                );

                return cell;
            });
            columns.Add(col_rowid);

            // This needs ViewModel to resolve when the source changes. Metadata columns are added
            // after "#", so the row id always stays first.
            foreach (var item in ViewModel.metadata.GetColumns(ViewModel.meta_entity.Id))
            {
                this.Columns.Add(InitColumn(item));
            }
        }

        private void DataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // Only the first added item is used, which fits single selection. An event with no
            // added DynamicModel, such as the one left after the selection is cleared, returns
            // here.
            var model = e.AddedItems.FirstOrDefault() as DynamicModel;
            if (model == null)
                return;
            // The page is set before the show command runs so the entity view model already has
            // it. It becomes null if the enclosing page does not implement IPage.
            model.EntityViewModel.Page = ParentPage as IPage;
            model.EntityViewModel.ShowCommand.Execute(null);
            ((SfDataGrid)sender).SelectedItem = null;
        }
    }
}
