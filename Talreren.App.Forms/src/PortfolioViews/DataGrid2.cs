/*
 * Renders a bindable collection of DynamicModel rows as a read-only table under a coloured title
 * label, showing at most ten rows. Setting ItemsSource rebuilds the whole table through
 * UpdateSource. For observable collections it also subscribes, so every later collection change
 * rebuilds the table again from scratch. Column headers and cell formatting come from metadata on
 * a view model, found through the enclosing EntityListPage or else the binding context. When rows
 * are cut off, a trailing label reports how many were hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Talreren.App.Core.Model;
using Talreren.App.Core.Resx;
using Talreren.App.Core.ViewModels;
using Xamarin.Forms;

namespace Talreren.App.Forms.PortfolioViews { 

public class DataGrid2 : StackLayout {
	#region Data Source
	public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DataGrid2), null, propertyChanged: OnItemsSourceChanged);
	public IEnumerable ItemsSource {
		get { return (IEnumerable)GetValue(ItemsSourceProperty); }
		set { SetValue(ItemsSourceProperty, value); }
	}

	/// <summary>
	/// Detaches from the old collection before the type check, so a replaced or cleared source
	/// stops triggering rebuilds. A null or non-enumerable new value leaves the current table as it
	/// is.
	/// </summary>
	private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue) {
		if (bindable is DataGrid2 control == false) return;

		if (oldValue is INotifyCollectionChanged oldObservable) {
			oldObservable.CollectionChanged -= control.ItemsSourceCollectionChanged;
		}
		if (newValue is IEnumerable == false) return;

		if (newValue is INotifyCollectionChanged newObservable) {
			// Builds the table once right away, then subscribes so later changes refresh it.
			control.UpdateSource((IEnumerable)newValue);
			newObservable.CollectionChanged += control.ItemsSourceCollectionChanged;
		}
		else {
			control.UpdateSource((IEnumerable)newValue);
		}
	}
    #endregion

    readonly Grid grid;
    readonly Label titleLabel;
    /// <summary>
    /// Maximum number of data rows shown; the rest are summarised by the overflow label.
    /// </summary>
    const int LIMIT = 10;

	public DataGrid2() {
		HorizontalOptions = LayoutOptions.FillAndExpand;
		Padding = new Thickness(15,0,15,0);

		titleLabel = new Label {
			TextColor = Color.White,
			BackgroundColor = Color.FromRgba(240, 110, 48, 255),
			HorizontalTextAlignment = TextAlignment.Center,
		};
		this.Children.Add(titleLabel);
        this.Children.Add(new Grid {
			HorizontalOptions = LayoutOptions.Fill,
			ColumnSpacing = 1,
			RowSpacing = 1,
		});
		// The grid is always child index 1, after the title. UpdateSource relies on any children
		// past index 1 being only the overflow label.
		grid = (Grid)this.Children[1];
	}

	public EntityListPageViewModel ViewModel {
		get {
			// Prefers the enclosing EntityListPage's view model. Otherwise it casts
			// BindingContext, which throws if that context is of another type.
			var parent = ParentPage as EntityListPage;
			if(parent == null) return (EntityListPageViewModel)this.BindingContext;
			return parent.ViewModel;
		}
	}

	public Page ParentPage {
		get {
			// Walks up the Parent chain and returns the first Page found, or null if there is
			// none.
			var parent = this.Parent;
			while (parent != null) {
				if (parent is Page)
					return parent as Page;

				parent = parent.Parent;
			}

			return parent as Page;
		}
	}

	public void ItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
        UpdateSource(sender as IEnumerable);
    }

	public void UpdateSource(IEnumerable source)
	{
		titleLabel.Text = ViewModel.Subtitle;
        // Every element must be a DynamicModel or Cast throws. realcount keeps the count from
        // before truncation so the overflow label can report the remainder.
        List<DynamicModel> rows = source.Cast<DynamicModel>().ToList();
        int realcount = rows.Count;

        rows = rows.Take(LIMIT).ToList();
        List<MetaField> fields = ViewModel.metadata.GetColumns(ViewModel.meta_entity.Id).ToList();

		// Resets the grid and removes any earlier overflow label, so repeated updates do not stack
		// them.
		grid.Children.Clear();
		grid.ColumnDefinitions.Clear();
		grid.RowDefinitions.Clear();
		while (this.Children.Count > 2) this.Children.RemoveAt(2);

		grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
		// Indexed [row, column], with row 0 holding headers and column 0 holding row numbers. For
		// example, 25 items and 3 fields give an 11×4 array after the ten-row limit.
		Label[,] cells = new Label[rows.Count+1, fields.Count+1];
		cells[0, 0] = new Label {
			Text = "#",
			LineBreakMode = LineBreakMode.TailTruncation,
			HorizontalTextAlignment = TextAlignment.Center,
            FontAttributes = FontAttributes.Bold,
		};
		for (int j = 0; j < fields.Count; j++) {
			var field = fields[j];
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			cells[0, j + 1] = new Label {
				Text = field.DisplayName,
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
            };
		}
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        for (int i = 0; i < rows.Count; i++) {
			var row = rows[i];
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			cells[i+1, 0] = new Label {
				Text = (i + 1).ToString(),
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.Center,
			};
            for (int j = 0; j < fields.Count; j++) {
				var field = fields[j];
				var val = row.Values[field.Id];
				// A null value yields null text.
				String text = val?.ToString(); 
				// Type names are compared case-insensitively, and date/time formats apply only
				// when the value really is a DateTime: "f" is full date with short time, "D" long
				// date, "t" short time, all in the current culture. Any double uses the field's
				// own format string.
				if(field.Type.ToLower() == "datetime" && val is DateTime) {
					var d = (DateTime)val;
					text = d.ToString("f");
				} else if(field.Type.ToLower() == "date" && val is DateTime) {
					var d = (DateTime)val;
					text = d.ToString("D");
				} else if(field.Type.ToLower() == "time" && val is DateTime) {
					var d = (DateTime)val;
					text = d.ToString("t");
				} else if(val is double) {
					var d = (double)val;
					text = d.ToString(field.Format);
				}
				cells[i + 1, j + 1] = new Label {
					Text = text,
					LineBreakMode = LineBreakMode.TailTruncation,
					HorizontalTextAlignment = TextAlignment.Start,
				};
			}
		}
		// The loop bounds equal the array dimensions, because one definition was added per header
		// column and per row. Data rows alternate, with odd i light grey and even i white, so the
		// first data row is grey.
		for (int j = 0; j < grid.ColumnDefinitions.Count; j++) {
			for (int i = 0; i < grid.RowDefinitions.Count; i++) {
				var cell = cells[i, j];
				cell.LineBreakMode = LineBreakMode.WordWrap;
				cell.TextColor = Color.Black;
                if(i == 0) { 
					cell.BackgroundColor = Color.FromRgb(242, 242, 242);
					cell.Padding = new Thickness(5, 0, 5, 0);
				} else if(i % 2 == 0) {
					cell.BackgroundColor = Color.White;
					cell.Padding = new Thickness(2, 0, 2, 0);
				} else {
                    cell.BackgroundColor = Color.LightGray;
                    cell.Padding = new Thickness(2, 0, 2, 0);
                }
				// Grid.Children.Add takes the column before the row.
				grid.Children.Add(cell, j, i);
			}
		}
        
        // With 25 items, 10 are shown and 15 is formatted into the AndMoreElements text.
        if(rows.Count < realcount) { 
			var label = new Label {
				Text = string.Format(AppResources.AndMoreElements, (realcount-rows.Count)),
				TextColor = Color.Blue,
				BackgroundColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
			};
			this.Children.Add(label);
		}
	}
}
}
