using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talreren.App.Core;
using Talreren.App.Core.Resx;
using Talreren.App.Forms.NativeViews;
using Xamarin.Forms;

namespace Talreren.App.Forms
{
    /// <summary>
    /// The string twin of DynamicComboBox: a button showing the selected choices joined by " | ",
    /// that opens a modal list of ItemsSource where the user ticks one choice, or several when
    /// AllowMultipleSelection is set. Done writes the ticks into SelectedItems in place.
    /// </summary>
    public class MultiComboxBox : Button
    {
        /// <summary>
        /// One tickable row of the list.
        /// </summary>
        public class Choice : ObservableObject
        {
            bool isSelected;

            public string Value { get; set; }

            public bool IsSelected
            {
                get => isSelected;
                set => SetProperty(ref isSelected, value);
            }
        }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<string>), typeof(MultiComboxBox), null,
                propertyChanged: (b, o, n) => ((MultiComboxBox)b).UpdateItemsSource());

        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(IEnumerable<string>), typeof(MultiComboxBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((MultiComboxBox)b).UpdateUi());

        public static readonly BindableProperty AllowMultipleSelectionProperty =
            BindableProperty.Create(nameof(AllowMultipleSelection), typeof(bool), typeof(MultiComboxBox), false, BindingMode.TwoWay);

        public IEnumerable<string> ItemsSource
        {
            get => (IEnumerable<string>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IEnumerable<string> SelectedItems
        {
            get => (IEnumerable<string>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public bool AllowMultipleSelection
        {
            get => (bool)GetValue(AllowMultipleSelectionProperty);
            set => SetValue(AllowMultipleSelectionProperty, value);
        }

        readonly DynamicComboBox.MyPopup3 popup;
        List<Choice> choices = new List<Choice>();

        public MultiComboxBox()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BorderColor = Color.Gray;
            BackgroundColor = Color.White;
            TextColor = Color.Black;

            // The same page as DynamicComboBox's, with a text row instead of a record card.
            popup = new DynamicComboBox.MyPopup3();
            popup.listView.ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
                label.SetBinding(Label.TextProperty, nameof(Choice.Value));
                var tick = new Label { Text = "✓", FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
                tick.SetBinding(IsVisibleProperty, nameof(Choice.IsSelected));
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(10, 5, 10, 5),
                        Children = { label, tick }
                    }
                };
            });
            popup.searchBox.TextChanged += (s, e) => ApplyFilter();
            popup.listView.ItemTapped += ListView_ItemTapped;
            popup.clear.Clicked += (s, e) =>
            {
                (SelectedItems as IList)?.Clear();
                UpdateUi();
                ParentPage.Navigation.PopModalAsync();
            };
            popup.@checked.Clicked += Checked_Clicked;
            // Cancel keeps SelectedItems; Disappearing then resets the ticks from it.
            popup.close.Clicked += (s, e) => ParentPage.Navigation.PopModalAsync();
            popup.Disappearing += (s, e) =>
            {
                UpdateUi();
                popup.searchBox.Text = null;
            };
            Clicked += (s, e) => ParentPage.Navigation.PushModalAsync(popup);

            UpdateUi();
        }

        void UpdateItemsSource()
        {
            // Copied, so later changes to the bound collection show when ItemsSource is set again.
            choices = ItemsSource?.Where(x => x != null).Select(x => new Choice { Value = x }).ToList() ?? new List<Choice>();
            popup.listView.ItemsSource = choices;
            UpdateUi();
        }

        void ApplyFilter()
        {
            var query = popup.searchBox.Text?.ToLower().RemoveDiacritics();
            popup.listView.ItemsSource = string.IsNullOrEmpty(query)
                ? choices
                : choices.Where(x => x.Value.ToLower().RemoveDiacritics().Contains(query)).ToList();
        }

        /// <summary>
        /// Shows the selection, for example "North | South", or "..." when nothing is selected,
        /// and ticks the selected choices.
        /// </summary>
        public void UpdateUi()
        {
            var selected = SelectedItems?.Where(x => x != null).ToList() ?? new List<string>();
            Text = selected.Count > 0 ? string.Join(" | ", selected) : "...";

            foreach (var choice in choices)
            {
                choice.IsSelected = selected.Contains(choice.Value);
            }
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(e.Item is Choice choice))
            {
                return;
            }
            ((ListView)sender).SelectedItem = null;

            // With single selection every other tick goes first, so at most one stays ticked.
            if (!AllowMultipleSelection)
            {
                foreach (var other in choices.Where(x => x != choice))
                {
                    other.IsSelected = false;
                }
            }
            choice.IsSelected = !choice.IsSelected;
        }

        /// <summary>
        /// Writes the ticked choices into the bound collection itself, so its owner sees the
        /// change; a SelectedItems that is not an IList cannot be edited and nothing happens.
        /// </summary>
        void Checked_Clicked(object sender, EventArgs e)
        {
            if (!(SelectedItems is IList selectedList))
            {
                return;
            }
            selectedList.Clear();
            foreach (var choice in choices.Where(x => x.IsSelected))
            {
                selectedList.Add(choice.Value);
            }
            UpdateUi();
            ParentPage.Navigation.PopModalAsync();
        }

        Page ParentPage
        {
            get
            {
                Element parent = Parent;
                while (parent != null && !(parent is Page))
                {
                    parent = parent.Parent;
                }
                return parent as Page;
            }
        }
    }
}
