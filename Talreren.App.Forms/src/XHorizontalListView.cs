/*
 * Shows a list of strings as a horizontally scrolling row of buttons and tracks one selected
 * index. Setting ItemsSource rebuilds the buttons. A tap turns the button's text back into an
 * index in ItemsSource, and each change of SelectedIndex recolors the row so the button at that
 * position turns orange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Talreren.App.Forms
{
	public class XHorizontalListView : ScrollView
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable<string>), typeof(XHorizontalListView), null, BindingMode.OneWay, null, OnItemsSourceChanged);

		/// <summary>
		/// Two-way so taps write back to the bound source; with no default given it starts at 0,
		/// highlighting the first button.
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(XHorizontalListView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);

		private readonly StackLayout listView;

		public XHorizontalListView()
		{
			listView = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

			// The inner expanding layout centers the row when it is narrower than the scroll view.
			StackLayout sl = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand };

			sl.Children.Add(listView);
			BackgroundColor = Color.White;
			Orientation = ScrollOrientation.Horizontal;
			HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
			VerticalScrollBarVisibility = ScrollBarVisibility.Never;
			Content = sl;
		}

		public IEnumerable<string> ItemsSource
		{
			get => (IEnumerable<string>)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public int SelectedIndex
		{
			get => (int)GetValue(SelectedIndexProperty);
			set => SetValue(SelectedIndexProperty, value);
		}

		private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
		{
			XHorizontalListView self = bindable as XHorizontalListView;
			if (self == null || !(newValue is int))
			{
				return;
			}

			self.UpdateButtons();
		}

		private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
		{
			XHorizontalListView self = bindable as XHorizontalListView;
			if (self == null)
				return;

			// A source reset to null leaves no buttons.
			self.listView.Children.Clear();
			if (!(newValue is IEnumerable<string> newSource))
				return;

			foreach (string s in newSource)
			{
				Button button = new Button { Text = s, HorizontalOptions = LayoutOptions.Center, FontSize = 12 };

				button.BackgroundColor = Color.White;
				button.Clicked += self.Button_Clicked;
				self.listView.Children.Add(button);

			}

			// Reapplies the highlight, since a new source keeps the current SelectedIndex.
			self.UpdateButtons();
		}

		public void Button_Clicked(object sender, EventArgs e)
		{
			var button = sender as Button;

			if (button == null || button.Text == null)
			{
				return;
			}

			// IndexOf matches by text, so with duplicate strings a tap selects the first
			// occurrence; a text not in the source gives -1 and nothing is highlighted.
			SelectedIndex = ItemsSource.IndexOf(button.Text);

		}

		public void UpdateButtons()
		{
			var buttons = listView.Children.Cast<Button>();
			foreach (var button in buttons)
			{
				// Position in the row stands for position in ItemsSource, which holds because
				// buttons are added in source order.
				if (listView.Children.IndexOf(button) == SelectedIndex)
				{
					button.TextColor = Color.FromRgba(240, 110, 48, 255);
				}
				else
				{
					button.TextColor = Color.Black;
				}

			}
		}

	}
}
