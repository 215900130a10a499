using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Talreren.App.Core.Services;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// The home tab: the shortcuts of the structure under their categories, in one flat list.
    /// Shortcuts without a category come first; then each category's header (GroupedShortcuts),
    /// followed by its shortcuts while it is expanded.
    /// </summary>
    public class ShortcutListPageViewModel : TabPageViewModelBase
    {
        readonly List<ShortcutViewModel> shortcuts = new List<ShortcutViewModel>();
        readonly List<GroupedShortcuts> groups = new List<GroupedShortcuts>();

        public ObservableRangeCollection<object> Items { get; } = new ObservableRangeCollection<object>();

        /// <summary>
        /// True once the structure was read and holds no shortcut.
        /// </summary>
        public bool NoData { get; private set; }

        protected override async Task OnCreate()
        {
            Build();
            await RefreshAsync(false);
        }

        /// <summary>
        /// Back on the tab, the counts are read again from the cache, which a record list may have
        /// changed.
        /// </summary>
        protected override Task OnTabResumed()
        {
            return RefreshAsync(false);
        }

        public ICommand RefreshCommand => new Command(async () =>
        {
            // A structure that could not be read at first is asked for again.
            if (!shortcuts.Any())
            {
                await InitMetadata();
                Build();
            }
            await RefreshAsync(true);
        });

        /// <summary>
        /// Opens or closes a category.
        /// </summary>
        public void Toggle(GroupedShortcuts group)
        {
            group.Expanded = !group.Expanded;
            ShowItems();
        }

        private void Build()
        {
            shortcuts.Clear();
            groups.Clear();
            if (metadata != null)
            {
                shortcuts.AddRange(metadata.Shortcuts.Select(x => new ShortcutViewModel(x, metadata, Page)));
                // Categories keep the order of the structure; a category it does not declare comes
                // last, named by its id.
                var categories = metadata.CategoryShortcuts;
                foreach (var members in shortcuts.Where(x => x.HasCategory).GroupBy(x => x.Category).OrderBy(g =>
                {
                    var index = categories.FindIndex(c => c.Id == g.Key);
                    return index < 0 ? int.MaxValue : index;
                }))
                {
                    var category = categories.FirstOrDefault(c => c.Id == members.Key);
                    var group = new GroupedShortcuts(members.Key, category?.Title ?? members.Key, ColorHelper.GetHexColorOrDefault(category?.Color))
                    {
                        Expanded = true
                    };
                    foreach (var shortcut in members)
                    {
                        shortcut.Group = group;
                        group.Shortcuts.Add(shortcut);
                    }
                    groups.Add(group);
                }
            }
            NoData = metadata != null && !shortcuts.Any();
            RaisePropertyChanged(nameof(NoData));
            ShowItems();
        }

        private void ShowItems()
        {
            var items = new List<object>(shortcuts.Where(x => !x.HasCategory));
            foreach (var group in groups)
            {
                items.Add(group);
                if (group.Expanded)
                {
                    items.AddRange(group.Shortcuts);
                }
            }
            Items.ReplaceRange(items);
        }

        private Task RefreshAsync(bool forceRefresh)
        {
            return Task.WhenAll(shortcuts.Select(x => x.RefreshAsync(forceRefresh)));
        }
    }
}
