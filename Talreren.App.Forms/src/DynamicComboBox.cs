/*
 * A button that shows the names of its selected entities and, when clicked, opens a modal page
 * with a search box, the list of choices and Clear, Done and Cancel buttons. ItemsSource is copied
 * into DynamicChoices, which backs the popup list. Tapping a row toggles that item's IsSelected.
 * Done copies the ticked items into the SelectedItems list in place, and Clear empties that list.
 * Whenever the popup disappears, UpdateUi rewrites the button text and resets every tick to match
 * SelectedItems, so taps that were never confirmed with Done are dropped. Done and Clear change
 * nothing unless SelectedItems is an IList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talreren.App.Core;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Cells;
using Talreren.App.Forms.NativeViews;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
    public class DynamicComboBox : Button
    {
        /// <summary>
        /// One popup page is built per control and reused each time it opens, so its search text
        /// and list persist between openings.
        /// </summary>
        private readonly MyPopup3 popup;
        /// <summary>
        /// Two-way, defaulting to null; OnItemsSourceChanged refreshes the popup list when a new
        /// value is set.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<EntityViewModel>),
                typeof(DynamicComboBox), null, BindingMode.TwoWay, null, OnItemsSourceChanged);

        /// <summary>
        ///   The <see cref="ItemsSource" /> of the <see cref="DynamicComboBox"/>.
        /// </summary>
        public IEnumerable<EntityViewModel> ItemsSource
        {
            get => (IEnumerable<EntityViewModel>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        /// <summary>
        /// A null new value is ignored, so DynamicChoices and the popup list keep the previous
        /// items.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is DynamicComboBox control) || !(newValue is IEnumerable<EntityViewModel> items))
            {
                return;
            }
            // ToList takes a snapshot, so items added later to the bound collection do not appear
            // in the popup.
            control.UpdateItemsSource(items);
            // Every incoming item is ticked as SelectedItems holds it, and unticked otherwise.
            foreach (EntityViewModel item in items)
            {
                // With SelectedItems null, Contains yields null, which compares unequal to true
                // and so unticks the item.
                item.IsSelected = control.WrappedSelectedItems?.Contains(item) == true;
            }
        }
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(IEnumerable<EntityViewModel>),
                typeof(DynamicComboBox), null, BindingMode.TwoWay, null, OnSelectedItemsChanged);

        /// <summary>
        ///   The <see cref="SelectedItems" /> for the <see cref="DynamicComboBox"/>.
        /// </summary>
        public IEnumerable<EntityViewModel> SelectedItems
        {
            get => (IEnumerable<EntityViewModel>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        private static void OnSelectedItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Setting SelectedItems to null returns here, leaving the button text unchanged.
            if (!(bindable is DynamicComboBox control) || !(newValue is IEnumerable<EntityViewModel>))
            {
                return;
            }

            control.UpdateUi();
        }

        /// <summary>
        /// Defaults to false, which gives single selection in ListView_ItemTapped.
        /// </summary>
        public static readonly BindableProperty AllowMultipleSelectionProperty =
            BindableProperty.Create(nameof(AllowMultipleSelection), typeof(bool),
                typeof(DynamicComboBox), false, BindingMode.TwoWay);
        /// <summary>
        ///   Determines whether the <see cref="DynamicComboBox"/> allows multiple selections.
        /// </summary>
        public bool AllowMultipleSelection
        {
            get => (bool)GetValue(AllowMultipleSelectionProperty);
            set => SetValue(AllowMultipleSelectionProperty, value);
        }
        /// <summary>
        ///   Gets the non-null entries of <see cref="SelectedItems" />, or null when there are no selected items.
        /// </summary>
        public IEnumerable<EntityViewModel> WrappedSelectedItems
        {
            get
            {
                // The Where is lazy and re-reads SelectedItems on each enumeration; for example,
                // [a, null, b] yields [a, b].
                return SelectedItems?.Where(x => x is object);
            }
        }

        public DynamicComboBox()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BorderColor = Color.Gray;
            BackgroundColor = Color.White;
            TextColor = Color.Black;

            popup = new MyPopup3();
            // Each keystroke starts a filter pass without awaiting it; ApplyFilterAsync merges
            // passes that overlap.
            popup.searchBox.TextChanged += (s, e) => 
            {
                ApplyFilterAsync();
            };
            popup.clear.Clicked += Clear_Clicked;
            popup.listView.ItemTapped += ListView_ItemTapped;
            popup.@checked.Clicked += Checked_Clicked;
            popup.close.Clicked += (s, e) =>
            {
                // Cancel pops without touching SelectedItems; the Disappearing handler then
                // restores the ticks.
                ParentPage.Navigation.PopModalAsync();
            };
            popup.Disappearing += (s, e) =>
            {
                // This runs after every pop, whether from Done, Clear or Cancel, and re-syncs the
                // text and ticks.
                UpdateUi();
                // Emptying the text raises TextChanged, whose filter pass restores the full list
                // for the next opening.
                popup.searchBox.Text = null;

            };
            Clicked += (s,e) =>
            {
                // The same popup page is pushed modally on the nearest ancestor page.
                ParentPage.Navigation.PushModalAsync(popup);
            };

        }
        public void UpdateItemsSource(IEnumerable<EntityViewModel> items)
        {
            DynamicChoices = items.ToList();
        }
        private List<EntityViewModel> _DynamicChoices;
        public List<EntityViewModel> DynamicChoices
        {
            // Created lazily, so the getter never returns null.
            get => _DynamicChoices ?? (_DynamicChoices = new List<EntityViewModel>());
            set
            {
                // Null becomes an empty list, and assigning the list to the ListView replaces any
                // filtered view that was showing.
                _DynamicChoices = value ?? new List<EntityViewModel>();
                popup.listView.ItemsSource = DynamicChoices;
            }
        }
        /// <summary>
        /// Both flags merge overlapping filter calls: while a pass runs, a new call only sets
        /// filteringRequested, and the running loop then repeats.
        /// </summary>
        bool filtering = false;
        bool filteringRequested = false;

        private async void ApplyFilterAsync()
        {
            if (DynamicChoices == null) return;

            if(filtering)
            {
                filteringRequested = true;

            }
            else
            {
                filtering= true;                

                IEnumerable<EntityViewModel> res;
                if(!string.IsNullOrEmpty(popup.searchBox.Text))
                {
                    // Example: typing "a" then "ab" within 30 ms makes the second call set the
                    // flag, so the loop runs again for "ab" and the list is assigned once.
                    do
                    {
                        filteringRequested = false;
                        // Matches when any field value or the name contains the search text,
                        // ignoring case and accents. The query is lazy, so it is evaluated when
                        // the list reads it, against the text of this pass (a text emptied since
                        // matches every item).
                        var search = (popup.searchBox.Text ?? string.Empty).ToLower().RemoveDiacritics();
                        res = DynamicChoices
                            .Where(fvm => fvm.All.Any(@field => @field.Value.ToLower().RemoveDiacritics()
                                .Contains(search)) ||
                            fvm.DynamicName.ToLower().RemoveDiacritics().Contains(search));

                       
                        // The pause gives later keystrokes time to set filteringRequested before
                        // the result is applied.
                        await Task.Delay(30);
                    } while (filteringRequested);
                }
                else
                {
                    res = DynamicChoices;
                }
                filtering = false;
                // Reached only after the loop ends, so the list is updated once per burst of
                // typing.
                popup.listView.ItemsSource = res;
            }           

        }

        /// <summary>
        /// Applies the same case- and accent-insensitive match as ApplyFilterAsync to one item,
        /// reading the search box text on each call.
        /// </summary>
        private bool Filter(EntityViewModel fvm)
        {
            return fvm.All.Any(@field => @field.Value.ToLower().RemoveDiacritics()
                 .Contains(popup.searchBox.Text.ToLower().RemoveDiacritics())) ||
             fvm.DynamicName.ToLower().RemoveDiacritics().Contains(popup.searchBox.Text.ToLower().RemoveDiacritics());

        }

        public void UpdateUi()
        {
            // Example: selected names "A" and "B" give "A | B"; a null or empty selection gives
            // "...".
            Text = WrappedSelectedItems?.Count() > 0 ? string.Join(" | ", WrappedSelectedItems.Select(x => x.DynamicName)) : "...";

            // A null ItemsSource has no ticks to set; this runs from OnSelectedItemsChanged and
            // from every pop of the page.
            foreach (var item in ItemsSource ?? Enumerable.Empty<EntityViewModel>())
                item.IsSelected = WrappedSelectedItems?.Contains(item) == true;

        }

        /// <summary>
        /// The controls are assigned to public fields inside the content initializer, so
        /// DynamicComboBox can attach its handlers once construction is done.
        /// </summary>
        public class MyPopup3 : ContentPage
        {
            public MyPopup3()
            {                
                Visual = VisualMarker.Material;

                Content = new StackLayout()
                {
                    Padding = new Thickness(20, 20, 20, 20),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Children = {
                        (clear = new Button(){ Text = AppResources.Clear, HorizontalOptions = LayoutOptions.End  }),
                        (searchBox = new ExtendedSearchBar(){ BackgroundColor = Color.FromHex("#FFFEFD")}),
                        (listView = new ListView()
                        {
                            HasUnevenRows = true,
                            ItemTemplate = new DataTemplate(()=> {return new ViewCell(){View = new EntityItemCell()};})
                        }),
                        new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Children =
                            {
                                (@checked = new Button(){ Text = AppResources.Done, HorizontalOptions = LayoutOptions.Center }),
                                new StackLayout(){ WidthRequest = 20 },
                                (close = new Button(){ Text = AppResources.Cancel, HorizontalOptions = LayoutOptions.Center }),
                            }
                        }
                    }
                };

                // SetAppThemeColor takes the light value, then the dark value, so each button is
                // black with white text in the light theme and inverted in the dark theme.
                clear.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
                clear.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);

                @checked.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
                @checked.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);

                close.SetAppThemeColor(Button.BackgroundColorProperty, Color.Black, Color.White);
                close.SetAppThemeColor(Button.TextColorProperty, Color.White, Color.Black);
            }

            public ListView listView;
            public SearchBar searchBox;
            public Button clear;
            public Button @checked;
            public Button close;
        }

        /// <summary>
        ///   Called when the selection is confirmed.
        /// </summary>
        private void Checked_Clicked(object sender, EventArgs e)
        {
            // If SelectedItems is not an IList, this returns and the popup stays open.
            if (!(SelectedItems is IList allSelectedList))
            {
                return;
            }

            // The list is mutated in place rather than replaced, and it is refilled in ItemsSource
            // order, not in tap order.
            allSelectedList.Clear();
            ItemsSource.Where(x => x.IsSelected).ToList().ForEach(x => allSelectedList.Add(x));
            ParentPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Only empties the list; the ticks are cleared afterwards by UpdateUi on Disappearing.
        /// </summary>
        private async void Clear_Clicked(object sender, EventArgs e)
        {
            if (!(SelectedItems is IList allSelectedList))
            {
                return;
            }
            allSelectedList.Clear();

            ParentPage.Navigation.PopModalAsync();         
        }

        /// <summary>
        ///   Called when an item on the <see cref="MyPopup3.listView"/> is tapped.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            var model = (EntityViewModel)e.Item;

            // Hide the default highlight color.
            ((ListView)sender).SelectedItem = null;

            // If single selection, clear all selections first.
            if (!AllowMultipleSelection)
            {
              
                // DynamicChoices includes the tapped model, so it is reset here too, and the
                // toggle below then always leaves it ticked in single-selection mode.
                foreach(var entity in DynamicChoices)
                {
                    if (entity is object)
                    {                        
                        entity.IsSelected = false;
                    }
                }
            }

            model.IsSelected = !model.IsSelected;   
        }

        /// <summary>
        /// Walks up the Parent chain to the nearest Page, giving null when the control has no Page
        /// ancestor.
        /// </summary>
        public Page ParentPage
        {
            get
            {
                Element parent = Parent;
                while (parent is object)
                {
                    if (parent is Page)
                        return parent as Page;
                    parent = parent.Parent;
                }
                return parent as Page;
            }
        }
    }
}
