// Stand-in for Android's screen (no display here): the shown page read as numbered lines, with what a touch or typing on each line does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Pin = Xamarin.Forms.GoogleMaps.Pin;

namespace Talreren.Host
{
    public sealed class ScreenLine
    {
        public string Text;
        public Element Element;
        public Action Tap;
        public Action<string> Type;
        public Action Enter;
        public Element ItemRoot;
        public Action ItemTap;
    }

    public sealed class Screen
    {
        // Views made from a CollectionView's template are kept per item, so a tap reaches the view that was shown.
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public readonly List<string> Header = new List<string>();
        public readonly List<ScreenLine> Lines = new List<ScreenLine>();
        public readonly List<ToolbarItem> Tools = new List<ToolbarItem>();
        public readonly List<KeyValuePair<string, Action>> Tabs = new List<KeyValuePair<string, Action>>();
        public readonly List<Page> Chain = new List<Page>();
        public Pin OpenPin;

        // The pages shown, outermost first: the top popup, else the top modal page or the main page and the pages
        // each container shows.
        public static List<Page> ShownPages(Application app)
        {
            var chain = new List<Page>();
            var popups = PopupNavigation.PopupStack;
            var main = app?.MainPage;
            if (main == null)
            {
                return chain;
            }
            var modal = main.Navigation.ModalStack;
            AddShown(modal.Count > 0 ? modal[modal.Count - 1] : main, chain);
            if (popups.Count > 0)
            {
                chain.Add(popups[popups.Count - 1]);
            }
            return chain;
        }

        private static void AddShown(Page page, List<Page> chain)
        {
            if (page == null)
            {
                return;
            }
            chain.Add(page);
            switch (page)
            {
                case Shell shell:
                    AddShown(ShellPage(shell), chain);
                    break;
                case FlyoutPage flyout:
                    AddShown(flyout.Flyout, chain);
                    AddShown(flyout.Detail, chain);
                    break;
                case NavigationPage navigation:
                    AddShown(navigation.CurrentPage, chain);
                    break;
                case TabbedPage tabbed:
                    AddShown(tabbed.CurrentPage, chain);
                    break;
                case CarouselPage carousel:
                    AddShown(carousel.CurrentPage, chain);
                    break;
            }
        }

        // The page a shell shows: the top of the current section's stack, else its current content's page
        // (made from its template on first show, as the platform does).
        public static Page ShellPage(Shell shell)
        {
            var section = shell.CurrentItem?.CurrentItem;
            if (section == null)
            {
                return null;
            }
            var stack = section.Stack;
            if (stack.Count > 1 && stack[stack.Count - 1] != null)
            {
                return stack[stack.Count - 1];
            }
            return section.CurrentItem == null ? null : ((IShellContentController)section.CurrentItem).GetOrCreateContent();
        }

        public static Screen Read(Application app, ShellRenderer shellRenderer, Func<TabbedPage, Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer> tabbedRenderer, Pin openPin)
        {
            var screen = new Screen { OpenPin = openPin };
            screen.Chain.AddRange(ShownPages(app));
            if (screen.Chain.Count == 0)
            {
                screen.Header.Add("== (no page)");
                return screen;
            }
            var popup = screen.Chain.Last() is Rg.Plugins.Popup.Pages.PopupPage top ? top : null;
            var pages = popup != null ? new List<Page> { popup } : screen.Chain;
            var leaf = pages.Last();
            var title = pages.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
            screen.Header.Add("== " + (title ?? "") + "  [" + string.Join(" > ", pages.Select(p => p.GetType().Name)) + "]" + (popup != null ? " (popup)" : ""));
            foreach (var page in pages)
            {
                screen.Tools.AddRange(page.ToolbarItems.Where(t => t.IsEnabled));
                if (page is NavigationPage navigation && navigation.CurrentPage != null && navigation.Navigation.NavigationStack.Count > 1)
                {
                    screen.Header.Add("back arrow: to " + (navigation.Navigation.NavigationStack[navigation.Navigation.NavigationStack.Count - 2].Title ?? "previous page"));
                }
                if (page is TabbedPage tabbed)
                {
                    foreach (var child in tabbed.Children)
                    {
                        var target = child;
                        screen.Tabs.Add(new KeyValuePair<string, Action>(child.Title + (child == tabbed.CurrentPage ? "*" : ""), () => tabbedRenderer(tabbed).SelectTab(target)));
                    }
                }
                if (page is Shell shell)
                {
                    screen.ReadShellTabs(shell, shellRenderer);
                }
                if (page is FlyoutPage flyoutPage)
                {
                    screen.Header.Add(flyoutPage.IsPresented ? "menu: open" : "menu: closed (menu opens it)");
                    if (flyoutPage.IsPresented)
                    {
                        screen.Walk(flyoutPage.Flyout, 0, null, null);
                        return screen;
                    }
                }
            }
            if (popup == null && screen.Chain[0] is Shell flyoutShell && flyoutShell.FlyoutIsPresented)
            {
                screen.ReadShellFlyout(flyoutShell);
                return screen;
            }
            var titleView = Shell.GetTitleView(leaf) ?? NavigationPage.GetTitleView(leaf);
            if (titleView != null)
            {
                screen.Walk(titleView, 0, null, null);
            }
            screen.Walk(leaf, 0, null, null);
            return screen;
        }

        private void ReadShellTabs(Shell shell, ShellRenderer renderer)
        {
            var item = shell.CurrentItem;
            if (item == null || item.Items.Count < 2)
            {
                return;
            }
            foreach (var section in item.Items.Where(s => s.IsVisible))
            {
                var target = section;
                Tabs.Add(new KeyValuePair<string, Action>(section.Title + (section == item.CurrentItem ? "*" : ""), () =>
                {
                    if (renderer?.CurrentItemRenderer is ShellItemRenderer itemRenderer)
                    {
                        itemRenderer.SelectTab(target);
                    }
                    else
                    {
                        ((IShellItemController)item).ProposeSection(target, true);
                    }
                }));
            }
        }

        private void ReadShellFlyout(Shell shell)
        {
            Header.Add("menu: open");
            var controller = (IShellController)shell;
            foreach (var element in controller.GenerateFlyoutGrouping().SelectMany(g => g))
            {
                var text = element is BaseShellItem item ? item.Title : (element as MenuItem)?.Text;
                var target = element;
                Add("menu item: " + text, element, () =>
                {
                    shell.FlyoutIsPresented = false;
                    controller.OnFlyoutItemSelected(target);
                });
            }
        }

        private ScreenLine Add(string text, Element element, Action tap = null)
        {
            var line = new ScreenLine { Text = text, Element = element, Tap = tap };
            Lines.Add(line);
            return line;
        }

        private void Walk(Element element, int depth, Element itemRoot, Action itemTap)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            var start = Lines.Count;
            var indent = new string(' ', depth * 2);
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        Add(indent + "text: " + text, label);
                    }
                    break;
                case Button button:
                    Add(indent + "button: " + button.Text + Image(button.ImageSource) + disabled, button, () => Press(button));
                    break;
                case ImageButton imageButton:
                    Add(indent + "button:" + Image(imageButton.Source) + disabled, imageButton, () => Press(imageButton));
                    break;
                case Entry entry:
                    var entryLine = Add(indent + "entry" + Quote(entry.Placeholder) + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + disabled, entry);
                    entryLine.Type = value => Typed(entry, () => entry.Text = value);
                    entryLine.Enter = entry.SendCompleted;
                    break;
                case Editor editor:
                    var editorLine = Add(indent + "editor" + Quote(editor.Placeholder) + ": " + editor.Text + disabled, editor);
                    editorLine.Type = value => Typed(editor, () => editor.Text = value);
                    editorLine.Enter = editor.SendCompleted;
                    break;
                case SearchBar search:
                    var searchLine = Add(indent + "search" + Quote(search.Placeholder) + ": " + search.Text, search);
                    searchLine.Type = value => Typed(search, () => search.Text = value);
                    searchLine.Enter = ((ISearchBarController)search).OnSearchButtonPressed;
                    break;
                case Switch toggle:
                    Add(indent + "switch: " + (toggle.IsToggled ? "on" : "off") + disabled, toggle, () => toggle.IsToggled = !toggle.IsToggled);
                    break;
                case CheckBox check:
                    Add(indent + "check box: " + (check.IsChecked ? "on" : "off") + disabled, check, () => check.IsChecked = !check.IsChecked);
                    break;
                case SfCheckBox sfCheck:
                    // The check box line gets no tap action, so a touch does not toggle it the way
                    // a touch on a real SfCheckBox does; it falls through to gesture recognizers
                    // and the item tap.
                    Add(indent + "check box: " + (sfCheck.IsChecked == true ? "on" : sfCheck.IsChecked == false ? "off" : "mixed") + disabled, sfCheck);
                    break;
                case RadioButton radio:
                    Add(indent + "radio: " + radio.Content + " " + (radio.IsChecked ? "on" : "off"), radio, () => radio.IsChecked = true);
                    break;
                case Picker picker:
                    var pickerLine = Add(indent + "picker" + Quote(picker.Title) + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + "  (" + string.Join(" | ", picker.Items) + ")", picker);
                    // A choice is set by its text straight into SelectedIndex: an exact match
                    // first, then a case-insensitive one, and an ArgumentException for text not in
                    // the list, where the device picker only offers the listed items.
                    pickerLine.Type = value => picker.SelectedIndex = IndexOf(picker.Items, value);
                    break;
                case DatePicker date:
                    Add(indent + "date: " + date.Date.ToString("yyyy-MM-dd"), date).Type = value => date.Date = DateTime.Parse(value);
                    break;
                case TimePicker time:
                    Add(indent + "time: " + time.Time.ToString(@"hh\:mm"), time).Type = value => time.Time = TimeSpan.Parse(value);
                    break;
                case Slider slider:
                    Add(indent + "slider: " + slider.Value, slider).Type = value => slider.Value = double.Parse(value);
                    break;
                case Stepper stepper:
                    Add(indent + "stepper: " + stepper.Value, stepper).Type = value => stepper.Value = double.Parse(value);
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Add(indent + "busy", indicator);
                    }
                    break;
                case Image image:
                    Add(indent + "image:" + Image(image.Source), image);
                    break;
                case WebView web:
                    // Typing an address is the page going there, as a link or a redirect takes it.
                    Add(indent + "web: " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? "html, " + html.Html?.Length + " characters" : ""), web)
                        .Type = address => ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, address));
                    break;
                case ListView list:
                    WalkListView(list, depth);
                    break;
                case ItemsView items:
                    WalkItemsView(items, depth);
                    break;
                case SfListView sfList:
                    WalkChildren(sfList, depth + 1, sfList, null);
                    foreach (var line in Lines.Skip(start).Where(l => l.ItemTap == null))
                    {
                        var item = line.Element.BindingContext;
                        line.ItemRoot = sfList;
                        line.ItemTap = () => sfList.SendItemTapped(item);
                    }
                    foreach (var row in DragRows(sfList))
                    {
                        var first = Lines.Skip(start).FirstOrDefault(l => l.Element == row || row.Descendants().Contains(l.Element));
                        if (first != null)
                        {
                            first.Text += "  (row, " + row.Height.ToString("0") + " high)";
                        }
                    }
                    break;
                case Map map:
                    Add(indent + "map: " + map.Pins.Count + " pins" + (map.CameraPosition == null ? "" : " around " + map.CameraPosition.Target), map);
                    var groups = map is Xamarin.Forms.GoogleMaps.Clustering.ClusteredMap clustered ? clustered.Clusters() : map.Pins.Select(p => new List<Pin> { p }).ToList();
                    foreach (var cluster in groups.Where(c => c.Count > 1))
                    {
                        Add(indent + "cluster: " + cluster.Count + " pins (" + string.Join(", ", cluster.Select(p => p.Label)) + ")", map,
                            () => ((Xamarin.Forms.GoogleMaps.Clustering.ClusteredMap)map).SendClusterClicked(cluster));
                    }
                    foreach (var pin in groups.Where(c => c.Count == 1).Select(c => c[0]))
                    {
                        var target = pin;
                        Add(indent + "pin: " + pin.Label + " (" + pin.Position.Latitude.ToString("0.#####") + ", " + pin.Position.Longitude.ToString("0.#####") + ")" + (pin == OpenPin ? " [info window open]" : ""), map, () =>
                        {
                            if (OpenPin == target)
                            {
                                map.SendInfoWindowClicked(target);
                            }
                            else
                            {
                                OpenPin = target;
                                map.SendPinClicked(target);
                            }
                        });
                    }
                    break;
                case Syncfusion.SfDataGrid.XForms.SfDataGrid grid:
                    Add(indent + "grid: " + string.Join(" | ", grid.Columns.Select(c => c.HeaderText)), grid);
                    foreach (var row in (grid.ItemsSource as System.Collections.IEnumerable)?.Cast<object>().ToList() ?? new List<object>())
                    {
                        // Only template columns give cell text here: every other column shows an
                        // empty cell, where the real grid shows the bound value.
                        var cells = grid.Columns.Select(c => c is Syncfusion.SfDataGrid.XForms.GridTemplateColumn t && t.CellTemplate?.CreateContent() is View cell ? CellText(cell, row) : "");
                        // A touch on a row sets SelectedItem directly, so no cell or row tap
                        // events of the grid are raised.
                        Add(indent + "row: " + string.Join(" | ", cells), grid, () => grid.SelectedItem = row);
                    }
                    break;
                case SfChart chart:
                    foreach (var series in chart.Series)
                    {
                        var index = 0;
                        foreach (var point in series.GetChartDataPoints())
                        {
                            var target = index++;
                            var seriesTarget = series;
                            Add(indent + "point: " + point.XValue + " = " + point.YValue, chart, () => chart.SendSelection(seriesTarget, target));
                        }
                    }
                    if (chart.Tooltip != null)
                    {
                        Add(indent + "tooltip:", chart);
                        Walk(chart.Tooltip, depth + 1, null, null);
                    }
                    break;
                case Layout layout when layout.GestureRecognizers.Any(g => !(g is TapGestureRecognizer)):
                    // A view that takes the finger (drag N x y).
                    Add(indent + "touch area", layout);
                    WalkChildren(element, depth, itemRoot, itemTap);
                    break;
                default:
                    if (element is ScrollView scrolled && (scrolled.ScrollX != 0 || scrolled.ScrollY != 0))
                    {
                        Header.Add("scrolled to " + scrolled.ScrollX.ToString("0") + ", " + scrolled.ScrollY.ToString("0"));
                    }
                    WalkChildren(element, depth, itemRoot, itemTap);
                    break;
            }
            foreach (var line in Lines.Skip(start).Where(l => l.ItemRoot == null))
            {
                line.ItemRoot = itemRoot;
                line.ItemTap = itemTap;
            }
        }

        private void WalkChildren(Element element, int depth, Element itemRoot, Action itemTap)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, depth, itemRoot, itemTap);
            }
        }

        private void WalkListView(ListView list, int depth)
        {
            var indent = new string(' ', (depth + 1) * 2);
            var templated = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    if (group.HeaderContent is TextCell header && !string.IsNullOrEmpty(header.Text))
                    {
                        Add(indent + "group: " + header.Text, header);
                    }
                    for (var i = 0; i < group.Count; i++)
                    {
                        var groupIndex = g;
                        var index = i;
                        var cell = group[i];
                        WalkCell(cell, depth + 1, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
                return;
            }
            for (var i = 0; i < templated.Count; i++)
            {
                var index = i;
                var cell = templated[i];
                WalkCell(cell, depth + 1, () => list.NotifyRowTapped(index, cell));
            }
        }

        private void WalkCell(Cell cell, int depth, Action tap)
        {
            var indent = new string(' ', depth * 2);
            var start = Lines.Count;
            switch (cell)
            {
                case TextCell text:
                    Add(indent + "item: " + text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail) + (cell is ImageCell image ? Image(image.ImageSource) : ""), cell);
                    break;
                case SwitchCell toggle:
                    Add(indent + "switch: " + toggle.Text + " " + (toggle.On ? "on" : "off"), cell, () => toggle.On = !toggle.On);
                    break;
                case EntryCell entry:
                    Add(indent + "entry" + Quote(entry.Label) + ": " + entry.Text, cell).Type = value => entry.Text = value;
                    break;
                case ViewCell view:
                    Walk(view.View, depth, cell, tap);
                    if (Lines.Count == start)
                    {
                        Add(indent + "item", cell);
                    }
                    break;
            }
            foreach (var line in Lines.Skip(start).Where(l => l.ItemRoot == null))
            {
                line.ItemRoot = cell;
                line.ItemTap = tap;
            }
        }

        private void WalkItemsView(ItemsView items, int depth)
        {
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (source.Count == 0)
            {
                if (items.EmptyView is string empty)
                {
                    Add(new string(' ', depth * 2) + "text: " + empty, items);
                }
                else if (items.EmptyView is View emptyView)
                {
                    Walk(emptyView, depth, null, null);
                }
                return;
            }
            var views = itemViews.GetOrCreateValue(items);
            var grouped = items is GroupableItemsView groupable && groupable.IsGrouped;
            foreach (var item in source)
            {
                if (grouped)
                {
                    WalkItem(items, views, ((GroupableItemsView)items).GroupHeaderTemplate, item, depth + 1, false);
                    foreach (var inner in ((IEnumerable)item).Cast<object>())
                    {
                        WalkItem(items, views, items.ItemTemplate, inner, depth + 1, true);
                    }
                }
                else
                {
                    WalkItem(items, views, items.ItemTemplate, item, depth + 1, true);
                }
            }
        }

        private void WalkItem(ItemsView items, Dictionary<object, View> views, DataTemplate template, object item, int depth, bool selectable)
        {
            if (!views.TryGetValue(item, out var view))
            {
                if (template is DataTemplateSelector selector)
                {
                    template = selector.SelectTemplate(item, items);
                }
                var content = template?.CreateContent();
                view = content is ViewCell cell ? cell.View : content as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = items;
                views[item] = view;
            }
            Action tap = null;
            if (selectable && items is SelectableItemsView selectableView && selectableView.SelectionMode != Xamarin.Forms.SelectionMode.None)
            {
                tap = () => selectableView.SelectedItem = item;
            }
            var start = Lines.Count;
            // Each item keeps the view made from its template on its first read, and later reads
            // reuse it, so state such as a typed text stays with the item; the views are not
            // recycled as a scrolling list on the device recycles them.
            Walk(view, depth, view, tap);
            if (Lines.Count == start)
            {
                Add(new string(' ', depth * 2) + "item", view).ItemTap = tap;
            }
        }

        // The rows of a list whose rows drag (drag N x y), in their order on the screen; none for another list.
        public static List<View> DragRows(SfListView list)
        {
            return list.DragStartMode == DragStartMode.None || !(list.ItemsSource is IList items) ? new List<View>()
                : list.Descendants().OfType<View>().Where(v => v.Parent?.BindingContext != v.BindingContext && items.Contains(v.BindingContext)).ToList();
        }

        // A touch on a line: its own action, else the tap gestures of it and its parents up to its list item, else the item.
        public static bool Touch(ScreenLine line)
        {
            if (line.Tap != null)
            {
                line.Tap();
                return true;
            }
            for (var element = line.Element; element != null && !(element is Page); element = element.Parent)
            {
                if (element is View view && view.IsEnabled)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    var clicks = view.GestureRecognizers.OfType<ClickGestureRecognizer>().ToList();
                    if (taps.Count + clicks.Count > 0)
                    {
                        // Every tap recognizer fires on a single touch, whatever its
                        // NumberOfTapsRequired, and every click recognizer gets the primary
                        // button, so a recognizer that wants a double tap fires here where a
                        // single touch on the device would not fire it.
                        taps.ForEach(t => t.SendTapped(view));
                        clicks.ForEach(c => c.SendClicked(view, ButtonsMask.Primary));
                        return true;
                    }
                }
                if (element == line.ItemRoot)
                {
                    break;
                }
            }
            if (line.ItemTap != null)
            {
                line.ItemTap();
                return true;
            }
            return false;
        }

        private static void Press(IButtonController button)
        {
            if (((VisualElement)button).IsEnabled)
            {
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
            }
        }

        // Typing focuses the field, sets its text and leaves it, as a user moving to the next field does.
        private static void Typed(VisualElement field, Action setText)
        {
            field.SetValue(VisualElement.IsFocusedPropertyKey, true);
            setText();
            field.SetValue(VisualElement.IsFocusedPropertyKey, false);
        }

        private static int IndexOf(IList<string> items, string value)
        {
            var index = items.IndexOf(value);
            if (index < 0)
            {
                index = items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
            }
            if (index < 0)
            {
                throw new ArgumentException("no choice \"" + value + "\"");
            }
            return index;
        }

        // The texts a grid cell shows for its row: its visible labels.
        private static string CellText(View cell, object row)
        {
            cell.BindingContext = row;
            var labels = cell is Layout<View> layout ? layout.Children.OfType<Label>() : new[] { cell as Label };
            return string.Join(" ", labels.Where(l => l != null && l.IsVisible && !string.IsNullOrEmpty(l.Text)).Select(l => l.Text));
        }

        private static string Quote(string text) => string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"";

        private static string Image(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return string.IsNullOrEmpty(file.File) ? "" : " [" + file.File + "]";
                case UriImageSource uri:
                    return " [" + uri.Uri + "]";
                case FontImageSource font:
                    return " [glyph " + string.Join(" ", font.Glyph?.Select(c => ((int)c).ToString("x4")) ?? new string[0]) + "]";
                case null:
                    return "";
                default:
                    return " [" + source.GetType().Name + "]";
            }
        }

        public IEnumerable<string> Render()
        {
            foreach (var line in Header)
            {
                yield return line;
            }
            if (Tabs.Count > 0)
            {
                yield return "tabs: " + string.Join(" | ", Tabs.Select((t, i) => (i + 1) + " " + t.Key));
            }
            if (Tools.Count > 0)
            {
                yield return "toolbar: " + string.Join(" | ", Tools.Select((t, i) => (i + 1) + " " + t.Text + Image(t.IconImageSource)));
            }
            for (var i = 0; i < Lines.Count; i++)
            {
                // One line each: a text's line breaks are shown as " / ".
                yield return (i + 1).ToString().PadLeft(3) + " " + Lines[i].Text.Replace("\r", "").Replace("\n", " / ");
            }
        }
    }
}
