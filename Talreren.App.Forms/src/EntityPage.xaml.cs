/*
 * Shows an entity's items in a list grouped by their runtime type and adds toolbar actions based
 * on the view model's permissions and available forms. Taps or selections from a ListView, an
 * SfListView or a CollectionView all go to HandleItemCommand. That method runs the command that
 * matches the item's view-model type. Each handler then clears the selection so the same item can
 * be picked again. OnShow checks for an existing toolbar item of each type, so repeated calls
 * never add duplicates.
 */
using System.Linq;
using Talreren.App.Core.Model;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common;
using Talreren.App.Forms.ToolbarItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.DataSource;
using ItemTappedEventArgs = Xamarin.Forms.ItemTappedEventArgs;

namespace Talreren.App.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntityPage
    {
        public EntityPage()
        {
            InitializeComponent();

            // Items are grouped under their class name, so every FieldViewModel in the source
            // falls under one group keyed "FieldViewModel".
            MySfListView.DataSource.GroupDescriptors.Add(new GroupDescriptor
            {
                KeySelector = (object item) =>
                {
                    return item.GetType().Name;
                }
            });
        }

        protected override void OnShow()
        {
            // Edit, delete and add buttons need CanEdit plus at least one matching form; the
            // mindmap, PDF and reorder buttons below ignore CanEdit.
            if (ViewModel.CanEdit)
            {
                if (this.ToolbarItems.OfType<EditItem>().Any() == false
                    && ViewModel.EditionForms.Any())
                {
                    this.ToolbarItems.Add(new EditItem
                    {
                        Command = ViewModel.ShowEditCommand
                    });
                }

                if (this.ToolbarItems.OfType<DeleteItem>().Any() == false
                    && ViewModel.DeletionForms.Any())
                {
                    this.ToolbarItems.Add(new DeleteItem
                    {
                        Command = ViewModel.ShowDeleteCommand
                    });
                }

                if (this.ToolbarItems.OfType<AddItem>().Any() == false
                    && ViewModel.CreationForms.Any())
                {
                    this.ToolbarItems.Add(new AddItem
                    {
                        Command = ViewModel.ShowAddCommand
                    });
                }
            }
            

            if (this.ToolbarItems.OfType<GoToMindmapItem>().Any() == false
                && ViewModel.HasMindmap)
            {
                this.ToolbarItems.Add(new GoToMindmapItem());
            }

            if (this.ToolbarItems.OfType<PdfItem>().Any() == false
                && ViewModel.DisplayPdf)
            {
                this.ToolbarItems.Add(new PdfItem());
            }

            // Unlike the other buttons, this one depends on the static TalrerenInfo.CanEditLayout
            // rather than on the view model.
            if (this.ToolbarItems.OfType<Talreren.App.Forms.ToolbarItems.ReorderToolbarItem>().Any() == false
                && TalrerenInfo.CanEditLayout)
            {
                this.ToolbarItems.Add(new Talreren.App.Forms.ToolbarItems.ReorderToolbarItem());
            }
        }

        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            this.HandleItemCommand(e.Item);

            ((ListView)sender).SelectedItem = null;
        }

        private void SfListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData == null)
                return;

            this.HandleItemCommand(e.ItemData);

            // The clear is posted to the main thread instead of running inline, so it happens
            // after the current tap event has finished.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((Syncfusion.ListView.XForms.SfListView)sender).SelectedItems.Clear();
            });
        }

        private void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with an empty selection, and
            // this check makes that second call return early.
            if (e.CurrentSelection.FirstOrDefault() == null)
                return;

            this.HandleItemCommand(e.CurrentSelection.FirstOrDefault());

            Device.BeginInvokeOnMainThread(() =>
            {
                ((CollectionView)sender).SelectedItem = null;
            });
        }

        /// <summary>
        /// Type checks run in order and the first match wins; an item matching none of them is
        /// ignored. A DlViewModel item runs the page's own DlCommand, not a command on the item.
        /// </summary>
        private void HandleItemCommand(object item)
        {
            if (item is FieldViewModel fieldViewModel)
            {
                // Page is assigned before the command runs, so it is already set when
                // ActionCommand executes; GroupNodeLinkViewModel items get no Page.
                fieldViewModel.Page = this;
                fieldViewModel.ActionCommand.Execute(null);
            }
            else if (item is EntityViewModel entityViewModel)
            {
                entityViewModel.Page = this;
                entityViewModel.ShowCommand.Execute(null);
            }
            else if (item is GroupNodeLinkViewModel groupNodeLinkViewModel)
            {
                groupNodeLinkViewModel.ShowCommand.Execute(null);
            }
            else if (item is DlViewModel)
            {
                ViewModel.DlCommand.Execute(null);
            }
            else if (item is EntityListPageViewModel)
            {
                ((EntityListPageViewModel)item).DisplayCommand.Execute(null);
            }
        }
    }
}
