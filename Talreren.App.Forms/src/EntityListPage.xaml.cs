/*
 * Shows the view model's entities in one of several views: a chart, a data grid, a calendar that
 * is added later, or whichever list control the XAML holds. A search bar is bound to FilterQuery.
 * SelectedView and DisplaySchedule are bound to the view model, so their change handlers run when
 * it supplies values. A change to SelectedView leads to ToggleSelectedView, which marks the chosen
 * button and shows only that view. Taps from any of the list controls go to HandleItemCommand,
 * which runs the item's ShowCommand and may update its shortcut read status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talreren.App.Core;
using Talreren.App.Core.ViewModels;
using Talreren.App.Forms.Common;
using Talreren.App.Forms.NativeViews;
using Talreren.App.Forms.PortfolioViews;
using Talreren.App.Forms.ToolbarItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talreren.App.Forms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EntityListPage : BaseContentPage<EntityListPageViewModel>
	{
		/// <summary>
		/// The two-way mode lets Toggle_Clicked write the chosen view back to the view model's
		/// SelectedView.
		/// </summary>
		public static readonly BindableProperty SelectedViewProperty = BindableProperty.Create("SelectedView",
			typeof(ViewType),
			typeof(EntityListPage),
			default(ViewType),
			BindingMode.TwoWay,
			propertyChanged: OnSelectedViewChanged);

		public ViewType SelectedView
		{
			get => (ViewType)GetValue(SelectedViewProperty);
			set => SetValue(SelectedViewProperty, value);
		}

		private static void OnSelectedViewChanged(BindableObject bindable,
			object oldValue,
			object newValue)
		{
			var control = bindable as EntityListPage;
			// Values that are not a ViewType are ignored, and the current visibility stays as it
			// is.
			if (control == null || !(newValue is ViewType))
			{
				return;
			}

			control.ToggleSelectedView();
		}

		public static readonly BindableProperty DisplayScheduleProperty = BindableProperty.Create("DisplaySchedule",
			typeof(bool),
			typeof(EntityListPage),
			default(bool),
			BindingMode.OneWay,
			propertyChanged: OnDisplayScheduleChanged);

		public bool DisplaySchedule
		{
			get => (bool)GetValue(DisplayScheduleProperty);
			set => SetValue(DisplayScheduleProperty, value);
		}

		private static void OnDisplayScheduleChanged(BindableObject bindable,
			object oldValue,
			object newValue)
		{
			// Only a true value adds the calendar, and setting the property back to false never
			// removes it.
			if (bindable is EntityListPage control &&
				newValue is bool isDisplayed &&
				isDisplayed)
            {
				control.ShowCalendar();
			}
		}

		private View RealListView;

		/// <summary>
		/// ShowCalendar checks this flag so that it creates and inserts the calendar at most once.
		/// </summary>
		private bool IsCalendarAdded = false;
		Calendar calendar;

		public EntityListPage()
		{
            InitializeComponent();

			var extendedSearchBar = new ExtendedSearchBar()
			{
				Placeholder = Talreren.App.Core.Resx.AppResources.SearchInThisList,

			};
			extendedSearchBar.SetBinding(SearchBar.TextProperty, "FilterQuery");

			this.SetBinding(EntityListPage.DisplayScheduleProperty, "DisplaySchedule");
			this.SetBinding(EntityListPage.SelectedViewProperty, "SelectedView");

			// On Android and iOS the search bar becomes the title view, placed through Shell or
			// through NavigationPage depending on the layout. Other platforms insert it at the top
			// of contentStack.
			if (Device.RuntimePlatform == Device.Android ||
				Device.RuntimePlatform == Device.iOS)
            {
				if (TalrerenInfo.MainPageLayout == MainPageLayout.NativeToolBar)
                {
					Shell.SetTitleView(this, extendedSearchBar);
				} else
                {
					NavigationPage.SetTitleView(this, extendedSearchBar);
				}
				toggle_actions.Margin = new Thickness(0, 0, 0, 0);			
			} else
            {
				contentStack.Children.Insert(0, extendedSearchBar);
			}

            if (Device.RuntimePlatform == Device.Android)
            {
				contentStack.Margin = new Thickness(0, -20, 0, 0);
            }
            
			if (calendar != null)
            {
				calendar.IsVisible = false;
			}
			// ToggleSelectedView gives DisabledColor to the selected button, so both buttons start
			// out looking selected until the first SelectedView change.
			button_toggle_graph.BorderColor = DisabledColor;
			button_toggle_grid.BorderColor = DisabledColor;
			chart.Page = this;
			// Uses whichever list control has a parent, meaning it is actually in the tree.
			// MyListView wins first, then MyCollectionView, and MySfListView is the fallback.
			RealListView = (MyListView.Parent != null) ? MyListView : (MyCollectionView.Parent != null ? (View)MyCollectionView : MySfListView);
		}

		protected override void OnShow()
		{
			// The check for an existing RefreshItem keeps repeated OnShow calls from adding a
			// second refresh button.
			if (!ToolbarItems.OfType<RefreshItem>().Any() &&
				ViewModel.source == "shortcut")
			{
				ToolbarItems.Add(new RefreshItem());
			}
		}

		/// <summary>
		/// The array is rebuilt on each access so that it picks up calendar once ShowCalendar
		/// creates it. Until then the schedule entry's view is null, and ToggleSelectedView skips
		/// it.
		/// </summary>
		Tuple<ImageButton, ViewType, View>[] Buttons => new[] {
			Tuple.Create(button_toggle_graph, ViewType.Graph, (View)chart),
			Tuple.Create(button_toggle_grid, ViewType.Grid, (View)dataGrid),
			Tuple.Create(button_toggle_calendar, ViewType.Schedule, (View)calendar),
			Tuple.Create(button_toggle_list, ViewType.List, RealListView),
		};

		private void Toggle_Clicked(object sender, EventArgs e)
		{
			// Single throws unless the sender is exactly one of the four buttons.
			SelectedView = Buttons.Single(x => x.Item1 == (sender as ImageButton)).Item2;
		}

		private void ToggleSelectedView()
		{
			foreach (var button in Buttons)
			{
				if (button.Item2 == SelectedView)
				{
					button.Item1.BorderColor = DisabledColor;
					if (button.Item3 != null)
					{
						button.Item3.IsVisible = true;
					}
				}
				else
				{
					button.Item1.BorderColor = EnabledColor;
					if (button.Item3 != null)
					{
						button.Item3.IsVisible = false;
					}
				}
			}

			// When DisplayList is false, the list view's top margin is set to 50 and the other
			// sides are kept.
			if (!ViewModel.DisplayList)
			{
				RealListView.Margin = new Thickness(RealListView.Margin.Left, 50, RealListView.Margin.Right, RealListView.Margin.Bottom);
			}
		}

		public void ShowCalendar()
		{
			if (IsCalendarAdded)
			{
				return;
			}

			calendar = new Calendar();
			contentStack.Children.Add(calendar);
			calendar.VerticalOptions = LayoutOptions.FillAndExpand;

			// The schedule toggle button is shown only once the calendar exists.
			button_toggle_calendar.IsVisible = true;

			IsCalendarAdded = true;
		}

		async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null)
			{
				return;
			}
			await HandleItemCommand(e.Item);

			//Deselect Item
			((ListView)sender).SelectedItem = null;
		}

		async void SfListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			if (e.ItemData == null)
			{
				return;
			}
			await HandleItemCommand(e.ItemData);

			//Deselect Item
			Device.BeginInvokeOnMainThread(() => ((Syncfusion.ListView.XForms.SfListView)sender).SelectedItems.Clear());
		}

		//https://github.com/xamarin/Xamarin.Forms/issues/12697#issuecomment-749720652
		async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clearing the selection after a tap raises this event again with an empty selection,
			// and that case returns here.
			if (e.CurrentSelection.FirstOrDefault() == null)
			{
				return;
			}
			await HandleItemCommand(e.CurrentSelection.FirstOrDefault());
			Device.BeginInvokeOnMainThread(() => ((CollectionView)sender).SelectedItem = null);
		}

		async Task HandleItemCommand(object obj_item)
		{
			var item = obj_item as EntityViewModel;
			if (item == null)
			{
				return;
			}

			// The item gets this page before its ShowCommand runs with a null parameter.
			item.Page = this;
			item.ShowCommand.Execute(null);

			// Read status is updated only for lists opened with source "shortcut", and only for
			// new or modified items, keyed by the view model's fId and the item's Uid.
			if (ViewModel.source == "shortcut")
			{
				if (item.IsNew || item.IsModified)
				{
					await Talreren.App.Core.Caching.CacheDataService.UpdateShortcutMindmapReadStatus(ViewModel.fId, item.Uid);
				}
			}
		}

		/// <summary>
		/// EnabledColor marks the unselected buttons, and DisabledColor below marks the selected
		/// one.
		/// </summary>
		private static readonly Color EnabledColor = Color.LightGray;
		private static readonly Color DisabledColor = Color.FromHex("#00a1f2");
	}
}
