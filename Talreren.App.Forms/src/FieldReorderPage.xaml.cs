/*
 * Lets the user reorder fields by drag and drop in a Syncfusion list view bound to the view
 * model's FieldsAndHeaders. Only active field items may start a drag, and a drop into the first
 * row is cancelled and redone at index 1. The hardware back button runs the discard command
 * instead of popping the page.
 */
using Talreren.App.Forms.Common;
using Talreren.App.Core.ViewModels;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldReorderPage : BaseContentPage<FieldReorderPageViewModel>
    {
        public FieldReorderPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            
            listView.ItemDragging += ListView_ItemDragging;
            // Drops update the bound collection directly, so the MoveTo call below acts on the
            // same order.
            listView.DragDropController.UpdateSource = true;
            listView.QueryItemSize += ListView_QueryItemSize;
        }

        private void ListView_QueryItemSize(object sender, QueryItemSizeEventArgs e)
        {
            
        }

        private void ListView_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
                if (e.Action == Syncfusion.ListView.XForms.DragAction.Start)
                {
                    // Headers, non-field items (null after the cast) and inactive fields are
                    // cancelled at drag start.
                    if ((e.ItemData as FieldViewModel)?.IsActive ?? false)
                        return;

                    e.Cancel = true;
                }
                
                
            // Prevent dragging into the first position
            if (e.Action == DragAction.Drop)
            {
                if (e.NewIndex == 0)
                {
                    e.Cancel = true;
                    
                    // Keeps row 0 fixed, e.g. a drag from index 4 to 0 ends at index 1.
                    ViewModel.FieldsAndHeaders.MoveTo(e.OldIndex, 1);
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.DiscardCommand.Execute(null);
            // Returning true stops the default back navigation.
            return true;
        }
    }
}
