using System.Linq;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
    /// <summary>
    /// The home tab: a tap on a category opens or closes it, a tap on a shortcut opens its list.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShortcutListPage : Tabs.TabPageBase
    {
        public ShortcutListPage() : base(typeof(ShortcutListPageViewModel))
        {
            InitializeComponent();
            Title = AppResources.HomeBarButtonText;
        }

        void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (e.CurrentSelection.FirstOrDefault())
            {
                case GroupedShortcuts group:
                    ((ShortcutListPageViewModel)ViewModel).Toggle(group);
                    break;
                case ShortcutViewModel shortcut:
                    shortcut.ShowCommand.Execute(null);
                    break;
                default:
                    return;
            }
            // Cleared afterwards, so the same row can be tapped again; the re-entry finds no
            // selection.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((CollectionView)sender).SelectedItem = null;
            });
        }
    }

    public class ShortcutTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CategoryTemplate { get; set; }
        public DataTemplate ShortcutTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is GroupedShortcuts ? CategoryTemplate : ShortcutTemplate;
        }
    }
}
