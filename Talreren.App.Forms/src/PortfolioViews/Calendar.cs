using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms.PortfolioViews
{
    /// <summary>
    /// The schedule of a record list: the appointments (CalendarItems) of the shown day, week or
    /// month, listed by day, with buttons to move in time and to switch the span, and a row of
    /// resource buttons that filters them (CalendarSelectedResourceItems). A tap on an appointment
    /// opens its record. It binds to the EntityListPageViewModel it inherits from the page.
    /// </summary>
    public class Calendar : StackLayout
    {
        /// <summary>
        /// DisabledColor outlines the button of the span in view, EnabledColor the others.
        /// </summary>
        static readonly Color EnabledColor = Color.LightGray;
        static readonly Color DisabledColor = Color.FromHex("#00a1f2");

        /// <summary>
        /// Each collection property moves its CollectionChanged handler from the old collection to
        /// the new one, then runs the handler once at once.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<CalendarItemViewModel>), typeof(Calendar), null,
                propertyChanged: (b, o, n) => ((Calendar)b).OnCollectionChanged(o, n, ((Calendar)b).ItemsCollectionChanged));

        public static readonly BindableProperty ResourcesSourceProperty =
            BindableProperty.Create(nameof(ResourcesSource), typeof(IEnumerable<object>), typeof(Calendar), null,
                propertyChanged: (b, o, n) => ((Calendar)b).OnCollectionChanged(o, n, ((Calendar)b).ResourcesCollectionChanged));

        public static readonly BindableProperty SelectedResourcesProperty =
            BindableProperty.Create(nameof(SelectedResources), typeof(IList<object>), typeof(Calendar), null,
                propertyChanged: (b, o, n) => ((Calendar)b).OnCollectionChanged(o, n, ((Calendar)b).SelectionCollectionChanged));

        /// <summary>
        /// TwoWay, so a span chosen with the buttons reaches
        /// EntityListPageViewModel.SelectedSubView.
        /// </summary>
        public static readonly BindableProperty SelectedSubViewProperty =
            BindableProperty.Create(nameof(SelectedSubView), typeof(SubViewType), typeof(Calendar), SubViewType.None, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Calendar)b).Refresh());

        public IEnumerable<CalendarItemViewModel> ItemsSource
        {
            get => (IEnumerable<CalendarItemViewModel>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IEnumerable<object> ResourcesSource
        {
            get => (IEnumerable<object>)GetValue(ResourcesSourceProperty);
            set => SetValue(ResourcesSourceProperty, value);
        }

        public IList<object> SelectedResources
        {
            get => (IList<object>)GetValue(SelectedResourcesProperty);
            set => SetValue(SelectedResourcesProperty, value);
        }

        /// <summary>
        /// Day, Week or Month; any other value shows a week.
        /// </summary>
        public SubViewType SelectedSubView
        {
            get => (SubViewType)GetValue(SelectedSubViewProperty);
            set => SetValue(SelectedSubViewProperty, value);
        }

        /// <summary>
        /// The day the shown span is built around. It starts today, is moved by Move, and is kept
        /// when the span changes.
        /// </summary>
        DateTime date = DateTime.Today;
        readonly Label title;
        readonly Button dayButton, weekButton, monthButton;
        readonly StackLayout resourceStack;
        readonly ListView listView;

        public Calendar()
        {
            Spacing = 0;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            title = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            title.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            // The arrows move by one whole span.
            var previous = new Button { Text = "‹", WidthRequest = 40 };
            var next = new Button { Text = "›", WidthRequest = 40 };
            previous.Clicked += (s, e) => Move(-1);
            next.Clicked += (s, e) => Move(1);
            dayButton = SpanButton("1 " + AppResources.DayAbbreviation, SubViewType.Day);
            weekButton = SpanButton("7 " + AppResources.DayAbbreviation, SubViewType.Week);
            monthButton = SpanButton("1 " + AppResources.MonthAbbreviation, SubViewType.Month);

            Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 3, 5, 3),
                Children = { previous, title, next, dayButton, weekButton, monthButton }
            });

            // The resource filter: "all" selects every resource or none, the others toggle one.
            // Its box is white with no resource selected, black with all, gray with some.
            var allBox = new Frame { Padding = 0, HasShadow = false, CornerRadius = 3, WidthRequest = 16, HeightRequest = 16, BorderColor = Color.Gray, VerticalOptions = LayoutOptions.Center };
            // These paths resolve against the BindingContext inherited from the page.
            allBox.SetBinding(BackgroundColorProperty, nameof(EntityListPageViewModel.IsCheckedColor));
            var allButton = new Button { Text = AppResources.AllResults, BorderWidth = 2, CornerRadius = 15, BorderColor = EnabledColor, Padding = new Thickness(10, 0, 10, 0) };
            allButton.SetBinding(Button.CommandProperty, nameof(EntityListPageViewModel.ToggleSelectedResourcesCommand));
            resourceStack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5, 0, 5, 3) };
            var resourceRow = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Content = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5, 0, 0, 0), Children = { allBox, allButton, resourceStack } }
            };
            resourceRow.SetBinding(IsVisibleProperty, nameof(EntityListPageViewModel.HasResources));
            Children.Add(resourceRow);

            listView = new ListView
            {
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    var label = new Label { FontAttributes = FontAttributes.Bold, Padding = new Thickness(10, 8, 10, 2) };
                    label.SetBinding(Label.TextProperty, "Key");
                    label.SetAppThemeColor(Label.TextColorProperty, Color.Gray, Color.LightGray);
                    return new ViewCell { View = label };
                }),
                ItemTemplate = new DataTemplate(CreateAppointmentCell),
            };
            listView.ItemTapped += ListView_ItemTapped;
            Children.Add(listView);

            // Binding these properties fires their propertyChanged callbacks, which build the
            // resource buttons and the list.
            this.SetBinding(ItemsSourceProperty, nameof(EntityListPageViewModel.CalendarItems));
            this.SetBinding(ResourcesSourceProperty, nameof(EntityListPageViewModel.CalendarResourceItems));
            this.SetBinding(SelectedResourcesProperty, nameof(EntityListPageViewModel.CalendarSelectedResourceItems));
            this.SetBinding(SelectedSubViewProperty, nameof(EntityListPageViewModel.SelectedSubView));

            // Fills in the title and the span buttons even before any BindingContext arrives.
            Refresh();
        }

        /// <summary>
        /// None or any other value shows a week.
        /// </summary>
        SubViewType Span => SelectedSubView == SubViewType.Day || SelectedSubView == SubViewType.Month ? SelectedSubView : SubViewType.Week;

        Button SpanButton(string text, SubViewType span)
        {
            var button = new Button { Text = text, BorderWidth = 2, CornerRadius = 15, Padding = new Thickness(8, 0, 8, 0), BorderColor = EnabledColor };
            // Setting SelectedSubView runs Refresh through its propertyChanged callback. Choosing
            // the span already shown changes nothing.
            button.Clicked += (s, e) => SelectedSubView = span;
            return button;
        }

        static ViewCell CreateAppointmentCell()
        {
            var bar = new BoxView { WidthRequest = 5 };
            bar.SetBinding(BoxView.ColorProperty, nameof(CalendarItemViewModel.Color));
            var time = new Label { FontSize = 11 };
            // "g" is the current culture's short date and time.
            time.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings = { new Binding(nameof(CalendarItemViewModel.StartTime)), new Binding(nameof(CalendarItemViewModel.EndTime)) },
                StringFormat = "{0:g} – {1:g}",
            });
            time.SetAppThemeColor(Label.TextColorProperty, Color.Gray, Color.LightGray);
            var subject = new Label { FontSize = 13, FontAttributes = FontAttributes.Bold };
            subject.SetBinding(Label.TextProperty, nameof(CalendarItemViewModel.Subject));
            subject.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            return new ViewCell
            {
                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 3, 10, 3),
                    Children = { bar, new StackLayout { Spacing = 0, Children = { subject, time } } }
                }
            };
        }

        /// <summary>
        /// The handler gets the new collection as sender and null args, so handlers must not read
        /// e. It also runs when the new value is null.
        /// </summary>
        void OnCollectionChanged(object oldValue, object newValue, NotifyCollectionChangedEventHandler handler)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= handler;
            }
            if (newValue is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += handler;
            }
            // Runs the handler once now, so the view matches the newly bound collection.
            handler(newValue, null);
        }

        void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        void ResourcesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebuilt from scratch on every change of the resource list.
            resourceStack.Children.Clear();
            // Items that are not CalendarResourceItemViewModel get no button.
            foreach (var resource in ResourcesSource?.OfType<CalendarResourceItemViewModel>() ?? Enumerable.Empty<CalendarResourceItemViewModel>())
            {
                var button = new Button
                {
                    Text = resource.Id,
                    BindingContext = resource,
                    BorderWidth = 2,
                    BorderColor = resource.Color,
                    CornerRadius = 15,
                    Padding = new Thickness(10, 0, 10, 0),
                };
                // Editing the bound selection in place lets the view model filter the items.
                button.Clicked += (s, a) =>
                {
                    // With no bound selection, a resource button does nothing.
                    if (SelectedResources == null)
                    {
                        return;
                    }
                    if (SelectedResources.Contains(resource))
                    {
                        SelectedResources.Remove(resource);
                    }
                    else
                    {
                        SelectedResources.Add(resource);
                    }
                };
                resourceStack.Children.Add(button);
            }
            // Buttons are new, so their filled or outlined look is set once here.
            SelectionCollectionChanged(null, null);
        }

        /// <summary>
        /// A selected resource's button is filled with its colour, the others only outlined.
        /// </summary>
        void SelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var button in resourceStack.Children.OfType<Button>())
            {
                // Every button in this stack got its resource as BindingContext when it was built.
                var resource = (CalendarResourceItemViewModel)button.BindingContext;
                // With no bound selection, every button is only outlined.
                var selected = SelectedResources?.Contains(resource) == true;
                button.BackgroundColor = selected ? resource.Color : Color.Transparent;
                button.TextColor = selected ? Color.White : resource.Color;
            }
        }

        void Move(int step)
        {
            // AddMonths clamps the day. 31 January plus one month gives 28 or 29 February, and
            // going back then lands on the 28th or 29th of January, not the 31st.
            date = Span == SubViewType.Day ? date.AddDays(step)
                : Span == SubViewType.Month ? date.AddMonths(step)
                : date.AddDays(7 * step);
            Refresh();
        }

        /// <summary>
        /// Lists the appointments that overlap the shown span, each under the day it starts (or
        /// under the span's first day when it started before), sorted by start.
        /// </summary>
        void Refresh()
        {
            // Guards calls that arrive before the constructor has built the list.
            if (listView == null)
            {
                return;
            }
            var culture = CultureInfo.CurrentCulture;
            DateTime start, end;
            switch (Span)
            {
                case SubViewType.Day:
                    start = date.Date;
                    end = start.AddDays(1);
                    title.Text = start.ToString("D", culture);
                    break;
                case SubViewType.Month:
                    start = new DateTime(date.Year, date.Month, 1);
                    end = start.AddMonths(1);
                    title.Text = start.ToString("Y", culture);
                    break;
                default:
                    // Days back to the culture's first day of the week, kept non-negative by the
                    // +7. A Wednesday with Monday first gives (3 - 1 + 7) % 7 = 2. A Sunday gives
                    // 6, the Monday before.
                    var offset = ((int)date.DayOfWeek - (int)culture.DateTimeFormat.FirstDayOfWeek + 7) % 7;
                    start = date.Date.AddDays(-offset);
                    end = start.AddDays(7);
                    // The end is exclusive, so the title shows the day before it as the last day.
                    title.Text = start.ToString("d", culture) + " – " + end.AddDays(-1).ToString("d", culture);
                    break;
            }
            dayButton.BorderColor = Span == SubViewType.Day ? DisabledColor : EnabledColor;
            weekButton.BorderColor = Span == SubViewType.Week ? DisabledColor : EnabledColor;
            monthButton.BorderColor = Span == SubViewType.Month ? DisabledColor : EnabledColor;

            // An item overlaps when it starts before the end and either ends after the start or
            // starts inside the span. One ending exactly at the start is left out. An item that
            // began earlier is listed under the start, which is midnight and so shares a group
            // with that day's items. ToList takes a fixed copy, so later changes arrive only
            // through Refresh.
            listView.ItemsSource = (ItemsSource ?? Enumerable.Empty<CalendarItemViewModel>())
                .Where(x => x.StartTime < end && (x.EndTime > start || x.StartTime >= start))
                .OrderBy(x => x.StartTime)
                .GroupBy(x => x.StartTime < start ? start : x.StartTime.Date)
                .Select(g => new Grouping<string, CalendarItemViewModel>(g.Key.ToString("D", culture), g))
                .ToList();
        }

        /// <summary>
        /// Clearing the selection keeps the row from staying highlighted and lets a second tap on
        /// the same item fire again.
        /// </summary>
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            if (!(e.Item is CalendarItemViewModel item))
            {
                return;
            }

            // Walks up to the nearest Page. Page becomes null when none is found or the page is
            // not an IPage.
            Element parent = Parent;
            while (parent != null && !(parent is Page))
            {
                parent = parent.Parent;
            }
            item.entityViewModel.Page = parent as IPage;
            item.entityViewModel.ShowCommand.Execute(null);
        }
    }
}
